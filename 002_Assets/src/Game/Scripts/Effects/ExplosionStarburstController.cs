using UnityEngine;

/*
* Class: ExplosionStarburstController
* Date Created: 11th March 2015                                                                                                                                            
*
* Summary:
* This is the ExplosionStarburstController class. This class stores the data and functionality
* to control the explosion starburst
*/
public class ExplosionStarburstController : MonoBehaviour 
{
	//A sprite object type that is going to be used during the animation of the explosion starburst
	public tk2dSprite sprite;

	//Method to change the color of the sprite
	public void SetColor (Color c)
	{
		// Only the starburst sprite is tinted. The sprite field must be assigned, or this throws.
		sprite.color = c;
	}
}
