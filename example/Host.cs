using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The host's commands, as a person's input would reach the game, and what the cameras show.
/// </summary>
public static class Host
{
	/// <summary>Seconds run after each command, so that moves and camera paths play out.</summary>
	public const float SettleSeconds = 2f;

	/// <summary>Runs one command line; returns false for an unknown or unusable command.</summary>
	public static bool Run(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return true;
		}
		string rest = line.Trim().Substring(words[0].Length).Trim();
		try
		{
			return Run(words, rest);
		}
		catch (FormatException)
		{
			return false;
		}
	}

	static bool Run(string[] words, string rest)
	{
		bool done;
		switch (words[0].ToLowerInvariant())
		{
		case "tap":
			done = Tap(rest);
			break;
		case "swipe":
			done = words.Length == 3 && Swipe(Number(words[1]), Number(words[2]));
			break;
		case "drag":
			done = words.Length == 4 && Drag(words[1], new Vector2(Number(words[2]), Number(words[3])));
			break;
		case "click":
			done = words.Length == 4 && Click(int.Parse(words[1]), new Vector2(Number(words[2]), Number(words[3])));
			break;
		case "key":
			KeyCode key;
			done = Enum.TryParse(rest, true, out key);
			if (done)
			{
				Input.PressKey(key);
			}
			break;
		case "wait":
			Wait(Number(rest));
			return true;
		default:
			return false;
		}
		Wait(SettleSeconds);
		return done;
	}

	/// <summary>
	/// Loads the start scene, or a stage alone (stage test), and runs frames at the pace of real
	/// time until a MetaManager is up, as the save loads on its own thread meanwhile.
	/// </summary>
	public static void Start(string stage)
	{
		Scenes.Register();
		if (stage != null)
		{
			Scenes.RegisterStage(stage);
		}
		Engine.LoadScene(stage ?? "Start");
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (UnityEngine.Object.FindObjectOfType<MetaManager>() == null && clock.Elapsed.TotalSeconds < 30.0)
		{
			Engine.Step();
			System.Threading.Thread.Sleep((int)(Engine.FrameTime * 1000f));
		}
		Wait(SettleSeconds);
	}

	public static void Wait(float seconds)
	{
		for (int i = 0; i < Mathf.CeilToInt(seconds / Engine.FrameTime) && !Engine.Quitting; i++)
		{
			Engine.Step();
		}
	}

	/// <summary>Clicks the enabled button named so, or showing that text.</summary>
	static bool Tap(string name)
	{
		UIButton button = FindButton(name);
		if (button == null)
		{
			return false;
		}
		UICamera.Click(button.gameObject);
		return true;
	}

	/// <summary>A quick drag across the screen by DX, DY pixels, over a few frames.</summary>
	static bool Swipe(float dx, float dy)
	{
		MenuMainGestureDetector detector = UnityEngine.Object.FindObjectOfType<MenuMainGestureDetector>();
		if (detector == null)
		{
			return false;
		}
		const int steps = 5;
		UICamera.DragStart(detector.gameObject);
		for (int i = 0; i < steps; i++)
		{
			Engine.Step();
			UICamera.Drag(detector.gameObject, new Vector2(dx, dy) / steps);
		}
		UICamera.DragEnd(detector.gameObject, null);
		return true;
	}

	/// <summary>Drags a tool button in small steps until its hotspot is over the world point.</summary>
	static bool Drag(string name, Vector2 target)
	{
		GamePlayManager game = UnityEngine.Object.FindObjectOfType<GamePlayManager>();
		GameUIToolButton tool = null;
		foreach (GameUIToolButton t in UnityEngine.Object.FindObjectsOfType<GameUIToolButton>())
		{
			if (Matches(t.gameObject, name))
			{
				tool = t;
			}
		}
		if (game == null || tool == null)
		{
			return false;
		}
		GamePlayUI ui = tool.GetComponentInParent<GamePlayUI>();
		Camera cam = game.gameCamera;
		UICamera.DragStart(tool.gameObject);
		float gain = 0f;
		for (int i = 0; i < 300; i++)
		{
			Engine.Step();
			Vector2 now = cam.WorldToScreenPoint(ui.WorldPosFromNGUI(tool.hotspot.transform));
			Vector2 left = (Vector2)cam.WorldToScreenPoint(target) - now;
			if (left.magnitude < 0.5f)
			{
				break;
			}
			Vector2 step = left.magnitude > 12f ? left.normalized * 12f : left;
			if (gain > 0f)
			{
				step = step / gain;
			}
			UICamera.Drag(tool.gameObject, step);
			if (gain == 0f)
			{
				Vector2 moved = (Vector2)cam.WorldToScreenPoint(ui.WorldPosFromNGUI(tool.hotspot.transform)) - now;
				gain = moved.magnitude > 0f ? moved.magnitude / step.magnitude : 1f;
			}
		}
		Engine.Step();
		UICamera.DragEnd(tool.gameObject, null);
		return true;
	}

	/// <summary>Presses and releases a mouse button over a world point of the game camera.</summary>
	static bool Click(int button, Vector2 world)
	{
		GamePlayManager game = UnityEngine.Object.FindObjectOfType<GamePlayManager>();
		Camera cam = game != null ? game.gameCamera : Camera.main;
		if (cam == null || button < 0 || button > 2)
		{
			return false;
		}
		Input.mousePosition = cam.WorldToScreenPoint(world);
		Input.SetMouseButton(button, true);
		Wait(0.08f);
		Input.SetMouseButton(button, false);
		return true;
	}

	static UIButton FindButton(string name)
	{
		// Only what the UI camera shows can be tapped.
		foreach (UIButton button in UnityEngine.Object.FindObjectsOfType<UIButton>())
		{
			if (button.isEnabled && Matches(button.gameObject, name) && InView(button.transform, UICameraOf()))
			{
				return button;
			}
		}
		return null;
	}

	static bool Matches(GameObject go, string name)
	{
		UILabel label = go.GetComponent<UILabel>();
		return string.Equals(go.name, name, StringComparison.OrdinalIgnoreCase)
			|| (label != null && string.Equals(label.text, name, StringComparison.OrdinalIgnoreCase));
	}

	static Camera UICameraOf()
	{
		UICamera uiCamera = UnityEngine.Object.FindObjectOfType<UICamera>();
		return uiCamera != null ? uiCamera.camera : null;
	}

	static bool InView(Transform t, Camera cam)
	{
		if (cam == null)
		{
			return false;
		}
		Vector3 v = cam.WorldToViewportPoint(t.position);
		return v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
	}

	/// <summary>
	/// What the cameras show: labels in the UI camera's view with their text, enabled buttons,
	/// and in the game camera's view the blocks with their positions and pins, and the visible texts;
	/// then the music.
	/// </summary>
	public static string View()
	{
		StringBuilder view = new StringBuilder();
		Camera uiCamera = UICameraOf();
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
		{
			if (label.enabled && InView(label.transform, uiCamera) && !string.IsNullOrEmpty(label.text))
			{
				UIButton button = label.GetComponent<UIButton>();
				string kind = button == null ? "label" : (button.isEnabled ? "button" : "off");
				view.AppendLine(kind + " " + label.name + ": " + label.text);
			}
		}
		GamePlayManager game = UnityEngine.Object.FindObjectOfType<GamePlayManager>();
		if (game != null && game.gameCamera != null)
		{
			foreach (GamePlayBlock block in UnityEngine.Object.FindObjectsOfType<GamePlayBlock>())
			{
				if (InView(block.transform, game.gameCamera))
				{
					view.AppendLine("block " + block.name + " " + (Vector2)block.transform.position + (block.IsPinned() ? " pinned" : string.Empty));
				}
			}
			foreach (TextMesh text in UnityEngine.Object.FindObjectsOfType<TextMesh>())
			{
				if (InView(text.transform, game.gameCamera) && text.renderer.enabled)
				{
					view.AppendLine("text " + text.name + ": " + text.text);
				}
			}
		}
		foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
		{
			if (source.isPlaying && source.clip != null && source.volume > 0f)
			{
				view.AppendLine("music " + source.clip.name);
			}
		}
		return view.ToString();
	}

	static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
