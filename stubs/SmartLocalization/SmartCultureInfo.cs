// Stand-in for SmartLocalization's SmartCultureInfo (written from the game's calls).

namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode { get; private set; }

		public SmartCultureInfo(string languageCode)
		{
			this.languageCode = languageCode;
		}
	}
}
