/*
 * Runs the in-level HUD: top and bottom panels that slide in and out, five booster buttons, the
 * win-condition display and the more-moves buttons. A booster click goes through
 * HandleBoostButton. That method checks the guards, disarms every booster, toggles off a repeated
 * choice, and arms the boost either at once or after a purchase popup. The story manager can
 * trigger boosts for tutorials through BoosterShouldActivate. It sets tutorialActive and a grid
 * position, which get past the story guard and the purchase check. Showing a submenu pauses the
 * story and the game; hiding it resumes the game at once and the story 0.25 s later.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TorriRo;

public class MenuLevelHud : BaseMenu
{
	
	
	
	/// <summary>
	/// OnInitialize offsets both panels by this distance, AnimateOut moves them by it, and
	/// AnimateIn tweens them back.
	/// </summary>
	private const float animateDistance= 7f;
	public GameObject TopPanel;
	public GameObject BottomPanel;
	
	
	public CollectionDisplay collectionDisplay;
	
	/// <summary>
	/// Code in this class indexes collections from 0 to 3, so the array needs at least four
	/// entries.
	/// </summary>
	[System.Serializable]
	public class CollectionDisplay
	{
		public GameObject collectionParent;
		public HudCollectable[] collections;
	}
	
	public LevelHudTarget targetDisplay;

	public AVtk2dButton SettingsButton;

	public InLevelBoostButton BoostOneButton;
	public InLevelBoostButton BoostTwoButton;
	public InLevelBoostButton BoostThreeButton;
	public InLevelBoostButton BoostFourButton;
	public InLevelBoostButton BoostFiveButton;
	
	public LevelHudTimer LevelTimer;
	public MoveCountdown MoveCounter;
	public ShellShockTimer ShockTimer;
	
	public LevelTargetBanner instructionBanner;

	/// <summary>
	/// The boost that is currently armed. Clicking the same boost again sets this back to None and
	/// leaves every booster deactivated.
	/// </summary>
	private eInLevelBoostType lastSelection = eInLevelBoostType.None;
	/// <summary>
	/// Set by the story handler and consumed by the next activation callback, which clears it.
	/// </summary>
	private GridPosition tutorialGridPosition = null;
	/// <summary>
	/// Lets one click pass the active-story guard. HandleBoostButton clears it as soon as it has
	/// checked it.
	/// </summary>
	private bool tutorialActive = false;
	
	private Vector3 topPanelFinalPos;
	private Vector3 bottomPanelFinalPos;
	
	#region Initialization

	/// <summary>
	/// Records the final panel positions from the scene layout, then moves the top panel up and the
	/// bottom panel down by animateDistance. This must run before AnimateIn, or the tween targets
	/// would be zero vectors.
	/// </summary>
	public override void OnInitialize()
	{	
		SettingsButton.UIItem.OnClick += HandleSettingsButton;
		
		Singleton<StoryManager>.Instance.StoryActivatedBoostHandler += BoosterShouldActivate;
		
		BoostOneButton.button.UIItem.OnClick += BoostOneClicked;
		BoostTwoButton.button.UIItem.OnClick += BoostTwoClicked;
		BoostThreeButton.button.UIItem.OnClick += BoostThreeClicked;
		BoostFourButton.button.UIItem.OnClick += BoostFourClicked;
		BoostFiveButton.button.UIItem.OnClick += BoostFiveClicked;
		
		topPanelFinalPos = TopPanel.transform.localPosition;
		bottomPanelFinalPos = BottomPanel.transform.localPosition;
		TopPanel.transform.localPosition = new Vector3(topPanelFinalPos.x, topPanelFinalPos.y + animateDistance, topPanelFinalPos.z);
		BottomPanel.transform.localPosition = new Vector3(bottomPanelFinalPos.x, bottomPanelFinalPos.y - animateDistance, bottomPanelFinalPos.z);
		
		foreach (var button in moreMovesButtons) 
		{
			button.UIItem.OnClick += ShowMoreMoves;
		}
	}
	
	[SerializeField] private GameObject moreMovesHolder;
	[SerializeField] private AVtk2dButton[] moreMovesButtons;
	
	public void DisableExtraMovesIfApplicable() 
	{
		// Hidden when moves are unlimited or LevelProgress is below 10. For example, LevelProgress
		// 9 hides the holder and 10 keeps it.
		if(MoveCounter.Unlimited || Singleton<GameData>.Instance.LevelProgress < 10)
		{
			HideExtraMoves();
		}
	}
	
	public void HideExtraMoves() 
	{
		moreMovesHolder.SetActive(false);
	}
	
	void HandleSettingsButton()
	{
		// Settings clicks are ignored while pieces animate in or shell-shock mode is active.
		if(!Singleton<GridManager>.Instance.IsAnimatingPiecesIn && !Singleton<GridManager>.Instance.ShellShockModeActive)
		{	
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			ShowSubMenu(eSubMenus.HudSettingsMenu);
		}
	}
	
	void DisableGameObject(GameObject obj)
	{
		obj.SetActive(false);
	}
	
	#endregion
	
	#region Tutorial Display
	/// <summary>
	/// Routes the story's boost type to the matching click handler. For an unmapped type the
	/// position is cleared, but tutorialActive stays true until the next HandleBoostButton call.
	/// </summary>
	private void BoosterShouldActivate(eInLevelBoostType type, GridPosition gridPos)
	{
		tutorialActive = true;
		this.tutorialGridPosition = gridPos;
		switch (type)
		{
			case eInLevelBoostType.RemoveSingleShell:
				BoostOneClicked();
				break;
			case eInLevelBoostType.RemoveRow:
				BoostTwoClicked();
				break;
			case eInLevelBoostType.RemoveColumn:
				BoostThreeClicked();
				break;
			case eInLevelBoostType.RemoveSquare:
				BoostFourClicked();
				break;
			case eInLevelBoostType.RemoveColor:
				BoostFiveClicked();
				break;
			default:
				tutorialGridPosition = null;
				break;
		}
	}
	#endregion
	
	#region Button Clicks
	void BoostOneClicked()
	{
		// The last argument is the itemCost that the purchase popup receives when the booster
		// can't be used.
		HandleBoostButton(eInLevelBoostType.RemoveSingleShell, 
		                  BoostOneButton, 
		                  Language.Translate("Boosters.ShovelPurchaseTitle"), 
		                  Language.Translate("Boosters.ShovelPurchaseDescription"),
		                  "booster-shovel-large",
		                  19);
	}
	void BoostTwoClicked()
	{
		HandleBoostButton(eInLevelBoostType.RemoveRow, 
		                  BoostTwoButton, 
		                  Language.Translate("Boosters.SquidPurchaseTitle"), 
		                  Language.Translate("Boosters.SquidPurchaseDescription"),
		                  "booster-octopus-large",
		                  21);
	}
	void BoostThreeClicked()
	{
		HandleBoostButton(eInLevelBoostType.RemoveColumn, 
		                  BoostThreeButton, 
		                  Language.Translate("Boosters.JellyfishPurchaseTitle"), 
		                  Language.Translate("Boosters.JellyfishPurchaseDescription"),
		                  "booster-jellyfish-large",
		                  23);
	}
	void BoostFourClicked()
	{
		HandleBoostButton(eInLevelBoostType.RemoveSquare, 
		                  BoostFourButton, 
		                  Language.Translate("Boosters.WhalePurchaseTitle"), 
		                  Language.Translate("Boosters.WhalePurchaseDescription"),
		                  "booster-whale-large",
		                  25);
	}
	void BoostFiveClicked()
	{
		HandleBoostButton(eInLevelBoostType.RemoveColor, 
		                  BoostFiveButton, 
		                  Language.Translate("Boosters.BeachBallPurchaseTitle"), 
		                  Language.Translate("Boosters.BeachBallPurchaseDescription"),
		                  "booster-beachball-large",
		                  27);
	}
	void HandleBoostButton(eInLevelBoostType boost, InLevelBoostButton button, string title, string bodyMessage, string image, int itemCost)
	{
		#region guards
		// While a story is active, only a call made through BoosterShouldActivate gets past this
		// guard.
		if(Singleton<StoryManager>.Instance.hasActiveStory && !tutorialActive){ return; }
		tutorialActive = false;
		if(!Singleton<GridManager>.Instance.CanMakeMove ||
		   Singleton<GridManager>.Instance.ShellShockModeActive ||
		   Singleton<GridManager>.Instance.LevelHasCompleted ||
		   !button.IsUnlocked())
		   	return;
		#endregion
		
		// All boosters are disarmed first, so at most one is ever armed. A second click on the
		// armed boost therefore ends with none armed.
		DeactivateAllBoosts();
		if (boost == lastSelection)
		{
			lastSelection = eInLevelBoostType.None;
			return;
		}
		// Arms the boost on GridManager. With a tutorial position it forces activation at that
		// cell. Otherwise a false result from ToggleActive rolls back the button, the selection
		// and activeBoost to None.
		System.Action callback = ()=>{
			lastSelection = boost;
			Singleton<GridManager>.Instance.activeBoost = boost;
			Singleton<GridManager>.Instance.boostButton = button;
			if (tutorialGridPosition != null)
			{
				button.ToggleActive(true, tutorialGridPosition);
				tutorialGridPosition = null;
			}
			else
			{
				if(!button.ToggleActive()){
					Singleton<GridManager>.Instance.boostButton = null;
					lastSelection = eInLevelBoostType.None;
					Singleton<GridManager>.Instance.activeBoost = lastSelection;
				}
			}
		};
		
		// if activated from tutorial, just hit callback
		if(tutorialGridPosition != null)
		{
			// A tutorial activation skips the CanUseInLevelBooster check entirely.
			callback();
		}
		else if(!Singleton<GameData>.Instance.CanUseInLevelBooster(boost))
		{
			// The game is paused and the callback is handed to the purchase popup. lastSelection
			// stays None unless that callback runs later.
			Singleton<GridManager>.Instance.PauseGame();
			
			ShowMoreBoosters(title, bodyMessage, image, itemCost, boost, button, callback);
			lastSelection = eInLevelBoostType.None;
		}
		else
		{
			callback();
		}
	}
	
	public void DeactivateAllBoostsAndClearLastSelection(bool boosterWasUsed = false)
	{
		DeactivateAllBoosts(boosterWasUsed);
		lastSelection = eInLevelBoostType.None;
	}

	public void DeactivateAllBoosts(bool boosterWasUsed = false)
	{
		BoostOneButton.Deactivate(boosterWasUsed);
		BoostTwoButton.Deactivate(boosterWasUsed);
		BoostThreeButton.Deactivate(boosterWasUsed);
		BoostFourButton.Deactivate(boosterWasUsed);
		BoostFiveButton.Deactivate(boosterWasUsed);
	}
	/// <summary>
	/// Hides both displays first, then shows only the one that fits the game mode.
	/// </summary>
	public void SetWinConditions(WinConditions winConditions)
	{
		collectionDisplay.collectionParent.SetActive(false);
		targetDisplay.gameObject.SetActive(false);

		switch (winConditions.GameMode)
		{
			case eGameModes.Collection:
				collectionDisplay.collectionParent.SetActive(true);
				for (int i = 0; i < 4; ++i)
				{
					// A slot is shown only when its required count is nonzero. For example,
					// ItemsRequired {5,0,3,0} shows slots 0 and 2.
					collectionDisplay.collections[i].gameObject.SetActive(winConditions.Collection.ItemsRequired[i] != 0);
					collectionDisplay.collections[i].SetCollectableType(winConditions.Collection.ItemTypes[i], winConditions.Collection.ItemsRequired[i]);
				}
				break;
			default:
				targetDisplay.gameObject.SetActive(true);
				// Every mode other than Collection shows the one-star target score.
				targetDisplay.SetTargetScore(winConditions.TargetScores.OneStar);
				break;
		}
	}
	#endregion
	
	#region More Moves
	private void ShowMoreMoves()
	{
		#region guards
		if(Singleton<GridManager>.Instance.IsAnimatingPiecesIn || (Singleton<StoryManager>.Instance.hasActiveStory && !tutorialActive))
			return;
		#endregion
		
		var currentMenu = MenuManager.Instance.GetCurrentMenu();
		// The panel is pushed onto the MenuManager's current menu, not directly onto this HUD.
		currentMenu.PushSubMenu(eSubMenus.MoreMovesPanel);
	}
	#endregion
	
	#region Collections
	public void CollectPieceType(eCollectableTypes collectable)
	{
		if (collectable == eCollectableTypes.None)
			return;
		
		// Only the first slot whose type matches gets credited, because the loop breaks after one
		// CollectOne.
		for (int i = 0; i < 4; ++i)
		{
			eCollectableTypes t = collectionDisplay.collections[i].Type;
			if (collectable == t)
			{
				collectionDisplay.collections[i].CollectOne();
				Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.ObjectCollected, 0.1f);
				break;
			}
		}
	}
	
	/// <summary>
	/// Sums LeftToCollect over all four slots, including hidden ones. For example, counts {2,0,1,0}
	/// sum to 3 and the method returns false.
	/// </summary>
	public bool AreCollectablesComplete()
	{
		int left = 0;
		for (int i = 0; i < 4; ++i)
		{
			left += collectionDisplay.collections[i].LeftToCollect;
		}
		
		return left == 0;
	}
	
	public int GetAmountOfCollectable(eCollectableTypes collectable)
	{
		for (int i = 0; i < 4; ++i)
		{
			eCollectableTypes t = collectionDisplay.collections[i].Type;
			if (collectable == t)
			{
				return collectionDisplay.collections[i].LeftToCollect;
			}
		}
		// A type that is not in any slot returns 0, the same value as a finished collectable.
		return 0;
	}
	#endregion
	
	#region Submenu Handling
	public void ShowMoreBoosters(string title, string body, string icon, int cost, eInLevelBoostType boostType, InLevelBoostButton button, Action callback)
	{
		// The popup's contents are stored statically on HudGetBoostersPopup before the submenu is
		// shown.
		HudGetBoostersPopup.SetPanelInfo(title, body, icon, cost, boostType, button, callback);
		ShowSubMenu(eSubMenus.HudGetBoostersMenu);
	}
	
	/// <summary>
	/// Every submenu pauses the story and the game and disarms the boosters, but lastSelection is
	/// left as it was.
	/// </summary>
	public override BaseSubMenu ShowSubMenu(eSubMenus subMenu, Action onShowAction = null)
	{
		Singleton<StoryManager>.Instance.PauseStory();
		Singleton<GridManager>.Instance.PauseGame();
		DeactivateAllBoosts();
		
		return base.ShowSubMenu(subMenu, onShowAction);
	}
	
	public override void HideSubMenu()
	{
		Singleton<GridManager>.Instance.ResumeGame();
		// The game resumes at once; ShowTutorialAgain resumes the story after a 0.25 s wait.
		StartCoroutine(ShowTutorialAgain());
		base.HideSubMenu();
	}
	
	System.Collections.IEnumerator ShowTutorialAgain()
	{
		// small delay so tutorial doesn't show around the same time as the damn settings popup
		yield return new WaitForSeconds(0.25f);
		Singleton<StoryManager>.Instance.ResumeStory();
	}
	#endregion
	
	#region Animation
	public void AnimateIn()
	{
		iTween.MoveTo(TopPanel, iTween.Hash("position", topPanelFinalPos, "time", 0.5f, "delay", 0.05f, "islocal", true, "easeType", iTween.EaseType.easeOutSine, "loopType", iTween.LoopType.none));
		iTween.MoveTo(BottomPanel, iTween.Hash("position", bottomPanelFinalPos, "time", 0.5f, "delay", 0.05f, "islocal", true, "easeType", iTween.EaseType.easeOutSine, "loopType", iTween.LoopType.none));
	}
	
	public void AnimateOut()
	{
		// MoveBy is relative, so this reverses the offset that OnInitialize applied. Calling it
		// twice in a row moves the panels twice as far.
		iTween.MoveBy(TopPanel, iTween.Hash("y", animateDistance, "time", 0.5f, "islocal", true, "easeType", iTween.EaseType.easeInSine, "loopType", iTween.LoopType.none));
		iTween.MoveBy(BottomPanel, iTween.Hash("y", -animateDistance, "time", 0.5f, "islocal", true, "easeType", iTween.EaseType.easeInSine, "loopType", iTween.LoopType.none));
	}
	
	#endregion
	
	public override void OnShow()
	{
		base.OnShow();
		AnimateIn();
	}
	public override void OnBackButtonPressed()
	{
		// Back is ignored during shell-shock mode and after the level has completed.
		if(Singleton<GridManager>.Instance.ShellShockModeActive || Singleton<GridManager>.Instance.LevelHasCompleted)
			return;
		
		if(CurrentSubMenu != null)
		{
			// the level complete popup handles the back button itself
			if(GetCurrentSubMenu() is LevelCompletePopup)
				(GetCurrentSubMenu() as LevelCompletePopup).OnBackButtonPressed();
			else
				PopSubMenu();
		}
		else if(Singleton<StoryManager>.Instance.hasActiveStory || Singleton<StoryManager>.Instance.hasStoryLoaded)
		{
			Singleton<StoryManager>.Instance.PauseStory();
			// Time scale is set back to 1 before the settings submenu is pushed while a story is
			// loaded.
			Time.timeScale = 1;
			PushSubMenu(eSubMenus.HudSettingsMenu);
		}
		else
		{
			// old behavior just pulls up the settings popup
			PushSubMenu(eSubMenus.HudSettingsMenu);
		}
	}
}
