/*
 * Shows the map's lives panel, which offers four ways to get lives: a premium-currency refill, a
 * one-time max-lives upgrade, a request to friends through Facebook, and a rewarded video that
 * gives one life at most once an hour. OnInitialize sets up the panel from LivesHandler and wires
 * every button. Each purchase checks CanAffordPremiumCurrency before calling
 * ConsumePremiumCurrency, and opens the buy-currency submenu when the player can't afford it. The
 * video cooldown is a single AVPrefs double holding an absolute unlock time in Unix seconds
 * shifted by GameData.TimeOffset. OnInitialize, StartWatchVideo and OnRewardVideoFinished each
 * reread it and compare it with the current time.
 */
using UnityEngine;
using System;
using TorriRo;

public class MenuMapLives : BaseSubMenu{
	
	public AVtk2dButton CloseButton;
	public AVtk2dButton AskFriendsButton;
	
	public AVtk2dButton PermanentlyIncreaseButton;
	public AVtk2dButton RefillButton;
	public AVtk2dButton watchVideoBtn;

	public tk2dTextMesh PermanentCostText;
	public tk2dTextMesh RefillCostText;
	public tk2dTextMesh LivesFullText;
	public GameObject PermamentPurchasedObj;
	public GameObject PriceObj;
	public GameObject AskFriendsParent;
	
	public Transform CharacterTransform;
	
	public System.Action OnLivesPurchased;

