// Stand-in for SimpleJSON's JSONArray (written from the game's calls).
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	public class JSONArray : JSONNode, IEnumerable
	{
		List<JSONNode> items = new List<JSONNode>();

		// Setting an index outside the array (the game uses -1) appends.
		public override JSONNode this[int aIndex]
		{
			get { return aIndex >= 0 && aIndex < items.Count ? items[aIndex] : base[aIndex]; }
			set
			{
				if (aIndex >= 0 && aIndex < items.Count)
					items[aIndex] = OrNull(value);
				else
					items.Add(OrNull(value));
			}
		}

		public override int Count { get { return items.Count; } }

		public override void Add(string aKey, JSONNode aItem)
		{
			items.Add(OrNull(aItem));
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				items[i].Write(sb);
			}
			sb.Append(']');
		}
	}
}
