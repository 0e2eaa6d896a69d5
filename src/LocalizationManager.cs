using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Application = UnityEngine.Application;

/// <summary>
/// Static string tables keyed by language name, loaded once from XML text resources: the default
/// table plus one for each SystemLanguage name that has a resource. Initialize picks the current
/// language from the system language, falling back to the default, and GetString looks ids up in
/// that table. The static constructor runs Initialize, and the initialized flag turns later calls
/// into no-ops.
/// </summary>
public class LocalizationManager
{
	public const string LOCALIZATION_PREFIX = "@";
	public const string DEFAULT_LANGUAGE = "Default";

	private static Dictionary<string, Dictionary<string, string>> languageStrings = new Dictionary<string, Dictionary<string, string>>();

	private static bool initialized = false;

	private static SystemLanguage currentSystemLanguage = SystemLanguage.English;
	private static string currentLanguage = DEFAULT_LANGUAGE;

	static LocalizationManager()
	{
		Initialize();
	}

	public static string CurrentLanguage
	{
		get { return currentLanguage; }
	}

	public static bool NeedsLocalization(string s)
	{
		return !string.IsNullOrEmpty(s) && s.StartsWith(LOCALIZATION_PREFIX);
	}

	/// <summary>
	/// Looks an id up with any "@" prefix removed. An unknown id comes back without its prefix;
	/// null or empty comes back unchanged. The Default table must exist, because a missing key in
	/// languageStrings throws.
	/// </summary>
	public static string GetString(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return id;
		}

		if (NeedsLocalization(id))
		{
			id = id.Substring(LOCALIZATION_PREFIX.Length);
		}

		var curLangStrings = languageStrings[currentLanguage];
		if (curLangStrings.ContainsKey(id))
		{
			return curLangStrings[id];
		}

