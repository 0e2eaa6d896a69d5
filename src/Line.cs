/*
 * Scene component, also run in the editor, that holds a line's node transforms and exposes the
 * guid of its hidden serialized vertex, edge and segment data. The guid is copied out after each
 * deserialization and nothing is written back before serialization.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Line : MonoBehaviour, ISerializationCallbackReceiver
{
	[HideInInspector]
	[SerializeField]
	private SerializedLine serialized;

	public string guid { get; private set; }

	public Transform[] nodes = new Transform[0];

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
		this.guid = this.serialized.guid;
	}

	[Serializable]
	private class SerializedVertex
	{
		public int index;
		public Vector3 position;
	}

	[Serializable]
	private class SerializedEdge
	{
		public int startIndex;
		public int endIndex;
	}

	[Serializable]
	private class SerializedSegment
	{
		public int[] edgeIndices;
	}

	[Serializable]
	private class SerializedLine
	{
		public string guid;

		public int vertexCount;
		public List<SerializedVertex> vertexList = new List<SerializedVertex>();

		public SerializedEdge[] edgeList = new SerializedEdge[0];

		public SerializedSegment[] segmentList = new SerializedSegment[0];
	}
}
