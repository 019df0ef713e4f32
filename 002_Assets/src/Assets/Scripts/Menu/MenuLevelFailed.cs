/*
 * Shows the level-failed popup, using a level number, score and continue flag that the static
 * SetLevelFinishedInfo stores before this component's Start runs. Start wires the buttons and
 * calls SetupPanelInfo, which slides in either the continue panel or the retry panel. Continuing
 * spends premium currency to resume the level. If the player can't afford it, a buy-currency
 * submenu slides in over the continue panel instead. The shared buttonHasBeenClicked flag blocks
 * repeat clicks until an animation callback or a submenu close clears it.
 */
using UnityEngine;
using System;
using TorriRo;
using System.Globalization;

public class LevelFailedPopup : BaseMenu 
{
	public tk2dTextMesh LevelNumber;
	public tk2dTextMesh LevelScore;
	public tk2dTextMesh CoinText;
	
	public AVtk2dButton ContinueButton;
	public AVtk2dButton ContinueLevelButton;
	public AVtk2dButton DontContinueButton;
	
	public GameObject RetryPanel;
	public GameObject ContinuePanel;
	
	/// <summary>
	/// Every handler sets this on its first click and returns early while it is set. It is cleared
	/// only in Start, OnShow, PanelHasAnimated and the submenu close completions.
	/// ReturnToMenuButton leaves it set because that path replaces the whole menu.
	/// </summary>
	bool buttonHasBeenClicked;
	
	/// <summary>
	/// Premium currency charged for each continue.
	/// </summary>
	const int k_CONTINUE_COST = 9;
	
	/// <summary>
	/// These are static so SetLevelFinishedInfo can fill them before an instance exists. Every
	/// instance reads the same values.
	/// </summary>
	static int _levelNum;
	static int _score;
	static bool _isAbleToContinue = false;
	
	void Start()
	{
		buttonHasBeenClicked = false;
		
		CoinText.text = Singleton<GameData>.Instance.PremiumCurrency.ToString();
		
		ContinueLevelButton.UIItem.OnClick += ()=>
		{
			if(buttonHasBeenClicked)
				return;
			buttonHasBeenClicked = true;
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			
			// The balance is checked before anything is spent. The else branch opens the shop and
			// leaves the level in its failed state.
			if(Singleton<GameData>.Instance.CanAffordPremiumCurrency(k_CONTINUE_COST))
			{
				// Analytics
				Singleton<Analytics>.Instance.RecordMovesPurchasedAtEndOfLevel(_levelNum, Singleton<GridManager>.Instance.GameModeIsMoves());
				
				Singleton<GameData>.Instance.ConsumePremiumCurrency(k_CONTINUE_COST);
				// The level resumes before this popup is popped from the menu stack.
				Singleton<GridManager>.Instance.ResumeLevelWithMoreTimeMoves();
				MenuManager.Instance.PopMenu();
			}else{
				// The prefab path is looked up by casting the submenu enum to an index. The
				// instance is parented beside ContinuePanel so both move in the same local space.
				GameObject menu = Resources.Load(GameConstants.ResourcePaths.SubMenuScreens[(int)eSubMenus.MapBuyPremiumCurrencyMenu]) as GameObject;
				menu = GameObject.Instantiate(menu);
				menu.transform.parent = ContinuePanel.transform.parent;
				menu.transform.position = ContinuePanel.transform.position;
				MenuMapBuyPremiumCurrency controller = menu.GetComponent<MenuMapBuyPremiumCurrency>();
				controller.OnInitialize();
				// Purchases made in the shop may change the balance, so the coin text is refreshed
				// on close. The click flag is released only in the slide-out completion, which
				// also destroys the submenu, so continue can't fire during the tween.
				controller.CloseButton.UIItem.OnClick += ()=>{
					System.Action<object> BeforeLevelPopupHasFinished = (object param) => 
					{ 
						buttonHasBeenClicked = false;
						GameObject.Destroy(menu); 
					};
					
					CoinText.text = Singleton<GameData>.Instance.PremiumCurrency.ToString();
					
					iTween.MoveTo(menu, iTween.Hash( 
					"time", 0.25f, 
					"position", GameConstants.Animations.MenuAnimateAwayPosition, 
					"easeType", iTween.EaseType.easeInSine, "looptype", iTween.LoopType.none, "islocal", true, 
					"oncomplete", BeforeLevelPopupHasFinished));
					
					// bring back menus
					iTween.MoveTo(ContinuePanel.gameObject, iTween.Hash( 
					"time", 0.6f, "delay", 0.1f, "position", GameConstants.Animations.MenuAnimateToPosition, 
					"easeType", iTween.EaseType.spring, "looptype", iTween.LoopType.none, "islocal", true));
				};
				
				// move stuff
				iTween.MoveTo(ContinuePanel.gameObject, iTween.Hash( 
				"time", 0.25f, 
				"position", GameConstants.Animations.MenuAnimateAwayPosition, 
				"easeType", iTween.EaseType.easeInSine, "looptype", iTween.LoopType.none, "islocal", true));
				
				// The submenu is started at the animate-from position so its delayed spring tween
				// slides it in while the continue panel slides away.
				menu.transform.position = GameConstants.Animations.MenuAnimateFromPosition;
				iTween.MoveTo(menu.gameObject, iTween.Hash( 
				"time", 0.6f, "delay", 0.1f, "position", GameConstants.Animations.MenuAnimateToPosition, 
				"easeType", iTween.EaseType.spring, "looptype", iTween.LoopType.none, "islocal", true));
			}
		};
		
		DontContinueButton.UIItem.OnClick += DidClickDontContinue;
		
		ContinueButton.UIItem.OnClick += ReturnToMenuButton;

		SetupPanelInfo();
	}
	
