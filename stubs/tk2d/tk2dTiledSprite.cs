// Stand-in for 2D Toolkit's tk2dTiledSprite (written from the game's calls).
using UnityEngine;

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(1f, 1f);
}
