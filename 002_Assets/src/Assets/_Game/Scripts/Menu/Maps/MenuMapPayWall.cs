/*
 * Runs the level paywall submenu, where the player can pay 9 premium currency to unlock at once,
 * ask Facebook friends for help, or wait for a timer. OnInitialize fills in the star counts and
 * the three helper slots from GameData and wires the buttons. Update refreshes the countdown and
 * the online or offline text every frame. A paid unlock unlocks the level in both GameData and the
 * parent MenuMap and then moves on to the pre-level menu; hasLocallyUnlocked records this for
 * ShouldHideMenu.
 */
using UnityEngine;
using System;
using TorriRo;

public class MenuMapPayWall : BaseSubMenu{
	
	public AVtk2dButton CloseButton;
	public AVtk2dButton GetTicketsButton;
	public AVtk2dButton AskFriendsButton;
	
	public tk2dSprite[] HelperSprites;
	public AVtk2dButton[] HelperButtons;
	public tk2dTextMesh[] HelperNames;
	public GameObject[] HelperTicks;
	
	public tk2dTextMesh starsEarnedSoFarLabel;
	public tk2dTextMesh starsRequiredLabel;
	public tk2dTextMesh timeLabel;
	
	private bool hasLocallyUnlocked = false;
	
	public GameObject noInternetText;
	public GameObject normalText;

	public void Update(){
		// The unlock time is the stored paywall time for the current level plus 86400 seconds
		// times the multiplier. Remaining seconds become hours and minutes: 9000 s gives 150 mins,
		// shown as "2 hr 30 mins". Once the time has passed the label is no longer updated.
		double unlockTime = Singleton<GameData>.Instance.GetPaywallTime(Singleton<GameData>.Instance.LevelProgress) + (3600*24*Singleton<GameData>.Instance.GetPayWallTimeMultiplyer());
		double currTime = ( DateTime.UtcNow - new DateTime(1970,1,1,0,0,0)).TotalSeconds + Singleton<GameData>.Instance.TimeOffset;
		if(currTime < unlockTime){
			double secTime = unlockTime - currTime;
			int mins = (int)(secTime/60);
			int hrs = mins/60;        
			mins-=hrs*60;
			timeLabel.text = hrs + " hr " + mins + " mins";  
		}

		if(!Singleton<GameData>.Instance.IsOnline){
			noInternetText.SetActive(true);
			normalText.SetActive(false);
		}
		else{
			noInternetText.SetActive(false);
			normalText.SetActive(true);
		}
	}
	public override void OnInitialize(){

		MenuMap currMenu = MenuManager.Instance.GetCurrentMenu() as MenuMap;
		if(currMenu != null){
			int currStars = Singleton<GameData>.Instance.TotalNumberOfStars;
			// Three stars are required per earlier level, so LevelProgress 11 needs 30 stars; the
			// labels are filled only when the current menu is a MenuMap.
			int neededStars = (Singleton<GameData>.Instance.LevelProgress -1) * 3;
			starsEarnedSoFarLabel.text = currStars.ToString();
			starsRequiredLabel.text = string.Format(Language.Translate("Menus.StarsRequired"), neededStars);
		}
		
		CloseButton.UIItem.OnClick += () => {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			CloseSubMenu();
		};
		
		GetTicketsButton.UIItem.OnClick += () => {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			if(Singleton<GameData>.Instance.CanAffordPremiumCurrency(9)){
				Singleton<GameData>.Instance.ConsumePremiumCurrency(9);
				Singleton<Analytics>.Instance.RecordPaywallMethod(Singleton<GameData>.Instance.LevelProgress.ToString(), "Premium Currency");
				hasLocallyUnlocked = true;
				UnlockPayWall();
				this.parentMenu.ReplaceSubMenu(eSubMenus.PreLevelMenu);
			}
			else{
				this.parentMenu.PushSubMenu(eSubMenus.MapBuyPremiumCurrencyMenu);
			}
		};
		
		AskFriendsButton.UIItem.OnClick += DidClickAskForHelp;
		
		int numHelpReceived = Singleton<GameData>.Instance.GetPayWallHelpReceived();
		// There are always three helper slots, so each helper array needs at least three entries.
		// Slots below the help count are filled in and made unclickable; the others hide their
		// tick and ask for help when clicked.
		for(int i = 0; i < 3; i ++){
			HelperNames[i].text = string.Empty;
			
			if(numHelpReceived > i){
				HelperButtons[i].collider.enabled = false;
				
				string helperID = Singleton<GameData>.Instance.GetPayWallHelperFacebookId(i);
				if(!string.IsNullOrEmpty(helperID)){
					AVFacebookFriend fbFriend = AVFacebook.Instance.GetFacebookFriend(helperID);
					if(fbFriend != null){
						HelperNames[i].text = fbFriend.Name;
						
						// Names longer than 12 characters are cut to 12.
						if(HelperNames[i].text.Length > 12)
							HelperNames[i].text = HelperNames[i].text.Remove(12);
						
						if(fbFriend.ProfilePicture != null)
						{		
							tk2dSprite profilePicSprite = AVtk2dSprite.CreateTk2dSprite(fbFriend.ProfilePicture);	
							profilePicSprite.scale = new Vector3(1.25f, 1.25f, 1.25f);
							AVtk2dSprite.ReplaceSpriteWithSprite(ref HelperSprites[i], profilePicSprite);
						}
					}
				}
			}
			else{
				HelperTicks[i].SetActive(false);
				HelperButtons[i].UIItem.OnClick += DidClickAskForHelp;
			}
		}
	}
	
