// Stand-in for Unity's UnityEngine.PlayerPrefs: kept in Application.persistentDataPath/PlayerPrefs.txt (written from the game's calls).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	// One line per key: kind (i or s), key and value separated by tabs, with \ \t \n \r escaped.
	public sealed class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				string file = FilePath;
				if (values != null && loadedFrom == file) return values;
				values = new Dictionary<string, object>();
				loadedFrom = file;
				if (File.Exists(file))
					foreach (string line in File.ReadAllLines(file))
					{
						string[] p = line.Split('\t');
						if (p.Length != 3) continue;
						string key = Unescape(p[1]), text = Unescape(p[2]);
						if (p[0] == "i") values[key] = int.Parse(text, CultureInfo.InvariantCulture);
						else values[key] = text;
					}
				return values;
			}
		}

		internal static void Unload() { values = null; }

		public static int GetInt(string key, int defaultValue = 0) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		static void Set(string key, object value)
		{
			Values[key] = value;
			Save();
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in Values)
			{
				string kind = kv.Value is int ? "i" : "s";
				string text = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(kind).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(text)).Append('\n');
			}
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, sb.ToString());
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
