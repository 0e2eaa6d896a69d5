using UnityEngine;

[ExecuteInEditMode]
public class LineColliderCreator : MonoBehaviour
{
	public Line line;
	public float expand = 0.0075f;

	[SerializeField]
	[HideInInspector]
	private string lineGuid = System.Guid.NewGuid().ToString();

	[SerializeField]
	[HideInInspector]
	private float expandPrev = 0f;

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
