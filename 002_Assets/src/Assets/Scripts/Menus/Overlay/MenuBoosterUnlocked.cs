/*
 * Announces a newly unlocked booster, with title, description and icon chosen from state stored in
 * static fields. One of the two static setters must be called before the menu's OnInitialize runs,
 * because that is when SetupPanel reads the stored type. For a pre-level booster, initializing
 * also auto-activates it for the current level progress. The close and ok buttons behave the same:
 * they pop the submenu and then run the stored completion handler once.
 */
using UnityEngine;
using System;
using TorriRo;

public class MenuBoosterUnlocked : BaseSubMenu
{
	[SerializeField]
	private tk2dTextMesh bottomText;
	
	[SerializeField]
	private tk2dTextMesh topText;
	
	[SerializeField]
	private tk2dSprite icon;
	
	[SerializeField]
	private AVtk2dButton closeButton;
	
	[SerializeField]
	private AVtk2dButton okButton;
	
	/// <summary>
	/// Chooses which of the two stored enum values SetupPanel and OnInitialize read; the other
	/// value is left from an earlier call and ignored.
	/// </summary>
	private static bool boostTypeIsPreLevel;
	private static eInLevelBoostType inLevelBoostType;
	private static ePreLevelBoostType preLevelBoostType;
	/// <summary>
	/// Shared by every instance; cleared after it runs so a second button press, or a later menu,
	/// does not call it again.
	/// </summary>
	private static System.Action completionHandler;
	
	public override void OnInitialize()
	{
		closeButton.UIItem.OnClick += () =>
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			
			// The submenu is popped before the handler runs, so the handler runs after this menu
			// has been removed.
			parentMenu.PopSubMenu();
			
			if(completionHandler != null)
			{
				completionHandler();
				completionHandler = null;
			}
		};
		
		okButton.UIItem.OnClick += () =>
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			
			parentMenu.PopSubMenu();
			
			if(completionHandler != null)
			{
				completionHandler();
				completionHandler = null;
			}
		};
		
		SetupPanel();
		
		if(boostTypeIsPreLevel)
		{
			// Runs during initialization, so the booster is activated as soon as the panel is set
			// up, whichever button is pressed.
			MenuPreLevel.AutoActivateBoostForLevel(Singleton<GameData>.Instance.LevelProgress, preLevelBoostType);
		}
	}
	
	/// <summary>
	/// Records an in-level unlock and the callback to run when the panel is dismissed; replaces any
	/// earlier pending callback.
	/// </summary>
	public static void SetUnlockTypeIsInLevel(eInLevelBoostType boost, System.Action onComplete)
	{
		boostTypeIsPreLevel = false;
		inLevelBoostType = boost;
		completionHandler = onComplete;
	}
	
	/// <summary>
	/// Records a pre-level unlock; OnInitialize also uses this to auto-activate the booster.
	/// </summary>
	public static void SetUnlockTypeIsPreLevel(ePreLevelBoostType boost, System.Action onComplete)
	{
		boostTypeIsPreLevel = true;
		preLevelBoostType = boost;
		completionHandler = onComplete;
	}
	
	public override void OnShow(BaseMenu parent, float delay = 0f, Action onShowAction = null)
	{
		base.OnShow(parent, delay, onShowAction);

		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.DailyChestOpened);
	}
	
	/// <summary>
	/// Sets text and a size-matched icon for the stored booster; a type with no branch here leaves
	/// the panel's existing text and icon unchanged.
	/// </summary>
	private void SetupPanel()
	{
		if(boostTypeIsPreLevel)
		{
			if(preLevelBoostType == ePreLevelBoostType.ColourRemover)
			{
				bottomText.text = Language.Translate("Boosters.ColourRemoverPurchaseTitle");
				topText.text = Language.Translate("Boosters.ColourRemoverPurchaseDescription");
				
				AVtk2dSprite.SetSpriteWithMatchedSize(ref icon, "prelevel-booster-rainbow-large");
			}
			else if(preLevelBoostType == ePreLevelBoostType.LineRemover)
			{
				bottomText.text = Language.Translate("Boosters.LineRemoverPurchaseTitle");
				topText.text = Language.Translate("Boosters.LineRemoverPurchaseDescription");
				
				AVtk2dSprite.SetSpriteWithMatchedSize(ref icon, "prelevel-booster-special-large");				
			}
			else if(preLevelBoostType == ePreLevelBoostType.ExtraMoves)
			{
				bottomText.text = Language.Translate("Boosters.ExtraMovesPurchaseTitle");
				topText.text = Language.Translate("Boosters.ExtraMovesPurchaseDescription");
				
				AVtk2dSprite.SetSpriteWithMatchedSize(ref icon, "prelevel-booster-plusfive-large");				
			}
			else if(preLevelBoostType == ePreLevelBoostType.ExtraTime)
			{
				bottomText.text = Language.Translate("Boosters.ExtraTimePurchaseTitle");
				topText.text = Language.Translate("Boosters.ExtraTimePurchaseDescription");
				
				AVtk2dSprite.SetSpriteWithMatchedSize(ref icon, "prelevel-booster-timer-large");				
			}
		}
		else
		{
			if(inLevelBoostType == eInLevelBoostType.RemoveSingleShell)
			{
				bottomText.text = Language.Translate("Boosters.ShovelPurchaseTitle");
				topText.text = Language.Translate("Boosters.ShovelPurchaseDescription");
	
				AVtk2dSprite.SetSpriteWithMatchedSize(ref icon, "booster-shovel-large");				
			}
			else if(inLevelBoostType == eInLevelBoostType.RemoveRow)
			{
				bottomText.text = Language.Translate("Boosters.SquidPurchaseTitle");
				topText.text = Language.Translate("Boosters.SquidPurchaseDescription");
	
				AVtk2dSprite.SetSpriteWithMatchedSize(ref icon, "booster-octopus-large");				
			}
			else if(inLevelBoostType == eInLevelBoostType.RemoveColumn)
			{
				bottomText.text = Language.Translate("Boosters.JellyfishPurchaseTitle");
				topText.text = Language.Translate("Boosters.JellyfishPurchaseDescription");
	
				AVtk2dSprite.SetSpriteWithMatchedSize(ref icon, "booster-jellyfish-large");				
			}
			else if(inLevelBoostType == eInLevelBoostType.RemoveSquare)
			{
				bottomText.text = Language.Translate("Boosters.WhalePurchaseTitle");
				topText.text = Language.Translate("Boosters.WhalePurchaseDescription");
	
				AVtk2dSprite.SetSpriteWithMatchedSize(ref icon, "booster-whale-large");				
			}
			else if(inLevelBoostType == eInLevelBoostType.RemoveColor)
			{
				bottomText.text = Language.Translate("Boosters.BeachBallPurchaseTitle");
				topText.text = Language.Translate("Boosters.BeachBallPurchaseDescription");
	
				AVtk2dSprite.SetSpriteWithMatchedSize(ref icon, "booster-beachball-large");				
			}
		}
	}
}
