// Stand-in for the Unity engine (not Unity itself): Application, platform and language,
// SystemInfo, Debug (to the console), Resources (files under Resources beside the build output)
// and LayerMask (layer names from ProjectSettings/TagManager.asset beside the build output).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer,
		Android,
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch,
		English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic,
		Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
		Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, Unknown,
	}

	public static class Application
	{
		/// <summary>
		/// Always true here; in Unity it is false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }

		static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity-game");

		/// <summary>Settable by the host or a test; a folder of this machine's user data by default. It exists.</summary>
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(dataPath); return dataPath; }
			set { dataPath = value; }
		}

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

		public static SystemLanguage systemLanguage { get; set; } = FromCulture(CultureInfo.CurrentUICulture);

		public static void LoadLevelAdditive(string name)
		{
			Engine.RequestLoad(name);
		}

		public static void Quit()
		{
			// Only raises Engine.Quitting and nothing stops; in Unity, Quit closes the player.
			Engine.Quitting = true;
		}

		static SystemLanguage FromCulture(CultureInfo culture)
		{
			if (culture.Name.Length == 0)
			{
				return SystemLanguage.English;
			}
			while (!culture.IsNeutralCulture && culture.Parent.Name.Length > 0)
			{
				culture = culture.Parent;
			}
			string language = culture.EnglishName == "Hungarian" ? "Hugarian" : culture.EnglishName;
			SystemLanguage result;
			return Enum.TryParse(language, out result) ? result : SystemLanguage.Unknown;
		}
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "Generic Device";
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		/// <summary>
		/// Only .txt, .xml and .png files are found, and the first of these that exists wins.
		/// </summary>
		public static Object Load(string path)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (File.Exists(file + ".txt"))
			{
				return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ".txt") };
			}
			if (File.Exists(file + ".xml"))
			{
				return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ".xml") };
			}
			if (File.Exists(file + ".png"))
			{
				return new Texture2D { name = Path.GetFileName(path), png = File.ReadAllBytes(file + ".png") };
			}
			return null;
		}
	}

	public struct LayerMask
	{
		static Dictionary<string, int> layers;

		public static int NameToLayer(string layerName)
		{
			int layer;
			return Layers().TryGetValue(layerName, out layer) ? layer : -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string layerName in layerNames)
			{
				int layer = NameToLayer(layerName);
				if (layer >= 0)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}

		static Dictionary<string, int> Layers()
		{
			if (layers == null)
			{
				layers = new Dictionary<string, int>();
				string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset");
				if (File.Exists(file))
				{
					foreach (string line in File.ReadAllLines(file))
					{
						// "  User Layer 8: GamePlay Blocks Active"
						string[] parts = line.Trim().Split(new[] { ':' }, 2);
						string[] words = parts[0].Split(' ');
						int layer;
						if (parts.Length == 2 && parts[0].Contains("Layer") && int.TryParse(words[words.Length - 1], out layer)
							&& parts[1].Trim().Length > 0)
						{
							layers[parts[1].Trim()] = layer;
						}
					}
				}
			}
			return layers;
		}
	}
}
