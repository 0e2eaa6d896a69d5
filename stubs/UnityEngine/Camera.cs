// Stand-in for the Unity engine (not Unity itself): orthographic cameras. Screen and viewport
// points come from the camera's position, orthographicSize and aspect (Screen size times rect).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		/// <summary>The first active camera whose GameObject is tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (c.enabled && c.gameObject.tag == "MainCamera")
					{
						return c;
					}
				}
				return null;
			}
		}

		public float aspect
		{
			get { return (Screen.width * rect.width) / (Screen.height * rect.height); }
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2f * orthographicSize) + 0.5f, p.z - c.z);
		}

		Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 c = transform.position;
			return new Vector3((v.x - 0.5f) * 2f * orthographicSize * aspect + c.x, (v.y - 0.5f) * 2f * orthographicSize + c.y, v.z + c.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 v)
		{
			return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
		}

		Vector3 ScreenToViewportPoint(Vector3 s)
		{
			return new Vector3((s.x / Screen.width - rect.x) / rect.width, (s.y / Screen.height - rect.y) / rect.height, s.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(p));
		}

		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(s));
		}
	}
}
