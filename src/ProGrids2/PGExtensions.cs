using UnityEngine;

namespace ProGrids2
{
	/**
	 * Various extension and helper functions that don't have a logical home.
	 */
	public static class PGExtensions
	{
		public static bool Contains(this Transform[] t_arr, Transform t)
		{
			for(int i = 0; i < t_arr.Length; i++)
				if(t_arr[i] == t)
					return true;

			return false;
		}

		// Very crude sum of a vector3
		public static float Sum(this Vector3 v)
		{
			// Plain component sum, not a length; (1,-1,0) sums to 0.
			return v.x + v.y + v.z;
		}

		public static bool InFrustum(this Camera cam, Vector3 point)
		{
			Vector3 view = cam.WorldToViewportPoint(point);
			// z >= 0 drops points behind the camera; near and far planes are not checked.
			return view.x >= 0f && view.x <= 1f && view.y >= 0f && view.y <= 1f && view.z >= 0f;
		}
	}
}