	public override void OnInitialize(){
		PermanentCostText.text = 99.ToString();
		RefillCostText.text = 9.ToString();

		// At max lives the refill button is disabled and tinted half grey, and the price is hidden
		// behind the lives-full text; otherwise the button is enabled at full colour and the price
		// shown.
		if(Singleton<LivesHandler>.Instance.HasMaxLives()){
			LivesFullText.gameObject.SetActive(true);
			PriceObj.gameObject.SetActive(false);
			RefillButton.ButtonEnabled = false;
			RefillButton.Sprite.color = new Color(0.5f, 0.5f, 0.5f);
		}
		else{
			LivesFullText.gameObject.SetActive(false);
			PriceObj.gameObject.SetActive(true);
			RefillButton.ButtonEnabled = true;
			RefillButton.Sprite.color = new Color(1f, 1f, 1f);
		}

		// The purchase handler is attached only while the upgrade is not owned; once owned, the
		// button just shows the purchased look and clicking it does nothing.
		if(!Singleton<LivesHandler>.Instance.HasUserPurchasedMaxLivesUpgrade()){
			PermanentlyIncreaseButton.UIItem.OnClick += PurchaseMaxLivesUpgrade;
		}
		else{
			SetIncreaseMaxLivesPurchased();
		}
		CloseButton.UIItem.OnClick += () => {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			this.parentMenu.PopSubMenu();
		};

		AskFriendsButton.UIItem.OnClick += () => {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			// When not logged in, a Facebook login is tried first, and the request-lives submenu
			// opens only if it succeeds; a failed login leaves this panel open.
			if(AVFacebook.Instance.IsLoggedIn())
				this.parentMenu.PushSubMenu(eSubMenus.MapRequestLivesMenu);
			else{
				GameData.LoginFacebookUser((bool success) => {
					if(success){
						Singleton<Analytics>.Instance.RecordFacebookLogin("Map/Lives");
						this.parentMenu.PushSubMenu(eSubMenus.MapRequestLivesMenu);
					}
				});
			}
		};

		RefillButton.UIItem.OnClick += () => {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			// A refill costs 9 premium currency: the purchase is recorded in analytics, the
			// currency taken and all lives refilled, then the panel closes.
			if(!Singleton<GameData>.Instance.CanAffordPremiumCurrency(9))
				this.parentMenu.PushSubMenu(eSubMenus.MapBuyPremiumCurrencyMenu);
			else{
				Singleton<Analytics>.Instance.RecordLivesPurchased();
				Singleton<GameData>.Instance.ConsumePremiumCurrency(9);
				Singleton<LivesHandler>.Instance.RefillAllLives();
				this.parentMenu.PopSubMenu();
			}
		};
		// The video button is optional; without it no reward listener is registered and the
		// cooldown is never read here.
		if(watchVideoBtn != null)
		{
			AVUnityAdManager.Instance.OnRewardVideoFinished += OnRewardVideoFinished;
			watchVideoBtn.UIItem.OnClick += StartWatchVideo;
		
			Singleton<ServerInterface>.Instance.GetServerTime();

			// Current time as seconds since the Unix epoch plus TimeOffset; every video method
			// uses this same formula so all compare on one clock. An unset preference reads as 0,
			// so the video is available the first time.
			double currTime =  (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0,0,0)).TotalSeconds + Singleton<GameData>.Instance.TimeOffset;
			double nextVideoUnlockTime = AVPrefs.GetDouble("avprefs_nextVideoUnlockTime", 0);
		
			if(nextVideoUnlockTime - currTime <= 0)
			{
				watchVideoBtn.gameObject.SetActive(true);
			}
			else
			{
				watchVideoBtn.gameObject.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Rechecks the cooldown on click, so a button that is still visible cannot start a video while
	/// the cooldown is running.
	/// </summary>
	void StartWatchVideo()
	{
		 double currTime =  (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0,0,0)).TotalSeconds + Singleton<GameData>.Instance.TimeOffset;
		double nextVideoUnlockTime = AVPrefs.GetDouble("avprefs_nextVideoUnlockTime", 0);
		
		if(nextVideoUnlockTime - currTime <= 0)
		{
			AVUnityAdManager.Instance.ShowVideo();
		}
	}
	/// <summary>
	/// Gives one life only if the cooldown has passed, then stores now plus 3600 seconds as the
	/// next unlock; for example a current time of 1000 stores 4600. The submenu is then replaced by
	/// the received-life panel. A video that finishes during the cooldown gives nothing.
	/// </summary>
	void OnRewardVideoFinished(string data)
	{
		double currTime =  (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0,0,0)).TotalSeconds + Singleton<GameData>.Instance.TimeOffset;
		double nextVideoUnlockTime = AVPrefs.GetDouble("avprefs_nextVideoUnlockTime", 0);
		
		if(nextVideoUnlockTime - currTime <= 0)
		{
			Singleton<LivesHandler>.Instance.AddLives(1);
			if(watchVideoBtn != null)
    			watchVideoBtn.gameObject.SetActive(false);
			double nextTime = (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0,0,0)).TotalSeconds + Singleton<GameData>.Instance.TimeOffset;
			nextTime = nextTime + (1 * 60 * 60); //time in seconds = 1 hours 
			AVPrefs.SetDouble("avprefs_nextVideoUnlockTime", nextTime);
			parentMenu.ReplaceSubMenu(eSubMenus.MenuRecivedLivePanel);
		
		}
		
	}
	/// <summary>
	/// The upgrade costs 99 premium currency; after a successful purchase the click handler is
	/// removed so a later click cannot charge again.
	/// </summary>
	void PurchaseMaxLivesUpgrade(){
		if(!Singleton<GameData>.Instance.CanAffordPremiumCurrency(99))
			this.parentMenu.PushSubMenu(eSubMenus.MapBuyPremiumCurrencyMenu);
		else{
			Singleton<GameData>.Instance.ConsumePremiumCurrency(99);
			Singleton<LivesHandler>.Instance.UserPurchasedMaxLivesUpgrade(true);
			SetIncreaseMaxLivesPurchased();
			PermanentlyIncreaseButton.UIItem.OnClick -= PurchaseMaxLivesUpgrade;
			this.parentMenu.PopSubMenu();
		}
	}
	
	/// <summary>
	/// HasInstance is checked first so teardown only unsubscribes from an ad manager that still
	/// exists.
	/// </summary>
	void OnDestroy(){
		if(AVUnityAdManager.HasInstance())
			AVUnityAdManager.Instance.OnRewardVideoFinished -= OnRewardVideoFinished;
	}

	/// <summary>
	/// Shows the owned state: the purchased marker is turned on, and the cost text and button
	/// sprite are tinted half grey.
	/// </summary>
	void SetIncreaseMaxLivesPurchased(){
		PermamentPurchasedObj.SetActive(true);
		PermanentCostText.color = new Color(0.5f, 0.5f, 0.5f);
		PermanentlyIncreaseButton.Sprite.color = new Color(0.5f, 0.5f, 0.5f);
	}
}
