// Stand-in for SmartLocalization's LanguageManager (written from the game's calls).
using System.Collections.Generic;
using UnityEngine;

namespace SmartLocalization
{
	// English only. The strings are "Key=Value" lines in Resources/Localization/Language_en.txt
	// ("#" starts a comment line, "\n" in a value is a line break).
	public class LanguageManager : MonoBehaviour
	{
		public const string ResourcePath = "Localization/Language_en";

		static LanguageManager instance;
		Dictionary<string, string> texts;

		public static LanguageManager Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = new GameObject("LanguageManager");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<LanguageManager>();
				}
				return instance;
			}
		}

		public SmartCultureInfo GetSupportedSystemLanguage()
		{
			return new SmartCultureInfo("en");
		}

		// A key that is not in the file comes back as the key itself.
		public string GetTextValue(string key)
		{
			if (texts == null)
				Load();
			string value;
			return key != null && texts.TryGetValue(key, out value) ? value : key;
		}

		void Load()
		{
			texts = new Dictionary<string, string>();
			TextAsset asset = Resources.Load(ResourcePath) as TextAsset;
			if (asset == null)
			{
				Debug.LogError("LanguageManager: missing Resources/" + ResourcePath);
				return;
			}
			foreach (string raw in asset.text.Split('\n'))
			{
				string line = raw.TrimEnd('\r');
				int eq = line.IndexOf('=');
				if (line.StartsWith("#") || eq <= 0)
					continue;
				texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
			}
		}
	}
}
