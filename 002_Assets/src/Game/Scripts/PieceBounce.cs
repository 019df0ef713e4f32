using UnityEngine;

/*
* Class: PieceBounce
* Date Created: 29th October 2014	                                                                                                                                          
*
* Summary:
* This is the PieceBounce class. This stores the data and functionality to cause a bounce effect
* on a piece when it is matched.
*/
public class PieceBounce : MonoBehaviour
{
	//Reference to the piece
	[SerializeField]
	private PieceObject piece;

	//Boolean storing whether the sprite is bouncing or not
	private bool isBouncing = false;
	//The current acceleration of the bounce
	private float acceleration = 0;
	//The Current velocity of the bounce
	private float velocity = 0;

	//This bounces the sprite to the specified height over the specified time
	public void BounceSprite (float bounceTime, float bounceHeight)
	{
		//Set the starting velocity
		this.velocity = bounceHeight * 0.5f;
		//Work out the acceleration based on the time
		this.acceleration = this.velocity * (2.0f / bounceTime);
		//Set the sprite bouncing flag
		this.isBouncing = true;
		//Move sprite back to initial position
		this.gameObject.transform.localPosition = Vector3.zero;
	}

	//Bounces the sprite if it currently should
	void Update ()
	{
		//Check to bounce
		if (this.isBouncing) 
		{
			//Do the actual movement based on current velocity
			this.transform.Translate (new Vector3 (0, this.velocity * Time.deltaTime * 60, 0));
			//Apply some acceleration so the sprite slows down and then bounces down
			this.velocity = this.velocity - (this.acceleration * Time.deltaTime);
			
			//when the sprite gets below 0, stop
			if (this.transform.localPosition.y < 0)
			{
				//Reset the local position
				this.transform.localPosition = Vector3.zero;
				//Turn off the bouncing
				this.isBouncing = false;
				//Let the parent know the bounce is complete
				piece.BounceComplete ();
			}
		}
	}

	//This will immediately stop the bounce
	public void StopBounce ()
	{
		// Unlike landing in Update, this leaves the sprite at its current offset and never calls
		// piece.BounceComplete, so the piece is not told that the bounce ended.
		this.isBouncing = false;
	}
}
