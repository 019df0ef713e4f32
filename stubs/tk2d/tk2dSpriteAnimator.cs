// Stand-in for 2D Toolkit's tk2dSpriteAnimator (written from the game's calls): a clip played shows as the sprite of its name; nothing animates.
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
	public void Play(string name)
	{
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null)
			sprite.SetSprite(name);
	}
}
