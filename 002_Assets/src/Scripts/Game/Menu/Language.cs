using SmartLocalization;

// The game's texts in the player's language, by key (e.g. "Menus.StarsRequired"), from SmartLocalization.
public class Language
{
	public static string Translate(string key)
	{
		return LanguageManager.Instance.GetTextValue(key);
	}
}
