/*
 * Shows one HUD counter for a collection goal. SetCollectableType resets the entry for a type and
 * target count, picks the icon and shows the count. CollectOne then counts down. The first time
 * the count reaches zero, it swaps the number for a tick that animates into place.
 * finishedCollecting stops that animation from replaying until the next SetCollectableType.
 */
using UnityEngine;
using System.CodeDom;


	

public class HudCollectable : MonoBehaviour
{
    [SerializeField] private tk2dSprite sprite;
    [SerializeField] private tk2dTextMesh label;
    [SerializeField] private tk2dSprite tick;
    public int LeftToCollect { get; protected set; }
    public eCollectableTypes Type { get; protected set; }
    private bool finishedCollecting;
	
    /// <summary>
    /// Resets the tick and the finished state so the entry can be reused. None hides the icon; a
    /// type with no case here leaves the icon visible with whatever sprite it last had.
    /// </summary>
    public void SetCollectableType(eCollectableTypes t, int toCollect)
    {
        finishedCollecting = false;
        tick.gameObject.SetActive(false);
        label.gameObject.SetActive(true);
		LeftToCollect = toCollect;
        Type = t;
        sprite.gameObject.SetActive(true);
        switch (Type)
        {
            case eCollectableTypes.None:
                sprite.gameObject.SetActive(false);
                break;
            case eCollectableTypes.ShellRed:
				sprite.SetSprite("shell-red");
                break;
            case eCollectableTypes.ShellBlue:
				sprite.SetSprite("shell-blue");                
                break;
            case eCollectableTypes.ShellGreen:
				sprite.SetSprite("shell-green");
                break;
            case eCollectableTypes.ShellYellow:
				sprite.SetSprite("shell-yellow");
                break;
            case eCollectableTypes.ShellOrange:
				sprite.SetSprite("shell-orange");
                break;
            case eCollectableTypes.ShellPurple:
				sprite.SetSprite("shell-purple");
                break;
            case eCollectableTypes.BottomCollectable1:
				sprite.SetSprite("Icecream01");
                break;
            case eCollectableTypes.BottomCollectable2:
				sprite.SetSprite("Icecream02");
                break;
            case eCollectableTypes.BottomCollectable3:
				sprite.SetSprite("Icecream03");
                break;
            case eCollectableTypes.BottomCollectable4:
				sprite.SetSprite("Icecream04");
                break;
            case eCollectableTypes.MarshmallowPink:
                sprite.SetSprite("MarshmallowPink");
                break;
            case eCollectableTypes.MarshmallowWhite:
                sprite.SetSprite("MarshmallowWhite");
                break;
            case eCollectableTypes.SwappingHazard:
                sprite.SetSprite("ui-crab");
                break;
            default:
                break;
        }
        label.text = LeftToCollect.ToString();
    }
	
	/// <summary>
	/// Clamps at 0, so calls after finishing change nothing visible; a target of 3 shows 2, then 1,
	/// then the tick, while a target of 0 shows the tick on the first call.
	/// </summary>
	public void CollectOne()
	{
		LeftToCollect--;
		if(LeftToCollect <= 0)
		{
			LeftToCollect = 0;
		    if (!finishedCollecting)
		    {
				label.text = LeftToCollect.ToString();
				tick.gameObject.SetActive(true);
				label.gameObject.SetActive(false);
				
				// The tick starts 0.2 right and 0.2 down, at double size and fully transparent.
				// Over one second it then fades in, shrinks to scale 1 and moves back to its
				// original local position.
				Vector3 originalLocalPosition = tick.transform.localPosition;
				Vector3 newLocalPosition = tick.transform.localPosition;
				newLocalPosition.x = newLocalPosition.x + 0.2f;
				newLocalPosition.y = newLocalPosition.y - 0.2f;
				
				tick.transform.localPosition = newLocalPosition;
				tick.transform.localScale = new Vector3(2, 2, 2);
				Color color = tick.color;
				color.a = 0;
				tick.color = color;
				
				AViTween.FadeTo(tick.gameObject, 1.0f, 1.0f, 0.0f, null, iTween.LoopType.none, iTween.EaseType.easeInSine);
				
				iTween.ScaleTo(tick.gameObject, iTween.Hash( "time", 1.0f,//how much to run the tween
					"scale", Vector3.one,//where to tween to
					"easetype", iTween.EaseType.easeInSine));//the easetype for tweening
				
				iTween.MoveTo(tick.gameObject, iTween.Hash( "time", 1.0f,//how much to run the tween
					"position", originalLocalPosition,//where to tween to
					"easetype", iTween.EaseType.easeInSine,//the easetype for tweening
					"islocal", true));								
				
				finishedCollecting = true;
		    }			
		}
		else
		{
            label.text = LeftToCollect.ToString();
		}
	}

}
