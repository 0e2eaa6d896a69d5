using UnityEngine;

/// <summary>
/// Attaching this script to a camera allows you finer control over its viewport rectangle in the screen coordinates (0-1 range).
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	private Camera mCam;
	
	void Start ()
	{
		mCam = camera;

		if (sourceCamera == null)
		{
			sourceCamera = Camera.main;
		}
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
			// Screen y grows upward, so the bottom-right marker sets the lower edge: tl.y 600 and
			// br.y 200 on an 800-pixel screen give y 0.25, height 0.5.
			Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
				(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

			// Scaling by rect height keeps world units per pixel constant whatever the viewport
			// size.
			float size = fullSize * rect.height;

			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
	}
}
