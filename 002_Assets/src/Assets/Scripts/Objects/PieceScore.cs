using UnityEngine;

/*
* Class: PieceScore
* Date Created: 12th March 2015                                                                                                                                            
*
* Summary:
* This is the PieceScore class. This stores the data and functionality to display the score
* when a piece is matched. This calls the view to display the score.
*/
public class PieceScore
{
	//Public Accessor and Modifiers
	public int Score
	{
		get;
		set;
	}
	public Vector3 Position
	{
		get;
		set;
	}
	public PieceObject.ePieceType PieceType
	{
		get;
		set;
	}
	
	/// <summary>
	/// Copies the piece's base score, world position and type at creation. Later changes to the
	/// piece are not reflected here.
	/// </summary>
	public PieceScore (PieceObject p)
	{
		this.Score = p.BaseScore;
		this.Position = p.SpriteObject.transform.position;
		this.PieceType = p.PieceType;
	}
	public override string ToString()
	{
		return "Score: " + this.Score + " - [" + this.Position.x + ", " + this.Position.y + "] - " + this.PieceType;
	}
}
