using UnityEngine;

/// <summary>
/// Platform questions and small helpers shared by the game scripts.
/// </summary>
public static class Utils
{
	/// <summary>
	/// World radius of a fingertip around the touched point, for picks that allow some slack.
	/// </summary>
	private const float fingertipRadius = 0.05f;

	public static bool IsPlatformPC()
	{
		return MetaManager.IsPlatformPC();
	}

	public static bool IsPlatformLinux()
	{
		return MetaManager.IsPlatformLinux();
	}

	public static bool IsPlatformAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	public static bool IsPlatformIOS()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer;
	}

	/// <summary>
	/// Amazon devices are Android devices whose model name starts with "Amazon".
	/// </summary>
	public static bool IsPlatformAndroidAmazon()
	{
		return IsPlatformAndroid() && SystemInfo.deviceModel.StartsWith("Amazon");
	}

	public static bool IsPlatformMobile()
	{
		return IsPlatformAndroid() || IsPlatformIOS();
	}

	/// <summary>
	/// Picks the component on the collider at exactly this point in the layer mask.
	/// </summary>
	public static bool Pick2DPrecise<T>(Vector2 positionWorld, int layerMask, out T picked) where T : Component
	{
		Collider2D collider = Physics2D.OverlapPoint(positionWorld, layerMask);
		picked = (null != collider) ? collider.GetComponent<T>() : null;
		return null != picked;
	}

	/// <summary>
	/// Like Pick2DPrecise, but a collider within a fingertip of the point is picked too.
	/// </summary>
	public static bool Pick2D<T>(Vector2 positionWorld, int layerMask, out T picked) where T : Component
	{
		if (Pick2DPrecise<T>(positionWorld, layerMask, out picked))
		{
			return true;
		}

		Collider2D[] colliders = Physics2D.OverlapCircleAll(positionWorld, fingertipRadius, layerMask);
		for (int i = 0; i < colliders.Length; ++i)
		{
			picked = colliders[i].GetComponent<T>();
			if (null != picked)
			{
				return true;
			}
		}
		return false;
	}

	public static float[] ArrayFromVector2(Vector2 v)
	{
		return new float[] { v.x, v.y };
	}

	public static Vector2 Vector2FromArray(float[] a)
	{
		return new Vector2(a[0], a[1]);
	}

	public static float[] ArrayFromVector3(Vector3 v)
	{
		return new float[] { v.x, v.y, v.z };
	}

	public static Vector3 Vector3FromArray(float[] a)
	{
		return new Vector3(a[0], a[1], a[2]);
	}

	public static float[] ArrayFromQuaternion(Quaternion q)
	{
		return new float[] { q.x, q.y, q.z, q.w };
	}

	public static Quaternion QuaternionFromArray(float[] a)
	{
		return new Quaternion(a[0], a[1], a[2], a[3]);
	}
}
