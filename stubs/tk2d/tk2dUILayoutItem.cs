// Stand-in for 2D Toolkit's tk2dUILayoutItem (written from the game's calls).

public class tk2dUILayoutItem
{
	public static tk2dUILayoutItem FixedSizeLayoutItem()
	{
		return new tk2dUILayoutItem();
	}
}
