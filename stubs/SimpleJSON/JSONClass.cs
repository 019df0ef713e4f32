// Stand-in for SimpleJSON's JSONClass, a JSON object (written from the game's calls).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	// Keeps its keys in the order they were added; enumerates KeyValuePair<string, JSONNode>.
	public class JSONClass : JSONNode, IEnumerable
	{
		List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

		int Find(string aKey)
		{
			return items.FindIndex(p => p.Key == aKey);
		}

		public override JSONNode this[string aKey]
		{
			get
			{
				int i = Find(aKey);
				return i < 0 ? base[aKey] : items[i].Value;
			}
			set { Add(aKey, value); }
		}

		public override int Count { get { return items.Count; } }

		public override void Add(string aKey, JSONNode aItem)
		{
			if (aKey == null)
				aKey = Guid.NewGuid().ToString();
			KeyValuePair<string, JSONNode> pair = new KeyValuePair<string, JSONNode>(aKey, OrNull(aItem));
			int i = Find(aKey);
			if (i < 0)
				items.Add(pair);
			else
				items[i] = pair;
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				WriteString(sb, items[i].Key);
				sb.Append(':');
				items[i].Value.Write(sb);
			}
			sb.Append('}');
		}
	}
}