	/// <summary>
	/// Sets MenuPreLevel.SaveBoosters, then swaps the continue panel for the retry panel. The click
	/// flag stays set until the retry tween calls PanelHasAnimated.
	/// </summary>
	void DidClickDontContinue()
	{
		if(buttonHasBeenClicked)
			return;
		buttonHasBeenClicked = true;
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
		
		MenuPreLevel.SaveBoosters = true;
		
		iTween.MoveTo(ContinuePanel.gameObject, iTween.Hash( 
		"time", 0.25f, 
		"position", GameConstants.Animations.MenuAnimateAwayPosition, 
		"easeType", iTween.EaseType.easeInSine, "looptype", iTween.LoopType.none, "islocal", true));
		
		RetryPanel.SetActive(true);
		RetryPanel.transform.position = GameConstants.Animations.MenuAnimateFromPosition;
		iTween.MoveTo(RetryPanel.gameObject, iTween.Hash( 
		"time", 0.6f, "delay", 0.1f, "position", GameConstants.Animations.MenuAnimateToPosition, 
		"easeType", iTween.EaseType.spring, "looptype", iTween.LoopType.none, "islocal", true,
		"oncompletetarget", gameObject, "oncomplete", "PanelHasAnimated"));
	}
	
	void ReturnToMenuButton()
	{
		if(buttonHasBeenClicked)
			return;
		buttonHasBeenClicked = true;
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
		
		// Records the failed attempt before the map replaces this menu. The grid is cleared in the
		// replace callback.
		Singleton<GameData>.Instance.DidFailLastLevelAttempt = true;
		MenuManager.Instance.ReplaceMenu(eMenus.MapScreen, true, ()=>{Singleton<GridManager>.Instance.ClearLevel();});
	}
	
	/// <summary>
	/// Fades in the fade layer and places the popup at a fixed local z of -0.5. It then fills in
	/// the texts and tells GameData which level the map should show.
	/// </summary>
	void SetupPanelInfo()
	{
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.MenuSlideIn);
		
		FadeLayer.gameObject.SetActive(true);
		this.transform.localPosition = new Vector3(0, 0, -0.5f);
		AViTween.FadeFrom(FadeLayer.gameObject, 0, 1, 0.4f, 0);
		
		LevelNumber.text = string.Format(Language.Translate("GameOver.LevelNumber"),_levelNum);
		// "#,0" groups thousands using the current culture. For example, 12345 becomes "12,345"
		// under an English culture and "0" stays "0".
		LevelScore.text = _score.ToString("#,0", CultureInfo.CurrentCulture.NumberFormat);
		
		Singleton<GameData>.Instance.AutoShowLevelOnMap = _levelNum;
		
