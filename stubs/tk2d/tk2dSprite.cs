// Stand-in for 2D Toolkit's tk2dSprite (written from the game's calls).
using UnityEngine;

public class tk2dSprite : tk2dBaseSprite
{
	// A new object with a sprite showing that region of the texture, from a collection of its own named after the texture.
	public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
	{
		GameObject spriteObject = new GameObject(texture.name);
		spriteObject.AddComponent<tk2dSprite>().SetSprite(texture.name);
		return spriteObject;
	}
}