		return id;
	}

	public static void Initialize()
	{
		if (LocalizationManager.initialized)
		{
			return;
		}
		LocalizationManager.initialized = true;

		LocalizationManager.LoadStringsForLanguage(DEFAULT_LANGUAGE);
		var systemLanguageNames = Enum.GetValues(typeof(SystemLanguage));
		foreach (var systemLanguageName in systemLanguageNames)
		{
			var systemLanguageNameString = systemLanguageName.ToString();
			LocalizationManager.LoadStringsForLanguage(systemLanguageNameString);
		}

		SystemLanguage newSystemLanguage = Application.systemLanguage;
		// currentSystemLanguage starts as English, so an English system skips this block and keeps
		// the default table.
		if (newSystemLanguage != currentSystemLanguage)
		{
			currentSystemLanguage = newSystemLanguage;
			if (currentSystemLanguage == SystemLanguage.English)
			{
				currentLanguage = DEFAULT_LANGUAGE;
			}
			else
			{
				string currentLanguageUnity = currentSystemLanguage.ToString();
				// Only a language whose resource loaded can be chosen; any other falls back to
				// Default.
				if (languageStrings.ContainsKey(currentLanguageUnity))
				{
					currentLanguage = currentLanguageUnity;
				}
				else
				{
					currentLanguage = DEFAULT_LANGUAGE;
				}
			}
		}
	}

	private static void LoadStringsForLanguage(string language)
	{
		// The path is "Strings/strings" for the default and otherwise, for example,
		// "Strings/French/strings".
		var resourceString = "Strings/";
		if (language != DEFAULT_LANGUAGE)
		{
			resourceString += language + "/";
		}
		resourceString += "strings";
		var stringsTextAsset = Resources.Load(resourceString) as TextAsset;
		if (stringsTextAsset == null)
		{
			return;
		}

		Dictionary<string, string> langStrings = new Dictionary<string, string>();
		// Registered before parsing, so a file that fails to parse or lacks a root named resources
		// leaves an empty table. Initialize can still select that language, and GetString then
		// returns bare ids.
		languageStrings.Add(language, langStrings);

		try
		{
			XmlDocument xmlDocument = new XmlDocument();
			// Keeps the parser from resolving external resources named in the document.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(stringsTextAsset.text);

			// The last top-level node must be the resources element; only its string children with
			// a non-empty name attribute are read.
			XmlNode resourcesNode = xmlDocument.LastChild;
			if (resourcesNode.Name != "resources")
			{
				Debug.Log("Error loading strings for [" + language + "], no strings in file");
				return;
			}

			foreach (XmlNode stringNode in resourcesNode.ChildNodes)
			{
				if (stringNode.Name == "string")
				{
					XmlAttribute nameAttribute = stringNode.Attributes["name"];
					if (nameAttribute != null)
					{
						string stringName = nameAttribute.Value;
						if (!string.IsNullOrEmpty(stringName))
						{
							// The first entry for a name wins; later duplicates are logged and
							// skipped. Regex.Unescape turns escape sequences such as \n in the
							// text into real characters.
							if (!langStrings.ContainsKey(stringName))
							{
								langStrings.Add(
									stringName,
									Regex.Unescape(stringNode.InnerText)
								);
							}
							else
							{
								Debug.LogError("Found duplicate string ID [" + stringName + "]!");
							}
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("Error loading strings for [" + language + "], [" + e.Message + "]\n" + e.StackTrace);
			// Any exception drops every entry read so far for this language.
			langStrings.Clear();
		}
	}

	// Don't use Steam names directly, too many special cases.
	private static bool TryGetSystemLanguageFromSteamLanguage(string steamLanguage, out SystemLanguage systemLanguage)
	{
		// Maps a language name, matched case-insensitively, to a SystemLanguage and reports
		// whether one was found; null, empty or unlisted names give Unknown and false. Some names
		// share a result: both Chinese variants map to Chinese, and brazilian and portuguese both
		// map to Portuguese.
		systemLanguage = SystemLanguage.Unknown;

		if (!string.IsNullOrEmpty(steamLanguage))
		{
			steamLanguage = steamLanguage.ToLowerInvariant();
		}
		else
		{
			steamLanguage = string.Empty;
		}

		switch (steamLanguage)
		{
			case "arabic": systemLanguage = SystemLanguage.Arabic; break;
			case "brazilian": systemLanguage = SystemLanguage.Portuguese; break;
			case "bulgarian": systemLanguage = SystemLanguage.Bulgarian; break;
			case "czech": systemLanguage = SystemLanguage.Czech; break;
			case "danish": systemLanguage = SystemLanguage.Danish; break;
			case "dutch": systemLanguage = SystemLanguage.Dutch; break;
			case "english": systemLanguage = SystemLanguage.English; break;
			case "finnish": systemLanguage = SystemLanguage.Finnish; break;
			case "french": systemLanguage = SystemLanguage.French; break;
			case "german": systemLanguage = SystemLanguage.German; break;
			case "greek": systemLanguage = SystemLanguage.Greek; break;
			case "hungarian": systemLanguage = SystemLanguage.Hugarian; break;
			case "italian": systemLanguage = SystemLanguage.Italian; break;
			case "japanese": systemLanguage = SystemLanguage.Japanese; break;
			case "koreana": systemLanguage = SystemLanguage.Korean; break;
			case "norwegian": systemLanguage = SystemLanguage.Norwegian; break;
			case "polish": systemLanguage = SystemLanguage.Polish; break;
			case "portuguese": systemLanguage = SystemLanguage.Portuguese; break;
			case "romanian": systemLanguage = SystemLanguage.Romanian; break;
			case "russian": systemLanguage = SystemLanguage.Russian; break;
			case "schinese": systemLanguage = SystemLanguage.Chinese; break;
			case "spanish": systemLanguage = SystemLanguage.Spanish; break;
			case "swedish": systemLanguage = SystemLanguage.Swedish; break;
			case "tchinese": systemLanguage = SystemLanguage.Chinese; break;
			case "thai": systemLanguage = SystemLanguage.Thai; break;
			case "turkish": systemLanguage = SystemLanguage.Turkish; break;
			case "ukrainian": systemLanguage = SystemLanguage.Ukrainian; break;
			default: break;
		}

		return systemLanguage != SystemLanguage.Unknown;
	}
}
