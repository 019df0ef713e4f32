// Stand-in for 2D Toolkit's tk2dSpriteCollectionSize (written from the game's calls): the size a new collection's sprites are drawn at.

public class tk2dSpriteCollectionSize
{
	public static tk2dSpriteCollectionSize Default() { return new tk2dSpriteCollectionSize(); }
}
