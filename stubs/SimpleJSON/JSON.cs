// Stand-in for SimpleJSON's JSON parser (written from the game's calls).
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		// Returns null when the text is not JSON. Strings, numbers, true, false and null all become
		// value nodes whose Value is their text (so a JSON null reads as "null").
		public static JSONNode Parse(string aJSON)
		{
			if (aJSON == null)
				return null;
			int pos = 0;
			try
			{
				JSONNode node = ReadValue(aJSON, ref pos);
				SkipSpace(aJSON, ref pos);
				return pos == aJSON.Length ? node : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				pos++;
		}

		static char Next(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length)
				throw new FormatException("JSON: unexpected end");
			return s[pos];
		}

		static void Expect(string s, ref int pos, char c)
		{
			if (Next(s, ref pos) != c)
				throw new FormatException("JSON: expected '" + c + "' at " + pos);
			pos++;
		}

		static JSONNode ReadValue(string s, ref int pos)
		{
			char c = Next(s, ref pos);
			if (c == '{')
			{
				JSONClass obj = new JSONClass();
				pos++;
				if (Next(s, ref pos) == '}')
				{
					pos++;
					return obj;
				}
				while (true)
				{
					if (Next(s, ref pos) != '"')
						throw new FormatException("JSON: expected a key at " + pos);
					string key = ReadString(s, ref pos);
					Expect(s, ref pos, ':');
					obj.Add(key, ReadValue(s, ref pos));
					if (Next(s, ref pos) == '}')
					{
						pos++;
						return obj;
					}
					Expect(s, ref pos, ',');
				}
			}
			if (c == '[')
			{
				JSONArray arr = new JSONArray();
				pos++;
				if (Next(s, ref pos) == ']')
				{
					pos++;
					return arr;
				}
				while (true)
				{
					arr.Add(ReadValue(s, ref pos));
					if (Next(s, ref pos) == ']')
					{
						pos++;
						return arr;
					}
					Expect(s, ref pos, ',');
				}
			}
			if (c == '"')
				return new JSONData(ReadString(s, ref pos), false);

			int start = pos;
			while (pos < s.Length && ",]}:\"".IndexOf(s[pos]) < 0 && !char.IsWhiteSpace(s[pos]))
				pos++;
			string token = s.Substring(start, pos - start);
			double number;
			bool isNumber = token.Length > 0 && (token[0] == '-' || char.IsDigit(token[0]))
				&& double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
			if (!isNumber && token != "true" && token != "false" && token != "null")
				throw new FormatException("JSON: bad value '" + token + "' at " + start);
			return new JSONData(token, true);
		}

		// pos is on the opening quote; returns with pos after the closing quote.
		static string ReadString(string s, ref int pos)
		{
			StringBuilder sb = new StringBuilder();
			pos++;
			while (true)
			{
				if (pos >= s.Length)
					throw new FormatException("JSON: unterminated string");
				char c = s[pos++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (pos >= s.Length)
					throw new FormatException("JSON: unterminated string");
				char e = s[pos++];
				switch (e)
				{
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'u':
					int code;
					if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
						throw new FormatException("JSON: bad \\u escape at " + pos);
					sb.Append((char)code);
					pos += 4;
					break;
				default: sb.Append(e); break;	// \" \\ \/
				}
			}
		}
	}
}