	public override void OnShow(BaseMenu parent, float delay = 0.0f, System.Action onShowAction = null){
		base.OnShow (parent, delay, onShowAction);
	}
	
	public override void OnHide(bool quickHide = false, bool animateAway = false){
		base.OnHide(quickHide, animateAway);
		
		Singleton<GameData>.Instance.CheckForUserFacebookRequests();
	}
	
	/// <summary>
	/// When logged in, the request-aid submenu opens at once; otherwise a login is tried, with
	/// analytics recorded for the attempt and for a success.
	/// </summary>
	private void DidClickAskForHelp(){
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
		if(AVFacebook.Instance.IsLoggedIn()){
			this.parentMenu.PushSubMenu(eSubMenus.MapRequestAidMenu);
		}
		else{
			// Progress is captured before login so the check afterwards can tell whether that same
			// level is still blocked. If it is not, the pre-level menu opens with the icon at
			// LevelProgress - 1 when one is found.
			int lvlProgress = Singleton<GameData>.Instance.LevelProgress;
			Singleton<Analytics>.Instance.RecordFacebookLoginAttempt("Paywall/" + Singleton<GameData>.Instance.LevelProgress.ToString());
			GameData.LoginFacebookUser((bool success) =>{
				if(success){
					Singleton<Analytics>.Instance.RecordFacebookLogin("Paywall/" + Singleton<GameData>.Instance.LevelProgress.ToString());
					if(Singleton<GameData>.Instance.IsLatestLevelPayWallBlocked() && Singleton<GameData>.Instance.IsLevelPayWallBlocked(lvlProgress)){
					this.parentMenu.PushSubMenu(eSubMenus.MapRequestAidMenu);
					}
					else{
						MenuMap map = this.parentMenu as MenuMap;
						MapLevelIcon lvlIcon = map.MapIcons.GetMapLevelIconAtIndex(Singleton<GameData>.Instance.LevelProgress - 1);
					
						if ( lvlIcon != null ) {
							MenuPreLevel.CurrentLevelIcon = lvlIcon;
						}
						this.parentMenu.ReplaceSubMenu(eSubMenus.PreLevelMenu);
					}
				}
			});
		}
	}

	/// <summary>
	/// Unlocks both the saved state and the map view; the cast requires the parent menu to be a
	/// MenuMap.
	/// </summary>
	private void UnlockPayWall(){
		Singleton<GameData>.Instance.UnlockPayWall();
		((MenuMap)this.parentMenu).UnlockPayWallLevel();
	} 
	
	/// <summary>
	/// True unless the player paid to unlock from this menu.
	/// </summary>
	public bool ShouldHideMenu(){
		return !hasLocallyUnlocked;
	}
}
