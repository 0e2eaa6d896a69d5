using UnityEngine;

[ExecuteInEditMode]
public class LineMeshCreator : MonoBehaviour
{
	public Line line;
	public MeshFilter output;
	public float thickness = 1f;
	public float overshootMin = 0.02f;
	public float overshootMax = 0.05f;

	[SerializeField]
	[HideInInspector]
	private string lineGuid = System.Guid.NewGuid().ToString();

	void Awake()
	{
#if UNITY_EDITOR
		if (Application.isPlaying)
		{
			this.enabled = false;
			return;
		}
#else
		this.enabled = false;
		return;
#endif
	}
}
