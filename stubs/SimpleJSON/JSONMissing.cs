// Stand-in for SimpleJSON's placeholder for a missing key or index (written from the game's calls).
using System.Text;

namespace SimpleJSON
{
	// Stands for parent[key] (or parent[index] when key is null) until something is written through it;
	// then it makes the node, attaches it to the parent and forwards to it from then on.
	internal class JSONMissing : JSONNode
	{
		JSONNode parent;
		string key;
		int index;
		JSONNode made;

		internal JSONMissing(JSONNode parent, string key, int index)
		{
			this.parent = parent;
			this.key = key;
			this.index = index;
		}

		JSONNode Make(JSONNode node)
		{
			if (made is null)
			{
				made = node;
				if (key != null)
					parent[key] = node;
				else
					parent[index] = node;
			}
			return made;
		}

		internal override bool IsMissing { get { return made is null; } }

		public override JSONNode this[string aKey]
		{
			get { return made is null ? base[aKey] : made[aKey]; }
			set { Make(new JSONClass())[aKey] = value; }
		}

		public override JSONNode this[int aIndex]
		{
			get { return made is null ? base[aIndex] : made[aIndex]; }
			set { Make(new JSONArray())[aIndex] = value; }
		}

		public override int Count { get { return made is null ? 0 : made.Count; } }

		public override string Value { get { return made is null ? "" : made.Value; } }

		public override void Add(string aKey, JSONNode aItem)
		{
			Make(aKey == null ? (JSONNode)new JSONArray() : new JSONClass()).Add(aKey, aItem);
		}

		public override JSONArray AsArray { get { return made is null ? new JSONArray() : made.AsArray; } }

		public override JSONClass AsObject { get { return made is null ? new JSONClass() : made.AsObject; } }

		internal override void SetText(string text, bool literal)
		{
			if (made is null)
				Make(new JSONData(text, literal));
			else
				made.SetText(text, literal);
		}

		internal override void Write(StringBuilder sb)
		{
			if (!(made is null))
				made.Write(sb);
		}
	}
}
