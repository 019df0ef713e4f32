// Stand-in for SimpleJSON's JSONNode (written from the game's calls).
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	// A JSON value. Reading a key or index that is not there gives a placeholder that equals null, reads as
	// "" / 0 / false, and attaches itself to its parent when something is written through it.
	public class JSONNode
	{
		public virtual JSONNode this[string aKey]
		{
			get { return new JSONMissing(this, aKey, -1); }
			set { }
		}

		public virtual JSONNode this[int aIndex]
		{
			get { return new JSONMissing(this, null, aIndex); }
			set { }
		}

		public virtual int Count { get { return 0; } }

		public virtual string Value { get { return ""; } }

		internal virtual bool IsMissing { get { return false; } }

		public virtual void Add(string aKey, JSONNode aItem)
		{
		}

		public virtual void Add(JSONNode aItem)
		{
			Add(null, aItem);
		}

		public virtual JSONArray AsArray { get { return this as JSONArray; } }

		public virtual JSONClass AsObject { get { return this as JSONClass; } }

		public int AsInt
		{
			get
			{
				int v;
				return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
			}
			set { SetText(value.ToString(CultureInfo.InvariantCulture), true); }
		}

		public double AsDouble
		{
			get
			{
				double v;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
			}
		}

		public float AsFloat { get { return (float)AsDouble; } }

		public bool AsBool
		{
			get
			{
				bool b;
				if (bool.TryParse(Value, out b))
					return b;
				return AsInt != 0;
			}
		}

		internal virtual void SetText(string text, bool literal)
		{
		}

		internal virtual void Write(StringBuilder sb)
		{
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		// A null item (or a placeholder) is stored as JSON null.
		internal static JSONNode OrNull(JSONNode aItem)
		{
			return aItem == null ? new JSONData("null", true) : aItem;
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ')
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}

		public static implicit operator JSONNode(string s)
		{
			return new JSONData(s ?? "null", s == null);
		}

		public static implicit operator string(JSONNode d)
		{
			return d is null ? null : d.Value;
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (b is null)
				return a is null || a.IsMissing;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
