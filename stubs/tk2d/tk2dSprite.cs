// Stand-in for 2D Toolkit's tk2dSprite (written from the game's calls).

public class tk2dSprite : tk2dBaseSprite
{
}
