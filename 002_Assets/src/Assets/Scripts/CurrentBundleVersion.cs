// The game's bundle version, shown in the contact e-mail's subject (MenuMapSettings.SendEmail).
public static class CurrentBundleVersion
{
    public static readonly string version = "1.0";
}