		// Only the panel that matches the stored flag is activated and tweened in. The retry
		// branch preloads map segments when its tween completes; the click flag is already false
		// from Start.
		if(_isAbleToContinue)
		{
			ContinuePanel.SetActive(true);
			RetryPanel.SetActive(false);
			ContinuePanel.transform.position = GameConstants.Animations.MenuAnimateFromPosition;
			iTween.MoveTo(ContinuePanel.gameObject, iTween.Hash( 
			"time", 0.6f, "position", GameConstants.Animations.MenuAnimateToPosition, 
			"easeType", iTween.EaseType.spring, "looptype", iTween.LoopType.none, "islocal", true));
		}
		else
		{
			ContinuePanel.SetActive(false);
			RetryPanel.SetActive(true);
			RetryPanel.transform.position = GameConstants.Animations.MenuAnimateFromPosition;
			iTween.MoveTo(RetryPanel.gameObject, iTween.Hash( 
			"time", 0.6f, "position", GameConstants.Animations.MenuAnimateToPosition, 
			"easeType", iTween.EaseType.spring, "looptype", iTween.LoopType.none, "islocal", true, "oncompletetarget", gameObject, "oncomplete", "InvokePreloadMapSegments"));
		}
	}
	
	/// <summary>
	/// Must be called before the popup's Start, because Start reads these values only once.
	/// </summary>
	public static void SetLevelFinishedInfo(int levelNum, int score, bool isAbleToContinue)
	{
		_levelNum = levelNum;
		_score = score;
		_isAbleToContinue = isAbleToContinue;
	}
	
	/// <summary>
	/// iTween calls this by name through oncompletetarget, so renaming it breaks the callback.
	/// </summary>
	void PanelHasAnimated()
	{
		buttonHasBeenClicked = false;
		InvokePreloadMapSegments();
	}
	
	/// <summary>
	/// Works like the shop flow in Start, but slides the retry panel out and back. The click flag
	/// is released when the invite submenu has been destroyed.
	/// </summary>
	public void LeaderboardInviteFriendsPressed()
	{
		if(buttonHasBeenClicked)
			return;
		buttonHasBeenClicked = true;
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
		
		GameObject menu = Resources.Load(GameConstants.ResourcePaths.SubMenuScreens[(int)eSubMenus.MapInviteFriendsMenu]) as GameObject;
		menu = GameObject.Instantiate(menu);
		menu.transform.parent = ContinuePanel.transform.parent;
		menu.transform.position = ContinuePanel.transform.position;
		MenuInviteFriends controller = menu.GetComponent<MenuInviteFriends>();
		controller.OnInitialize();
		controller.CloseButton.UIItem.OnClick += ()=>{
			System.Action<object> BeforeLevelPopupHasFinished = (object param) => 
			{ 
				buttonHasBeenClicked = false;
				GameObject.Destroy(menu); 
			};
			
			iTween.MoveTo(menu, iTween.Hash( 
			"time", 0.25f, 
			"position", GameConstants.Animations.MenuAnimateAwayPosition, 
			"easeType", iTween.EaseType.easeInSine, "looptype", iTween.LoopType.none, "islocal", true, 
			"oncomplete", BeforeLevelPopupHasFinished));
			
			// bring back menus
			iTween.MoveTo(RetryPanel.gameObject, iTween.Hash( 
			"time", 0.6f, "delay", 0.1f, "position", GameConstants.Animations.MenuAnimateToPosition, 
			"easeType", iTween.EaseType.spring, "looptype", iTween.LoopType.none, "islocal", true));
		};
		
		// move stuff
		iTween.MoveTo(RetryPanel.gameObject, iTween.Hash( 
		"time", 0.25f, 
		"position", GameConstants.Animations.MenuAnimateAwayPosition, 
		"easeType", iTween.EaseType.easeInSine, "looptype", iTween.LoopType.none, "islocal", true));
		
		menu.transform.position = GameConstants.Animations.MenuAnimateFromPosition;
		iTween.MoveTo(menu.gameObject, iTween.Hash( 
		"time", 0.6f, "delay", 0.1f, "position", GameConstants.Animations.MenuAnimateToPosition, 
		"easeType", iTween.EaseType.spring, "looptype", iTween.LoopType.none, "islocal", true));
	}
	
	/// <summary>
	/// If the continue panel is showing, back goes to the map; otherwise it takes the
	/// don't-continue path. Both paths are stopped by the click flag.
	/// </summary>
	public override void OnBackButtonPressed()	
	{
		if(ContinuePanel.activeSelf)
		{
			ReturnToMenuButton();
		}
		else
		{
			DidClickDontContinue();
		}
	}
	
	public override void OnShow()
	{
		base.OnShow();
		buttonHasBeenClicked = false;
	}
	
	/// <summary>
	/// Also called by name from the retry panel's iTween oncomplete.
	/// </summary>
	void InvokePreloadMapSegments()
	{
		MapSegmentHandler.PreloadMapSegments();
	}
}
