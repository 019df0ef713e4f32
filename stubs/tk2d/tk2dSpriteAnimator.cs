// Stand-in for 2D Toolkit's tk2dSpriteAnimator (written from the game's calls): remembers the clip, plays nothing.
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
	[SerializeField] private string clipName = "";

	public void Play(string name)
	{
		clipName = name;
	}
}
