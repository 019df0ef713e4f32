using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace TorriRo
{
	// Typed player preferences on PlayerPrefs. A ...Secure value is stored with a check key holding its keyed hash:
	// a value edited by hand no longer matches its check and reads as the default.
	public class AVPrefs
	{
		const string CheckSuffix = "_avcheck";
		const string Salt = "TorriRo.AVPrefs";

		public static int GetInt(string key, int defaultValue)
		{
			return PlayerPrefs.GetInt(key, defaultValue);
		}

		public static void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
		}

		public static bool GetBool(string key, bool defaultValue)
		{
			return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
		}

		public static void SetBool(string key, bool value)
		{
			PlayerPrefs.SetInt(key, value ? 1 : 0);
		}

		public static string GetString(string key, string defaultValue)
		{
			return PlayerPrefs.GetString(key, defaultValue);
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
		}

		// PlayerPrefs has no double: kept as text so no precision is lost.
		public static double GetDouble(string key, double defaultValue)
		{
			double value;
			return double.TryParse(PlayerPrefs.GetString(key, string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static void SetDouble(string key, double value)
		{
			PlayerPrefs.SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static bool GetBoolSecure(string key, bool defaultValue)
		{
			string text = GetSecure(key);
			return text == null ? defaultValue : text == "1";
		}

		public static void SetBoolSecure(string key, bool value)
		{
			SetSecure(key, value ? "1" : "0");
		}

		public static DateTime GetDateTimeSecure(string key, DateTime defaultValue)
		{
			long binary;
			string text = GetSecure(key);
			return text != null && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out binary) ? DateTime.FromBinary(binary) : defaultValue;
		}

		public static void SetDateTimeSecure(string key, DateTime value)
		{
			SetSecure(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
		}

		public static void Save()
		{
			PlayerPrefs.Save();
		}

		static void SetSecure(string key, string text)
		{
			PlayerPrefs.SetString(key, text);
			PlayerPrefs.SetString(key + CheckSuffix, Check(key, text));
		}

		// The stored text, or null when it is missing or does not match its check.
		static string GetSecure(string key)
		{
			if (!PlayerPrefs.HasKey(key))
				return null;
			string text = PlayerPrefs.GetString(key, string.Empty);
			return PlayerPrefs.GetString(key + CheckSuffix, string.Empty) == Check(key, text) ? text : null;
		}

		static string Check(string key, string text)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Salt + "\n" + key + "\n" + text));
			return Convert.ToHexString(hash, 0, 12);
		}
	}
}
