// Stand-in for the Unity engine (not Unity itself): Input, Screen and Time. The host presses
// keys and mouse buttons and moves the pointer; the frame loop advances Time.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
	}

	public static class Input
	{
		static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static bool[] held = new bool[3];
		static bool[] down = new bool[3];
		static bool[] up = new bool[3];
		static Collider2D pressed;

		public static Vector3 mousePosition { get; set; }

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return held[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return down[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return up[button];
		}

		/// <summary>Host: the key goes down in the next frame.</summary>
		public static void PressKey(KeyCode key)
		{
			keysDown.Add(key);
		}

		/// <summary>Host: presses or releases a mouse button for the next frame.</summary>
		public static void SetMouseButton(int button, bool isDown)
		{
			if (held[button] == isDown)
			{
				return;
			}
			held[button] = isDown;
			if (isDown)
			{
				down[button] = true;
			}
			else
			{
				up[button] = true;
			}
		}

		/// <summary>Button 0 pressed and released over the same collider sends it OnMouseUpAsButton.</summary>
		internal static void SendMouseMessages()
		{
			if (down[0])
			{
				pressed = ColliderUnderMouse();
			}
			if (up[0])
			{
				Collider2D released = ColliderUnderMouse();
				if (released != null && released == pressed)
				{
					released.gameObject.SendMessage("OnMouseUpAsButton");
				}
				pressed = null;
			}
		}

		static Collider2D ColliderUnderMouse()
		{
			Camera cam = Camera.main;
			if (cam == null)
			{
				return null;
			}
			Vector2 point = cam.ScreenToWorldPoint(mousePosition);
			Collider2D best = null;
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (c.enabled && c.Contains(point) && (best == null || c.transform.position.z < best.transform.position.z))
				{
					best = c;
				}
			}
			return best;
		}

		internal static void EndFrame()
		{
			keysDown.Clear();
			for (int i = 0; i < down.Length; i++)
			{
				down[i] = false;
				up[i] = false;
			}
		}
	}

	public struct Resolution
	{
		public int width;
		public int height;
	}

	public static class Screen
	{
		static int screenWidth = 1280;
		static int screenHeight = 720;

		public static int width { get { return screenWidth; } }
		public static int height { get { return screenHeight; } }
		public static bool fullScreen { get; set; } = true;
		public static bool showCursor { get; set; } = true;

		public static Resolution currentResolution
		{
			get { return new Resolution { width = 1920, height = 1080 }; }
		}

		/// <summary>Also the host's way to size the screen.</summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			screenWidth = width;
			screenHeight = height;
			fullScreen = fullscreen;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get { return deltaTime; } }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get { return time; } }

		internal static void Advance(float step)
		{
			deltaTime = step;
			time += step;
		}

		internal static void Reset()
		{
			deltaTime = 0f;
			time = 0f;
		}
	}
}
