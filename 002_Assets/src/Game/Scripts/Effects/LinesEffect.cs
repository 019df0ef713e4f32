using UnityEngine;
using System.Collections;

/*
* Class: LineEffectController
* Date Created: 11th March 2015                                                                                                                                            
*
* Summary:
* This is the LineEffectController class. This stores all the data and functionality
* to control the line effect animation and related animations.
*/
public class LineEffectController : MonoBehaviour
{
	//The sprite object for the lines
	public tk2dSprite lines;
	//The sprite object for the glow
	public tk2dSprite glow;

	//Method to set the colour of the lines
	public void SetColor (Color c)
	{
		lines.color = c;
	}
	
	void Start ()
	{
		// Matches the starting scale used by the tween, so the sprites look the same before the
		// first animation.
		this.lines.transform.localScale = new Vector3 (1.2f, 0.1f, 1);
		this.glow.transform.localScale = new Vector3 (1.2f, 0.1f, 1);
	}

	//Plays the animation when it becomes active
	void OnEnable ()
	{
		// Clears any tween left on this object so that repeated enables start cleanly.
		iTween.Stop (this.gameObject);
		StartCoroutine (StartAnimationWithDelay (lines, 0));
		StartCoroutine (StartAnimationWithDelay (glow, 0));
	}

	IEnumerator StartAnimationWithDelay (tk2dSprite target, float delay)
	{
		yield return new WaitForSeconds (delay);
		// The scale is reset on every enable, then y ping-pongs between 0.1 and 0.5, taking one
		// second each way.
		target.transform.localScale = new Vector3 (1.2f, 0.1f, 1);
		iTween.ScaleTo (target.gameObject, iTween.Hash ("looptype", "pingPong", "y", 0.5f, "easetype", iTween.EaseType.linear,"time",1.0f));
	}
}
