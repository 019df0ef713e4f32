/*
 * Shows a coloured hazard pearl that crossfades between two overlapping sprites and tints a glow
 * sprite to match. The first ChangeToColor call only makes crossfade1 the visible sprite and sets
 * its image. Later calls load the new image into the hidden sprite, fade the two over 0.5 s, and
 * then swap their roles. Every call also moves the glow toward the piece colour at 75% alpha.
 */
using UnityEngine;

public class ColorChangingHazardController : MonoBehaviour 
{
	[SerializeField]
	tk2dSprite crossfade1;
	[SerializeField]
	tk2dSprite crossfade2;
	[SerializeField]
	tk2dSprite glowSprite;

	/// <summary>
	/// activeSprite is the pearl now shown and inactiveSprite is the hidden one; both stay null
	/// until the first ChangeToColor.
	/// </summary>
	tk2dSprite activeSprite;
	tk2dSprite inactiveSprite;

	void SetUpInitialSprites(PieceObject.ePieceType color)
	{
		activeSprite = crossfade1;
		inactiveSprite = crossfade2;
		SetPearlImage(activeSprite, color);					
	}

	/// <summary>
	/// FadeInGlowSprite and FadeOutGlowSprite name each other as iTween oncomplete callbacks on
	/// this object. Once either runs, the glow keeps alternating between alpha 1 at scale 1 and
	/// alpha 0.5 at scale 1.05, at 0.5 s per leg.
	/// </summary>
	void FadeInGlowSprite()
	{	
		AViTween.FadeTo(glowSprite.gameObject, 1.0f, 0.5f, 0.0f, null, iTween.LoopType.none, iTween.EaseType.easeOutExpo);			
		iTween.ScaleTo(glowSprite.gameObject, iTween.Hash("time", 0.5f, "scale", new Vector3(1.0f, 1.0f, 1.0f), "easeType", iTween.EaseType.linear, "looptype", iTween.LoopType.none, "oncompletetarget", gameObject, "oncomplete", "FadeOutGlowSprite"));
	}

	void FadeOutGlowSprite()
	{	
		AViTween.FadeTo(glowSprite.gameObject, 0.5f, 0.5f, 0.0f, null, iTween.LoopType.none, iTween.EaseType.easeOutExpo);
		iTween.ScaleTo(glowSprite.gameObject, iTween.Hash("time", 0.5f, "scale", new Vector3(1.05f, 1.05f, 1.05f), "easeType", iTween.EaseType.linear, "looptype", iTween.LoopType.none, "oncompletetarget", gameObject, "oncomplete", "FadeInGlowSprite"));
	}
	
	public void ChangeToColor(PieceObject.ePieceType color, PieceObject.ePieceType nextColor)
	{
		if(activeSprite == null || inactiveSprite == null)
		{
			SetUpInitialSprites(color);
		}
		else
		{
			// Alpha is zeroed before the image changes, so the new colour is not visible until its
			// fade-in begins.
			Color inactiveCol = inactiveSprite.color;
			inactiveCol.a = 0.0f;
			inactiveSprite.color = inactiveCol;
			SetPearlImage(inactiveSprite, color);
			AViTween.FadeTo(activeSprite.gameObject, 0.0f, 0.5f, 0.0f, null, iTween.LoopType.none, iTween.EaseType.easeOutExpo);	
			AViTween.FadeTo(inactiveSprite.gameObject, 1.0f, 0.5f, 0.0f, null, iTween.LoopType.none, iTween.EaseType.easeOutExpo);
		
			// The roles are swapped so the next call fades out the sprite that was just faded in.
			tk2dSprite tempSprite = activeSprite;
			activeSprite = inactiveSprite;
			inactiveSprite = tempSprite;
		}
		Color col = PieceObject.ColorForType(color);
		col.a = 0.75f;

		AViTween.ColorTo(glowSprite.gameObject, col, 0.5f, 0.0f);
	}

	/// <summary>
	/// A colour with no case here leaves the sprite's current image unchanged.
	/// </summary>
	void SetPearlImage(tk2dSprite pearl, PieceObject.ePieceType color)
	{
		switch(color)
		{
		case PieceObject.ePieceType.Red :
			pearl.SetSprite("pearl-red");
			break;
		case PieceObject.ePieceType.Green :
			pearl.SetSprite("pearl-green");
			break;
		case PieceObject.ePieceType.Blue :
			pearl.SetSprite("pearl-blue");
			break;
		case PieceObject.ePieceType.Yellow :
			pearl.SetSprite("pearl-yellow");
			break;
		case PieceObject.ePieceType.Orange :
			pearl.SetSprite("pearl-orange");
			break;
		case PieceObject.ePieceType.Purple :
			pearl.SetSprite("pearl-purple");
			break;
		}
	}

}
