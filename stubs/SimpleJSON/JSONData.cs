// Stand-in for SimpleJSON's JSONData, a string, number, true/false or null value (written from the game's calls).
using System.Text;

namespace SimpleJSON
{
	internal class JSONData : JSONNode
	{
		string text;
		bool literal;	// written without quotes (a number, true, false or null)

		internal JSONData(string text, bool literal)
		{
			this.text = text;
			this.literal = literal;
		}

		public override string Value { get { return text; } }

		internal override void SetText(string text, bool literal)
		{
			this.text = text;
			this.literal = literal;
		}

		internal override void Write(StringBuilder sb)
		{
			if (literal)
				sb.Append(text);
			else
				WriteString(sb, text);
		}
	}
}
