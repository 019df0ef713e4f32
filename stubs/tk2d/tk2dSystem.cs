// Stand-in for 2D Toolkit's tk2dSystem (written from the game's calls).

public class tk2dSystem
{
	public static string CurrentPlatform { get; set; }
}
