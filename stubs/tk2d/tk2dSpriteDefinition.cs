// Stand-in for 2D Toolkit's tk2dSpriteDefinition (written from the game's calls).

public class tk2dSpriteDefinition
{
	public string name;
}
