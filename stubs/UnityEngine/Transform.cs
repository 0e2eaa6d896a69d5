// Stand-in for the Unity engine (not Unity itself): Transform, a position, rotation and scale
// relative to a parent, and the children under it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		[System.NonSerialized] internal List<Transform> children = new List<Transform>();
		[System.NonSerialized] Transform parentTransform;

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				bool was = gameObject.activeInHierarchy;
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}
				position = worldPosition;
				rotation = worldRotation;
				Engine.ActiveChanged(gameObject, was);
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform FindChild(string childName)
		{
			foreach (Transform child in children)
			{
				if (child.name == childName)
				{
					return child;
				}
			}
			return null;
		}

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = localScale;
				for (Transform p = parentTransform; p != null; p = p.parentTransform)
				{
					// Parents' scales multiply axis by axis regardless of their rotations, whereas
					// Unity's lossyScale takes rotation into account.
					s = Vector3.Scale(s, p.localScale);
				}
				return s;
			}
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			return position + rotation * Vector3.Scale(point, lossyScale);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (point - position);
			Vector3 s = lossyScale;
			return new Vector3(s.x == 0f ? 0f : local.x / s.x, s.y == 0f ? 0f : local.y / s.y, s.z == 0f ? 0f : local.z / s.z);
		}
	}
}
