/*
 * Drives the level-select map screen: it positions the camera on the player's level, reflects
 * lives, currency and inbox counts in the top buttons, and marks locked, pay-walled and unlocked
 * level icons. When the map is shown, OnShow refreshes state through UpdateMapState and runs
 * AnimationSequence, which gives priority to a booster-unlock popup, a special offer or a story,
 * and otherwise brings the buttons and panels in through AnimateIn. Level icons load in segments,
 * so any pin, indicator or paywall lock whose icon is not loaded yet is recorded in a "needs
 * adding" flag or in UnaddedFriendPins and retried by CheckFriendPinsOnLoadedIcons when a segment
 * loads. Event subscriptions to GameData are added on show and removed on hide, and flags track
 * whether each one is present so it is not added twice.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TorriRo;

public class MenuMap : BaseMenu
{
    #region Public Member Variables

    /// <summary>
    /// Inspector toggle that enables every level icon; Update compares it with m_UnlockedAllLevels
    /// so SetEnabledLevels reruns only when the toggle changes.
    /// </summary>
    public bool UnlockAllLevels;
    private bool m_UnlockedAllLevels;

    [Serializable]
	public class MapButton
	{
		public AVtk2dButton button;
		public tk2dTextMesh label;
	}
	
	public MapButton LivesButton;
    public MapButton PremiumCurrencyButton;
	public MapButton MessagesButton;
	
	// Lives Timer
	public tk2dTextMesh LifeCounterText;

	public AVtk2dButton InfoButton;
	public AVtk2dButton SettingsButton;
    public AVtk2dButton SkullTimedRewardButton;
    public AVtk2dButton FacebookButton;
    public AVtk2dButton FacebookRewardButton;
    public AVtk2dButton FirstPurchaseRewardButton;

    #region Map Scrolling Variables
    public GameObject TopMenuPanel;
    /// <summary>
    /// World-space offset from the treasure level's icon to where the carrot chest is placed.
    /// </summary>
    private Vector3 CarrotChestOffset = new Vector3(0f,-1.6f,0f);
    public AVtk2dButton CarrotChest;
    public GameObject PulseObject;
    public MapScrolling mapScrolling;
    public LevelsContainer MapIcons;
    public GameObject FriendPinPrefab;
    public GameObject FriendCirclePrefab;
    public GameObject LevelUnlockEmitter;
    public GameObject LivesTimePanel;
    public MapSegmentHandler mapSegmentLoader;
    #endregion
    #endregion

    #region Protected Member Variables
    public bool shouldShowLivesAfterIAPPanel = false;

    /// <summary>
    /// Holds the unsubscribe delegates for profile-picture downloads still pending, so OnDestroy
    /// can detach them from each friend's event.
    /// </summary>
    private Action OnDestroyAction;
    /// <summary>
    /// True while AutoShowLevel is waiting; during that time ShowSubMenu refuses to open anything
    /// and returns null.
    /// </summary>
    private bool isAutoShowing;

    private bool fbLoginHandlerPresent;
    private bool fbLogoutHandlerPresent;
    
    /// <summary>
    /// Set while a story is shown so that the send-lives panel is not opened on top of it;
    /// AnimateIn clears it and makes the check then.
    /// </summary>
    private bool showSendLivesPanelWasHeldBack;
    
    /// <summary>
    /// Recomputed by SetLatestLevelUnlockState on each UpdateMapState; true when the newest level
    /// should play its unlock animation.
    /// </summary>
    private bool showingUnlockedLatestLevel;
    
    private bool hasShownUnlockedLevel;
    private bool hasShownUnlockBooster;
    /// <summary>
    /// Static, so the special offer is shown at most once per app run even when the map is
    /// recreated.
    /// </summary>
    private static bool hasShownSpecialOfferOneOnAppRun = false;

    private bool friendPinActionHandlerAdded = false;

    /// <summary>
    /// These four flags record work that could not be done because the needed level icon was not
    /// loaded yet; CheckFriendPinsOnLoadedIcons retries each one after a segment loads.
    /// </summary>
    private bool levelIndicatorNeedsAdding;
    private bool localUserPinNeedsAdding;
    private bool paywallLevelNeedsAdding;
    private bool carrotChestNeedsAdding;
    private bool shouldShowHouseAdAfterStory;
    /// <summary>
    /// Static counter that survives map reloads; ShowAdvertsIfNeeded uses it to alternate between
    /// interstitials and the house ad.
    /// </summary>
    private static int adCount;

    /// <summary>
    /// Level number (1-based) whose icon currently shows the paywall lock, or -1 when no icon is
    /// locked.
    /// </summary>
    private int currentlyLockedIndex = -1;
    #endregion
    #region Private Member Variables
    /// <summary>
    /// Friend pins whose level icon was not loaded when they were first placed; they wait here for
    /// a later segment load.
    /// </summary>
    List<FriendPinInfo> UnaddedFriendPins = new List<FriendPinInfo>();
    int indexOfHiddenStarsForCarrotChest = -1;
    #endregion

    #region Initialization

    /// <summary>
    /// Wires up the button handlers, hooks segment loading to the deferred pin logic, and centres
    /// the camera on the level of interest before loading the first segments.
    /// </summary>
    public override void OnInitialize()
    {
        hasShownUnlockBooster = false;
        hasShownUnlockedLevel = false;

        // Subscribed here and removed in OnDestroy, so every segment load retries deferred pins
        // and icons for the whole life of the map.
        mapSegmentLoader.LevelIconSegmentLoadedHandler += CheckFriendPinsOnLoadedIcons;
		
		LivesButton.label.text = Singleton<LivesHandler>.Instance.Lives.ToString();
        PremiumCurrencyButton.label.text = Singleton<GameData>.Instance.PremiumCurrency.ToString();
		
		InfoButton.UIItem.OnClick += delegate {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			ShowSubMenu(eSubMenus.MapHowToPlay);
		};

		SettingsButton.UIItem.OnClick += delegate {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			ShowSubMenu(eSubMenus.MapSettingsMenu);
		};

		LivesButton.button.UIItem.OnClick += delegate {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			ShowSubMenu(eSubMenus.MapLivesMenu);
			};

        PremiumCurrencyButton.button.UIItem.OnClick += delegate {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            ShowSubMenu(eSubMenus.MapBuyPremiumCurrencyMenu);
        };

		MessagesButton.button.UIItem.OnClick += delegate {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            CheckIfShouldRefreshInbox();
            Singleton<GameData>.Instance.CheckForUserFacebookRequests();
			ShowSubMenu(eSubMenus.MapMessagesMenu);
			};
			
		SkullTimedRewardButton.UIItem.OnClick += delegate {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            ShowSubMenu(eSubMenus.MapTimedRewardMenu);
            };

        FacebookButton.UIItem.OnClick += InviteFriendsButton;

        FacebookRewardButton.UIItem.OnClick += LoginToFacebookButton;

        FirstPurchaseRewardButton.UIItem.OnClick += delegate {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            ShowSubMenu(eSubMenus.MapBuyPremiumCurrencyMenu);
        };

        // Tapping the dimmed background closes the open sub menu, but only when
        // CanUseFadeLayerBackButton allows it.
        FadeLayer.GetComponent<AVtk2dButton>().UIItem.OnClick += delegate {
            if (CanUseFadeLayerBackButton()) {
                Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
                HideSubMenu();
            }
        };
			
        // A pending auto-show level takes priority over saved progress, and the value is clamped
        // to the number of icon heights; for example, with 40 heights and progress 45 the camera
        // centres on height index 39.
        int levelPosToCenter = Singleton<GameData>.Instance.LevelProgress;
		if (Singleton<GameData>.Instance.AutoShowLevelOnMap != 0) {
			levelPosToCenter = Singleton<GameData>.Instance.AutoShowLevelOnMap;
		}
		if (levelPosToCenter > MapIcons.LevelIconHeights.Count) {
			levelPosToCenter = MapIcons.LevelIconHeights.Count;
		}
        // Heights are indexed from zero while levels are numbered from one, which is why one is
        // subtracted.
        mapScrolling.CenterCameraOnLocalPosition(MapIcons.LevelIconHeights[levelPosToCenter - 1]);
        mapSegmentLoader.LoadStartingSegments();
    }
    #endregion
    #region Init Button Handlers
    /// <summary>
    /// Only the sound and the analytics record happen here; granting the reward is handled in the
    /// login flow, and FacebookBonusRewarded later hides the button.
    /// </summary>
    void LoginToFacebookButton()
    {
        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
        GameData.LoginFacebookUser(delegate(bool success) {
            if (success) {
                Singleton<Analytics>.Instance.RecordFacebookLogin("Map/FacebookRewardButton");
            }
        });
    }

    /// <summary>
    /// Opens the invite menu directly if already logged in; otherwise it logs in first and opens
    /// the menu only on success.
    /// </summary>
    void InviteFriendsButton() 
    {
        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
        if (AVFacebook.Instance.IsLoggedIn()) {
			ShowSubMenu(eSubMenus.MapInviteFriendsMenu);
		} else {
            GameData.LoginFacebookUser(delegate(bool success) {
                if (success) {
                    Singleton<Analytics>.Instance.RecordFacebookLogin("Map/FacebookInviteButton");
					ShowSubMenu(eSubMenus.MapInviteFriendsMenu);
				}
			});
		}
    }

    #endregion
    #region Update/Draw
    /// <summary>
    /// Refreshes the map, then starts the intro sequence. Scrolling stays off until AnimateIn turns
    /// it back on, so the map cannot be dragged during the intro.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        mapScrolling.MapCamera.enabled = true;
        Singleton<GameData>.Instance.GetFriendsLivesSentToToday();

        mapScrolling.ScrollingEnabled = false;

        UpdateMapState();
        StartCoroutine(AnimationSequence());

        // When a story held the panel back, AnimateIn shows it after the story instead.
        if(!showSendLivesPanelWasHeldBack) {
            CheckShowSendLivesPanel();
        }

        ShowAdvertsIfNeeded();
    }

    /// <summary>
    /// Called after a Facebook login, and only offers the send-lives panel when no other sub menu
    /// is open.
    /// </summary>
    public void CheckShowSendLivesOnFacebookLogin()
    {
        if (CurrentSubMenu == null) {
            CheckShowSendLivesPanel();
        }
    }

    public void ServerDataHasUpdated(){//called when data is updated

        UpdateMapState();
    }

    /// <summary>
    /// Brings every map element up to date with GameData, and runs on show, on server data updates
    /// and after Facebook login.
    /// </summary>
    private void UpdateMapState()
    {
        UpdateUserInbox();
        UpdateGoldAmount();
        ShowTreasureCarrot();
        MoveLevelIndicator();
        CheckUnlockedSkullChest();
        CheckIfShouldRefreshInbox();
        Singleton<GameData>.Instance.CheckForUserFacebookRequests();

        // The boolean guards keep repeated calls from subscribing the same login or logout handler
        // more than once; OnHide removes them and resets the flags.
        if (!fbLoginHandlerPresent) {
            Singleton<GameData>.Instance.OnSuccessfullFacebookLogin += HasLoggedInToFacebook;
            fbLoginHandlerPresent = true;
        }

        if (!fbLogoutHandlerPresent) {
            Singleton<GameData>.Instance.OnFacebookLogout += HasLoggedOutOfFacebook;
            fbLogoutHandlerPresent = true;
        }

        if (AVFacebook.Instance.IsLoggedIn()) {
            FacebookRewardButton.gameObject.SetActive(false);
        } else {
            // The login reward button is shown only to logged-out players who have not yet
            // received the reward and have made at least one level of progress.
            FacebookRewardButton.gameObject.SetActive(!Singleton<GameData>.Instance.HasReceivedFacebookReward() && Singleton<GameData>.Instance.LevelProgress > 0);
        }

        FirstPurchaseRewardButton.gameObject.SetActive(!Singleton<GameData>.Instance.HasReceivedFirstPurchaseReward() && Singleton<GameData>.Instance.LevelProgress > 0);

        // Removing before adding keeps exactly one subscription no matter how often UpdateMapState
        // runs.
        Singleton<GameData>.Instance.InboxMessagesUpdatedHandler -= UpdateUserInbox;
        Singleton<GameData>.Instance.InboxMessagesUpdatedHandler += UpdateUserInbox;
        Singleton<GameData>.Instance.OnPremiumCurrencyValueChanged -= UpdateGoldAmount;
        Singleton<GameData>.Instance.OnPremiumCurrencyValueChanged += UpdateGoldAmount;

        // ShowCachedFriendPins unsubscribes itself each time it runs, so it is subscribed again
        // here after being called.
        ShowCachedFriendPins();
        Singleton<GameData>.Instance.FriendLevelProgressUpdateHandler -= ShowCachedFriendPins;
        Singleton<GameData>.Instance.FriendLevelProgressUpdateHandler += ShowCachedFriendPins;
        friendPinActionHandlerAdded = true;

        if (ServerInterface.IsLoggedIn()) {
            if (Singleton<GameData>.Instance.ShouldRefreshFriendProgressPins()) {
                Singleton<ServerInterface>.Instance.GetFriendsLevelProgress(AVFacebook.Instance.GetFacebookFriendIdsAsCsv());
            }
    
            UpdateUserInbox();
        }

        // Icons are enabled before the unlock state is set, so the latest icon can then be hidden
        // for its unlock animation.
        SetEnabledLevels();
        SetLatestLevelUnlockState();
    }
  
    /// <summary>
    /// Closes any sub menu at once and removes every GameData subscription that UpdateMapState
    /// added, so a hidden map no longer reacts to those events.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();

        QuickHideSubMenu();

        Singleton<GameData>.Instance.InboxMessagesUpdatedHandler -= UpdateUserInbox;
        Singleton<GameData>.Instance.OnPremiumCurrencyValueChanged -= UpdateGoldAmount;
        if (fbLoginHandlerPresent) {
            Singleton<GameData>.Instance.OnSuccessfullFacebookLogin -= HasLoggedInToFacebook;
            fbLoginHandlerPresent = false;
        }

        if (fbLogoutHandlerPresent) {
            Singleton<GameData>.Instance.OnFacebookLogout -= HasLoggedOutOfFacebook;
            fbLogoutHandlerPresent = false;
        }

        if (friendPinActionHandlerAdded) {
            Singleton<GameData>.Instance.FriendLevelProgressUpdateHandler -= ShowCachedFriendPins;
            friendPinActionHandlerAdded = false;
        }
    }

    /// <summary>
    /// Shrinks the side buttons almost to nothing and moves the top panel up before the intro.
    /// Exactly one of booster unlock, special offer, story or plain intro runs, checked in that
    /// order; the first three call AnimateIn themselves when their popup or story finishes.
    /// </summary>
    IEnumerator AnimationSequence() 
    {
        Vector3 smallScale = new Vector3(0.001f,0.001f,0.001f);
        //Disable buttons and panel
        SkullTimedRewardButton.transform.localScale = smallScale;
        FacebookButton.transform.localScale = smallScale;
        FacebookRewardButton.transform.localScale = smallScale;
        FirstPurchaseRewardButton.transform.localScale = smallScale;
        LivesTimePanel.transform.localPosition = new Vector3(0f, 0f, 0.03f);
        TopMenuPanel.transform.localPosition = new Vector3(0f, 3.5f, 0f);
        //If an animation is going to play we leave the buttons until its finished
        if (CheckUnlockedBooster(true)) {
			yield break;
		}
        else if (CheckShowSpecialOfferOne(true)) {
            yield break;
		}  
        else if (CheckActiveStory()) {
            yield break;
        } else {
		    yield return new WaitForSeconds(0.5f);
		    //Enable the buttons/Bring in panel
		    AnimateIn();
        }
    }

    private bool CheckShowInviteFriendsWindow()
    {
        int levelNumber = Singleton<GameData>.Instance.AutoShowLevelOnMap - 1;
        if (levelNumber > 0 && levelNumber%5 == 0) {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            if (AVFacebook.Instance.IsLoggedIn()) {
                ShowSubMenu(eSubMenus.MapInviteFriendsMenu);
            } else {
                GameData.LoginFacebookUser(delegate(bool success) {
                    if (success) {
		               ShowSubMenu(eSubMenus.MapInviteFriendsMenu, ()=> {
                            Debug.Log("Done show friends invite");
                       });    
                    }
                });
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true when the player's current level is the unlock level of a pre-level boost (types
    /// 0 to 3) or an in-level boost (types 0 to 4). With showMenuIfTrue false it only queries; with
    /// true it also opens the unlock popup one second later and runs AnimateIn 0.75 seconds after
    /// the popup closes, unless a story starts first.
    /// </summary>
    private bool CheckUnlockedBooster(bool showMenuIfTrue)
    {
        // Only applies while the latest level is being unlocked, and only once per map instance.
        if (!showingUnlockedLatestLevel || hasShownUnlockBooster) {
            return false;
        }
        int levelNo = Singleton<GameData>.Instance.LevelProgress;
        int unlockLevel;

        for (int i = 0; i < 4; i++) {
            unlockLevel = Singleton<GameData>.Instance.GetPreLevelBoosterUnlockLevel((ePreLevelBoostType)i);

            if (unlockLevel == levelNo) {
                if (showMenuIfTrue) {
                    // Setting this flag first makes later queries, such as the one in
                    // CheckAutoShow, return false so the intro is not held back again.
                    hasShownUnlockBooster = true;
                    MenuBoosterUnlocked.SetUnlockTypeIsPreLevel((ePreLevelBoostType)i, delegate{
                        if(!CheckActiveStory()) {

                            DelayedAction(0.75f,delegate {
                                AnimateIn();
                            });
						}
                    });
                    DelayedAction(1.0f,delegate {
                        PushSubMenu(eSubMenus.MapBoosterUnlockedMenu, null);
                    });
                }
                return true;
            }
        }

        for (int i = 0; i < 5; i++) {
            unlockLevel = Singleton<GameData>.Instance.GetInLevelBoosterUnlockLevel((eInLevelBoostType)i);
            if (unlockLevel == levelNo) {
                if (showMenuIfTrue) {
                    hasShownUnlockBooster = true;
                    MenuBoosterUnlocked.SetUnlockTypeIsInLevel((eInLevelBoostType)i, delegate{
                        if(!CheckActiveStory()) {
                            DelayedAction(0.75f,delegate {
                                AnimateIn();
                            });
                        }
                    });
                    DelayedAction(1.0f,delegate {
                        PushSubMenu(eSubMenus.MapBoosterUnlockedMenu, null);
                    });
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Offers the special offer after a failed level attempt, but never during an unlock animation
    /// and only once per app run. Like CheckUnlockedBooster, the flag chooses between a query and
    /// actually opening the popup after one second.
    /// </summary>
    private bool CheckShowSpecialOfferOne(bool showMenuIfTrue)
    {
        if (showingUnlockedLatestLevel || hasShownSpecialOfferOneOnAppRun) {
            return false;
        }
        if (Singleton<GameData>.Instance.DidFailLastLevelAttempt) {
            if (showMenuIfTrue) {
                hasShownSpecialOfferOneOnAppRun = true;
                HudSpecialOffer.OnCloseAction = delegate {
                        if(!CheckActiveStory()) {
                            DelayedAction(0.75f,delegate {
                                AnimateIn();
                            });
                        }
                };

                DelayedAction(1.0f,delegate {
                    PushSubMenu(eSubMenus.HudSpecialOfferMenu, null);
                });
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears any earlier story-finished callback, then reports whether a tutorial story will play,
    /// either for the newly unlocked level or for finishing all levels.
    /// </summary>
    private bool CheckActiveStory()
    {
        Singleton<StoryManager>.Instance.StoryFinishedHandler = null;
        if (showingUnlockedLatestLevel && Singleton<StoryManager>.Instance.LevelHasNowUnlockedWillShowTutorial(Singleton<GameData>.Instance.LevelProgress)) {

            IfActiveStoryHandler();
            return true;
        } else if (Singleton<GameData>.Instance.LevelProgress > GameConstants.NumberOfLevels && Singleton<StoryManager>.Instance.LevelHasNowUnlockedWillShowTutorial(StoryManager.FinishedAllLevelsTutorial)) {
            IfActiveStoryHandler();
            return true;
        } 
        
        return false;
    }

    /// <summary>
    /// Freezes scrolling and holds back the send-lives panel. If CheckAutoShow started an auto
    /// show, that path ends in AnimateIn; otherwise AnimateIn is attached to the end of the story.
    /// </summary>
    void IfActiveStoryHandler()
    {
        mapScrolling.ScrollingEnabled = false;
        showSendLivesPanelWasHeldBack = true;

        bool animationWillBePlayed = CheckAutoShow();
        if(!animationWillBePlayed) {
            Singleton<StoryManager>.Instance.StoryFinishedHandler += delegate() { 
                AnimateIn();
            };
        }       
    }
    
    /// <summary>
    /// Ends the intro. When an auto show was just started this only restores scrolling and returns,
    /// because AutoShowLevel calls AnimateIn again when it finishes. AutoShowLevelOnMap is set to
    /// zero whenever an auto show starts, and both of CheckAutoShow's true results need it to be
    /// non-zero, so that second call reaches the tweens.
    /// </summary>
    private void AnimateIn(bool skipAutoShowCheck = false)
    {
        bool willScrollToLevel = false;
        if (!skipAutoShowCheck) {
            willScrollToLevel = CheckAutoShow();
        }

        // Scrolling is left off while a sub menu or story owns the screen; HideSubMenu and the
        // other overrides turn it back on later.
        if (CurrentSubMenu == null && !Singleton<StoryManager>.Instance.hasActiveStory) {
            mapScrolling.ScrollingEnabled = true;
        }
        
        if (willScrollToLevel) {           
            return;
        }
        
        Vector3 originalScale = new Vector3(1f,1f,1f);
        float time = 0.3f;
        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ShellSwap);
        // The skull reward button only scales in once its unlock level is reached; below that it
        // is deactivated, and CheckUnlockedSkullChest reactivates it later.
        if (Singleton<GameData>.Instance.LevelProgress >= GameConstants.GameDefaults.SkullTimedRewardBonusLevelUnlock) {
        iTween.ScaleTo(SkullTimedRewardButton.gameObject, iTween.Hash("time", time, "scale", originalScale, "easeType", iTween.EaseType.spring, "islocal", true));
        }
        else {
            SkullTimedRewardButton.gameObject.SetActive(false);
        }
        iTween.ScaleTo(FacebookButton.gameObject, iTween.Hash("time", time, "scale", originalScale, "easeType", iTween.EaseType.spring, "islocal", true));
        // Reward buttons that UpdateMapState deactivated are left at their tiny scale and not
        // tweened.
        if (FacebookRewardButton.gameObject.activeSelf) {
            iTween.ScaleTo(FacebookRewardButton.gameObject, iTween.Hash("time", time, "scale", originalScale, "easeType", iTween.EaseType.spring, "islocal", true));
        }
        if (FirstPurchaseRewardButton.gameObject.activeSelf) {
            iTween.ScaleTo(FirstPurchaseRewardButton.gameObject, iTween.Hash("time", time, "scale", originalScale, "easeType", iTween.EaseType.spring, "islocal", true));
        }
        Action<object> moveLabel = delegate(object param) {
            iTween.MoveBy(LivesTimePanel, iTween.Hash("time", 0.6f, "amount", new Vector3(0.0f,-1.06f,0.0f), "easeType", iTween.EaseType.easeOutSine, "looptype" ,iTween.LoopType.none, "islocal", true));
        };
        // The top panel slides from y 3.5 back to zero over 0.6 seconds, and only when that
        // finishes does the lives panel slide down by 1.06, so the two move one after the other.
        iTween.MoveTo(TopMenuPanel, iTween.Hash("time", 0.6f, "position", Vector3.zero, "easeType", iTween.EaseType.easeOutSine, "looptype" ,iTween.LoopType.none, "islocal", true, "oncomplete", moveLabel));

        if(showSendLivesPanelWasHeldBack) {
            showSendLivesPanelWasHeldBack = false;
            CheckShowSendLivesPanel();
        }
    }

    void CheckUnlockedSkullChest()
    {
        // Brings the skull button in with a spring tween once progress reaches its unlock level.
        // The inactive check means a button that is already visible is not tweened again.
        if (!SkullTimedRewardButton.gameObject.activeSelf && Singleton<GameData>.Instance.LevelProgress >= GameConstants.GameDefaults.SkullTimedRewardBonusLevelUnlock) {
            Vector3 smallScale = new Vector3(0.001f,0.001f,0.001f);
            Vector3 originalScale = new Vector3(1f,1f,1f);
            float time = 0.3f;
            SkullTimedRewardButton.gameObject.SetActive(true);
            SkullTimedRewardButton.transform.localScale = smallScale;
            iTween.ScaleTo(SkullTimedRewardButton.gameObject, iTween.Hash("time", time, "scale", originalScale, "easeType", iTween.EaseType.spring, "islocal", true));
        }
    }

    void CheckIfShouldRefreshInbox()
    {
        if (Singleton<GameData>.Instance.ShouldRefreshMessages()) {
            Singleton<ServerInterface>.Instance.GetMessageInbox();
        }
    }

    /// <summary>
    /// Icon i stands for level i + 1, so progress 3 enables indices 0 to 2. The UnlockAllLevels
    /// override is applied after the normal state so that it wins.
    /// </summary>
    void SetEnabledLevels()
    {
        int levelProg = Singleton<GameData>.Instance.LevelProgress;
        MapLevelIcon[] icons = MapIcons.GetAllLevelIcons();
        for (int i = 0; i < icons.Length; i++ ) {
            if (icons[i] != null) {
                icons[i].SetEnabled(i < levelProg);
                if (UnlockAllLevels) {
                    icons[i].SetEnabled(true);
                }
            }
        }

        CheckPayRequiresLocking();
    }

    /// <summary>
    /// First clears the lock from the icon locked before, then locks the current level's icon if
    /// GameData says it is pay-walled. If that icon has not loaded, the lock is deferred to the
    /// next segment load.
    /// </summary>
    void CheckPayRequiresLocking()
    {
        if (currentlyLockedIndex != -1) {
            // currentlyLockedIndex stores a level number, so one is subtracted to get the icon
            // index.
            MapLevelIcon icon = MapIcons.GetMapLevelIconAtIndex(currentlyLockedIndex - 1);
            if (icon != null) {
                icon.SetLevelIsPayWallBlocked(false);
                icon = null;
                currentlyLockedIndex = -1;
            }
        }

        int levelProg = Singleton<GameData>.Instance.LevelProgress;
        if (Singleton<GameData>.Instance.IsLatestLevelPayWallBlocked()) {
            MapLevelIcon icon = MapIcons.GetMapLevelIconAtIndex(levelProg - 1);
            if (icon != null) {
                icon.SetLevelIsPayWallBlocked(true);
                icon = null;
                currentlyLockedIndex = levelProg;
            } else {
                //level icon hasn't been loaded yet
                paywallLevelNeedsAdding = true;
            }
        }
    }

    /// <summary>
    /// Decides whether to scroll to and open a level automatically, and returns true when an
    /// AutoShowLevel run has started or will start after a story. It returns false straight away
    /// when a booster or offer popup is still due or the unlock has already been shown.
    /// </summary>
    private bool CheckAutoShow() {

        if (CheckUnlockedBooster(false) || CheckShowSpecialOfferOne(false) || hasShownUnlockedLevel) {
            return false;
        }

        int autoLevel = Singleton<GameData>.Instance.LevelProgress;
        float extraDelay = 0;
        bool waitForStoryToEnd = false;

        // While the latest level is being unlocked, its icon animates and emits particles, and the
        // later level popup is delayed by an extra 1.5 seconds to let that play.
        if (showingUnlockedLatestLevel) {
            extraDelay = 1.5f;
            MapLevelIcon icon = MapIcons.GetMapLevelIconAtIndex(autoLevel - 1);
            if (icon != null) {
                icon.AnimateUnlock();
                ShowUnlockParticlesAtPosition(icon.transform.localPosition);
            }
            int carrotLevel = Singleton<GameData>.Instance.TreasureCarrotLevel;
            // On the treasure level, the chest appears below the icon in place of its star sprite.
            // After 1.5 seconds it shrinks away, and iTween then calls AwardTreasureChest by name
            // on this object.
            if (carrotLevel == autoLevel) {
                CarrotChest.gameObject.SetActive(true);
                MapLevelIcon carrotIcon = MapIcons.GetMapLevelIconAtIndex(carrotLevel - 1);
                if (carrotIcon != null) {
                    CarrotChest.transform.position = carrotIcon.transform.position + CarrotChestOffset;
                    carrotIcon.StarSprite.gameObject.SetActive(false);

                    Singleton<SoundController>.Instance.PlayClipWithDelay(SoundController.ClipName.ShellSwap,1.5f);
                    iTween.ScaleTo(CarrotChest.gameObject, iTween.Hash("time",0.5f,"delay",1.5f,"scale", Vector3.zero, "easeType", "easeInBounce", "oncomplete", "AwardTreasureChest", "oncompletetarget", this.gameObject));
                }
            }

            // When a story for the new level is due, the auto show is put off until the story ends
            // and then runs one second later, with AutoShowLevelOnMap cleared so it runs only
            // once.
            if (Singleton<StoryManager>.Instance.LevelHasNowUnlocked(Singleton<GameData>.Instance.LevelProgress, 2)) {
                waitForStoryToEnd = true;
                if (Singleton<GameData>.Instance.AutoShowLevelOnMap != 0) {
                    Singleton<StoryManager>.Instance.StoryFinishedHandler += delegate() {
                        StartCoroutine(AutoShowLevel(Singleton<GameData>.Instance.AutoShowLevelOnMap, false, 1.0f)); 
                        Singleton<GameData>.Instance.AutoShowLevelOnMap = 0;
                    };
                    return true;
                }
            }
        } else if (Singleton<GameData>.Instance.LevelProgress > GameConstants.NumberOfLevels && Singleton<StoryManager>.Instance.LevelHasNowUnlockedWillShowTutorial(StoryManager.FinishedAllLevelsTutorial)) {
            if(Singleton<StoryManager>.Instance.LevelHasNowUnlocked(StoryManager.FinishedAllLevelsTutorial, 2)) {
                waitForStoryToEnd = true;
            }
        }

        // An auto show consumes AutoShowLevelOnMap by setting it to zero, so it cannot trigger
        // twice.
        if (!waitForStoryToEnd && Singleton<GameData>.Instance.AutoShowLevelOnMap != 0) {
            StartCoroutine(AutoShowLevel(Singleton<GameData>.Instance.AutoShowLevelOnMap, showingUnlockedLatestLevel, extraDelay));
            Singleton<GameData>.Instance.AutoShowLevelOnMap = 0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Turns GameData's one-shot ShowUnlockLatestLevel flag into local state and clears it.
    /// Progress 1 always counts as an unlock, so the first level animates in.
    /// </summary>
    void SetLatestLevelUnlockState()
    {
        showingUnlockedLatestLevel = false;
        if (Singleton<GameData>.Instance.ShowUnlockLatestLevel || Singleton<GameData>.Instance.LevelProgress == 1) {
            showingUnlockedLatestLevel = true;
            Singleton<GameData>.Instance.ShowUnlockLatestLevel = false;
        }
        CheckShowingUnlockLatestLevel();
    }

    /// <summary>
    /// Hides the latest icon ahead of its unlock animation. For levels above 1 it passes the
    /// previous icon's transform, and it does nothing unless both icons are loaded.
    /// </summary>
    void CheckShowingUnlockLatestLevel()
    {
        if (showingUnlockedLatestLevel) {
            int levelProg = Singleton<GameData>.Instance.LevelProgress;
            MapLevelIcon icon = MapIcons.GetMapLevelIconAtIndex(levelProg - 1);
            if (levelProg > 1) {
                MapLevelIcon previousIcon = MapIcons.GetMapLevelIconAtIndex(levelProg - 2);
                if (icon != null && previousIcon != null) {
                    icon.HideForUnlock(true, previousIcon.transform);
                }
            } else if (icon != null) {
                icon.HideForUnlock(false, null);
            }
        }
    }

	/// <summary>
	/// Removes the paywall lock from the current level's icon. The open paywall menu decides
	/// whether the sub menu closes, while the paywall-unlocked menu always stays open; any other
	/// sub menu is closed.
	/// </summary>
	public void UnlockPayWallLevel()
	{
		MapLevelIcon icon = MapIcons.GetMapLevelIconAtIndex(Singleton<GameData>.Instance.LevelProgress - 1);
		if(icon != null)
		{
			icon.SetLevelIsPayWallBlocked(false);
		}
		bool hideMenu = true;
		MenuMapPayWall payWallMenu = CurrentSubMenu as MenuMapPayWall;
		if(payWallMenu != null)
		{
			hideMenu = payWallMenu.ShouldHideMenu();
		}
		MenuMapPayWallUnlocked payWallUnlockedMenu = CurrentSubMenu as MenuMapPayWallUnlocked;
		if(payWallUnlockedMenu != null)
		{
			hideMenu = false;
		}
		if(hideMenu) {
			HideSubMenu();
		}
	}

    /// <summary>
    /// Setting hasShownUnlockedLevel makes CheckAutoShow return false from then on, so the unlock
    /// effect is not repeated. The emitter shares the icons' parent and sits one unit lower in z
    /// than the icon.
    /// </summary>
    void ShowUnlockParticlesAtPosition(Vector3 pos)
    {
        hasShownUnlockedLevel = true;
        GameObject emitterObject = GameObject.Instantiate(LevelUnlockEmitter);
        emitterObject.transform.parent = MapIcons.transform.parent;
        pos.z--;
        emitterObject.transform.localPosition = pos;
        StartCoroutine(HandleEmitterEmission(emitterObject));
    }

    /// <summary>
    /// The particle object lives about six seconds in total: it plays, the unlock sound comes at
    /// 0.5 seconds, emission stops at 2 seconds, and the object is destroyed 4 seconds after that
    /// so particles already emitted can finish.
    /// </summary>
    IEnumerator HandleEmitterEmission(GameObject emitterObject)
    {
        var emitter = emitterObject.GetComponent<ParticleSystem>();

        emitter.Play();
        yield return new WaitForSeconds(0.5f);
        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.LevelUnlocked);
        yield return new WaitForSeconds(1.5f);
        emitter.Stop();
        yield return new WaitForSeconds(4.0f);

        GameObject.Destroy(emitterObject);
    }

    public void TimedRewardWasGivenRecently()
    {
    }
    
    /// <summary>
    /// Levels beyond the last one are ignored. For the player's current level above 1, the player's
    /// pin animates to the icon, after an extra 0.75 seconds when an unlock animation is playing.
    /// </summary>
    IEnumerator AutoShowLevel(int level, bool delayForAnimate, float extraDelay = 0)
        { //If the level number is valid it will display the level and allow it to be clicked

        if (level > GameConstants.NumberOfLevels) {
            yield break;
        }
        isAutoShowing = true;

        MapLevelIcon icon = MapIcons.GetMapLevelIconAtIndex(level - 1);
        if (Singleton<GameData>.Instance.LevelProgress == level && level > 1) {
            if (delayForAnimate) {
                yield return new WaitForSeconds(0.75f);
            }
            if (icon != null) {
                icon.AnimateUserFriendPinToPosition();
            } else {
                AVDebug.LogError("Cannot call func 'AnimateUserFriendPinToPosition' because the level icon is null!");
            }
        }

        // During this wait scrolling is off and isAutoShowing blocks other sub menus; both are
        // released just before the level's menu opens.
        mapScrolling.ScrollingEnabled = false;
        yield return new WaitForSeconds(0.5f + extraDelay);

        isAutoShowing = false;
        mapScrolling.ScrollingEnabled = true;

        MenuPreLevel.CurrentLevelIcon = icon;

        //see if the next level is payWallBlocked. If it is show the payWallMenu
        if (Singleton<GameData>.Instance.IsLevelPayWallBlocked(level)) {
            MenuMap map = MenuManager.Instance.GetCurrentMenu() as MenuMap;
            if(map != null) {
                double pTime = Singleton<GameData>.Instance.GetPaywallTime(level);
                // Current Unix time in seconds, corrected by GameData's TimeOffset. The paywall
                // opens on its own once the player is online and more than 86400 times the
                // multiplier seconds have passed since the paywall time; for example, a multiplier
                // of 2 means two days.
                double nowTime = ((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds) +  Singleton<GameData>.Instance.TimeOffset;
                if (Singleton<GameData>.Instance.IsOnline && nowTime > pTime + 86400 * (Singleton<GameData>.Instance.GetPayWallTimeMultiplyer()))
                {
                    Singleton<Analytics>.Instance.RecordPaywallMethod(Singleton<GameData>.Instance.LevelProgress.ToString(), "Time");
					MenuManager.Instance.GetCurrentMenu().ShowSubMenu(eSubMenus.MapPayWallUnlockedMenu);
                    // In each branch, a house ad that ShowAdvertsIfNeeded deferred is pushed on
                    // top of whichever menu was opened, and the flag is then cleared.
                    if (shouldShowHouseAdAfterStory) {
                        MenuManager.Instance.GetCurrentMenu().PushSubMenu(eSubMenus.HouseAdPanel);
                        shouldShowHouseAdAfterStory = false;
                    }
                    yield break;
                }
            }
            MenuManager.Instance.GetCurrentMenu().ShowSubMenu(eSubMenus.MapPayWallMenu);
            if (shouldShowHouseAdAfterStory) {
                MenuManager.Instance.GetCurrentMenu().PushSubMenu(eSubMenus.HouseAdPanel);
                shouldShowHouseAdAfterStory = false;
            }
        } else if (Singleton<GameData>.Instance.LevelProgress == GameConstants.GameDefaults.SkullTimedRewardBonusLevelUnlock && !Singleton<GameData>.Instance.HasSeenTimedTreasureTutorial()) {
            ShowSubMenu(eSubMenus.MapTimedRewardMenu);
            Singleton<GameData>.Instance.SetHasSeenTimedTreasureTutorial();
            if (shouldShowHouseAdAfterStory) {
                MenuManager.Instance.GetCurrentMenu().PushSubMenu(eSubMenus.HouseAdPanel);
                shouldShowHouseAdAfterStory = false;
            }
        } else {
            ShowSubMenu(eSubMenus.PreLevelMenu);
            if (shouldShowHouseAdAfterStory) {
                MenuManager.Instance.GetCurrentMenu().PushSubMenu(eSubMenus.HouseAdPanel);
                shouldShowHouseAdAfterStory = false;
            }
        }

        AnimateIn();
    }

    /// <summary>
    /// Runs as the iTween completion callback of the chest shrink. It restores the star sprite and
    /// queues a random booster as a local inbox message, so the reward is collected from the inbox
    /// and not granted here.
    /// </summary>
    void AwardTreasureChest()
    {
        CarrotChest.gameObject.SetActive(false);
        MapLevelIcon carrotIcon = MapIcons.GetMapLevelIconAtIndex(Singleton<GameData>.Instance.LevelProgress - 1);

        if (carrotIcon != null) {
            carrotIcon.StarSprite.gameObject.SetActive(true);
        }

        int boosterReward = MenuTimedReward.GetRandomBoosterRewardIndex();
        Singleton<GameData>.Instance.LocalInboxMessages.Add(new UserAidMessage(UserAidMessage.LocalMessageType.TreasureChestReward, boosterReward.ToString()));
        UpdateUserInbox();
    }

    void OnEnable()
    {
        mapScrolling.ScrollingEnabled = true;
    }
    
    void OnDisable()
    {
        mapScrolling.ScrollingEnabled = false;
    }

    /// <summary>
    /// Recomputes the whole map for the logged-in user. At progress 1 the first icon's unlock
    /// animation and particles are played again here.
    /// </summary>
    void HasLoggedInToFacebook() 
    {
        showingUnlockedLatestLevel = false;
        UpdateMapState();

        if (Singleton<GameData>.Instance.LevelProgress == 1) {
            MapLevelIcon icon = MapIcons.GetMapLevelIconAtIndex(0);
            if (icon != null) {
                icon.AnimateUnlock();
                ShowUnlockParticlesAtPosition(icon.transform.localPosition);
            }
        }
    }

    /// <summary>
    /// Unsubscribes itself, sets the inbox count label to zero and replaces all friend pins with
    /// only the local player's pin.
    /// </summary>
    void HasLoggedOutOfFacebook() 
    {
        if (fbLogoutHandlerPresent) {
            Singleton<GameData>.Instance.OnFacebookLogout -= HasLoggedOutOfFacebook;
            fbLogoutHandlerPresent = false;
        }
        MessagesButton.label.text = "0";
        MapLevelIcon[] icons = MapIcons.GetAllLevelIcons();
        for (int i = 0; i < icons.Length; i++) {
            if (icons[i] != null) {
                icons[i].RemoveAllFriendPins();
            }
        }
        ShowLocalUserPinOnly();
    }

    public void FacebookBonusRewarded(bool updateInbox) {
        FacebookRewardButton.gameObject.SetActive(false);
        if (updateInbox) {
            UpdateUserInbox();
        }
    }

    public void HasNowMadeFirstPurchase()
    {
        FirstPurchaseRewardButton.gameObject.SetActive(false);
        UpdateUserInbox();

    }
    /// <summary>
    /// Polls the lives countdown every frame.
    /// </summary>
    void Update()
    {
        UpdateUserLives();

        if (m_UnlockedAllLevels != UnlockAllLevels) {
            m_UnlockedAllLevels = UnlockAllLevels;
            SetEnabledLevels();
        }
    }

    void ShowTreasureCarrot()
    {
    }
	
	bool CheckShowSendLivesPanel()
	{
        if (WantsToShowLivesPanel()) {
            PushSubMenu (eSubMenus.MapSendLivesMenu, null);
            Singleton<GameData>.Instance.SetHasSeenSendHelpPanelToday();
            return true;
        }

        return false;
	}

    /// <summary>
    /// The send-lives panel needs all of these: a Facebook login, no active story, GameData
    /// allowing it, more than one user session and at least one Facebook friend.
    /// </summary>
    bool WantsToShowLivesPanel()
    {
        return AVFacebook.Instance.IsLoggedIn() && !Singleton<StoryManager>.Instance.hasActiveStory && Singleton<GameData>.Instance.ShouldDisplaySendHelpPanel() && Singleton<GameData>.Instance.AllUserSessionCount > 1 && AVFacebook.Instance.GetFacebookFriendsList().Count > 0;
    }

    /// <summary>
    /// Attaches the pulsing indicator to the icon of the current level, capped at the last level.
    /// If that icon has not loaded, the indicator is hidden and the step is deferred to the next
    /// segment load.
    /// </summary>
    void MoveLevelIndicator()
    {
        int levelProg = Singleton<GameData>.Instance.LevelProgress;
        if (levelProg > GameConstants.NumberOfLevels) {
            levelProg =  GameConstants.NumberOfLevels;
        }
        MapLevelIcon icon = MapIcons.GetMapLevelIconAtIndex(levelProg - 1);

        if (icon == null) {
            PulseObject.SetActive(false);
            levelIndicatorNeedsAdding = true;
            return;
        }
        
        PulseObject.transform.parent = icon.transform;
        PulseObject.transform.localPosition = new Vector3(0f, -0.56f, 0f);
        PulseObject.SetActive(true);
    }

    /// <summary>
    /// Rebuilds all friend pins from the downloaded list. It unsubscribes itself, so it reacts to
    /// one friend-progress update until UpdateMapState subscribes it again. Pins whose icon has not
    /// loaded are kept in UnaddedFriendPins.
    /// </summary>
    void ShowCachedFriendPins()
    {
        UnaddedFriendPins.Clear();

        if (friendPinActionHandlerAdded) {
            Singleton<GameData>.Instance.FriendLevelProgressUpdateHandler -= ShowCachedFriendPins;
            friendPinActionHandlerAdded = false;
        }

        MapLevelIcon[] icons = MapIcons.GetAllLevelIcons();
        for (int i = 0; i < icons.Length; i++) {
            if (icons[i] != null) {
                icons[i].RemoveAllFriendPins();
            }
        }
            
        // Logged-out players, and players with no downloaded pins, see only their own pin.
        if (!AVFacebook.Instance.IsLoggedIn() || Singleton<GameData>.Instance.DownloadedFriendPins.Count == 0) {
            ShowLocalUserPinOnly();
            return;
        }
        
        for (int i = 0; i < Singleton<GameData>.Instance.DownloadedFriendPins.Count; i++) {
            FriendPinInfo fpi = Singleton<GameData>.Instance.DownloadedFriendPins[i];
            if (!ShowFriendPin(fpi)) {
                UnaddedFriendPins.Add(fpi);
            }
            
        }
    }

    /// <summary>
    /// Runs after each segment load. It retries the deferred friend pins, then the indicator, local
    /// pin, paywall lock and carrot chest steps, clearing each flag before retrying so the step can
    /// set it again if the icon is still missing.
    /// </summary>
    void CheckFriendPinsOnLoadedIcons()
    {
        // i holds the remaining count and j the index. After a removal both go back by one so the
        // element that shifted into slot j is checked. For example, with three pins where only the
        // first now fits, j returns to 0 and i drops to 2 before the other two are checked.
        for (int i = UnaddedFriendPins.Count, j = 0; j < i; j++) {
            FriendPinInfo fpi = UnaddedFriendPins[j];
            if (ShowFriendPin(fpi)) {
                UnaddedFriendPins.RemoveAt(j);
                j--;
                i--;
            }
        }

        if (levelIndicatorNeedsAdding) {
            levelIndicatorNeedsAdding = false;
            MoveLevelIndicator();
        }

        if (localUserPinNeedsAdding) {
            localUserPinNeedsAdding = false;
            ShowLocalUserPinOnly();
        }

        if (paywallLevelNeedsAdding) {
            paywallLevelNeedsAdding = false;
            CheckPayRequiresLocking();
        }

        if (carrotChestNeedsAdding) {
            carrotChestNeedsAdding = false;
            ShowTreasureCarrot();
        }
    }

    /// <summary>
    /// Returns false, without creating anything, when the target icon is not loaded. The user's own
    /// entry uses local progress rather than the server value, and progress is clamped to the range
    /// 1 to NumberOfLevels.
    /// </summary>
    bool ShowFriendPin(FriendPinInfo fpi)
    {
        GameObject pinObj = null;
        int levelProg = fpi.LevelProgress;
        if (fpi.FacebookId == AVFacebook.Instance.GetCurrentUserId()) {
            levelProg = Singleton<GameData>.Instance.LevelProgress;
        }

        if (levelProg <= 0) {
            levelProg = 1;
        }
        if (levelProg > GameConstants.NumberOfLevels) {
            levelProg = GameConstants.NumberOfLevels;
        }
        MapLevelIcon icon = MapIcons.GetMapLevelIconAtIndex(levelProg - 1);

        if (icon != null) {
            // The first pin on an icon uses the full pin prefab, and any further pins use the
            // smaller circle prefab.
            if (icon.HasRootFriendPin()) {
                pinObj = GameObject.Instantiate(FriendCirclePrefab);
            } else {
                pinObj = GameObject.Instantiate(FriendPinPrefab);
            }

            //set pin stats
            FriendPin fp = pinObj.GetComponent<FriendPin>();
            fp.PinInfo.FacebookId = fpi.FacebookId;
            fp.PinInfo.LevelProgress = levelProg;
            AVFacebookFriend friend = AVFacebook.Instance.GetFacebookFriend(fp.PinInfo.FacebookId);

            if (friend != null) {

                Texture2D profilePic = friend.ProfilePicture;
                if (profilePic != null) {
                    fp.SpriteMesh.material.mainTexture = profilePic;
                } else {
                    // When the picture is not downloaded yet, the pin's texture is set on
                    // download. The unsubscribe delegate is kept in OnDestroyAction until the
                    // download arrives, so a map destroyed first can detach from the friend's
                    // event.
                    Action unsubscribe = null;
                    Action<Texture2D> setTextureAction = delegate(Texture2D downloadedTex) {
                        // Checks that the pin still exists, because the download can finish after
                        // the pin has been destroyed.
                        if (fp != null) {
                            fp.SpriteMesh.material.mainTexture = downloadedTex;
                        }
                        OnDestroyAction -= unsubscribe;
                    };
                    friend.OnProfilePictureDownloaded += setTextureAction;
                    unsubscribe = delegate {
                        friend.OnProfilePictureDownloaded -= setTextureAction;
                    };
                    OnDestroyAction += unsubscribe;
                }
            } 
            
            icon.AddFriendPin(fp);
        } else {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Places a single pin with FacebookId "none" on the current level's icon, capped at the last
    /// level, and defers the pin when the icon has not loaded.
    /// </summary>
    void ShowLocalUserPinOnly()
    {
        int levelProg = Singleton<GameData>.Instance.LevelProgress;
        if (levelProg > GameConstants.NumberOfLevels) {
            levelProg =  GameConstants.NumberOfLevels;
        }
        MapLevelIcon icon = MapIcons.GetMapLevelIconAtIndex(levelProg - 1);

        if (icon != null) {
            GameObject pinObj = GameObject.Instantiate(FriendPinPrefab);
            //set pin stats
            FriendPin fp = pinObj.GetComponent<FriendPin>();
            fp.PinInfo.FacebookId = "none";
            fp.PinInfo.LevelProgress = levelProg;

            icon.AddFriendPin(fp);
        } else {
            localUserPinNeedsAdding = true;
        }
    }

    public void UpdateGoldAmount()
    {
        PremiumCurrencyButton.label.text = Singleton<GameData>.Instance.PremiumCurrency.ToString();
    }

    /// <summary>
    /// The count shown is the server inbox plus the locally generated messages, such as treasure
    /// chest rewards.
    /// </summary>
    public void UpdateUserInbox()
    {
        int count = Singleton<GameData>.Instance.UserInboxMessages.Count + Singleton<GameData>.Instance.LocalInboxMessages.Count;
        MessagesButton.label.text = count.ToString();
    }

    /// <summary>
    /// Shows the wait for the next life as minutes and zero-padded seconds; for example, 125
    /// seconds gives "2:05". The label is only written when the text changes.
    /// </summary>
    void UpdateUserLives()
    {
		if(!Singleton<LivesHandler>.Instance.HasMaxLives())
		{
			int seconds = (int)Singleton<LivesHandler>.Instance.TimeUntilNextLife;
			int Minutes = seconds/60;
			int secondsLeft = seconds % 60;
			string countdownText = string.Format("{0}:{1}",Minutes.ToString(),secondsLeft.ToString("00"));
			if(LifeCounterText.text != countdownText) {
				LifeCounterText.text = countdownText;
			}
		} else {
			LifeCounterText.text = Language.Translate("Economy.LivesFull");
		}
		LivesButton.label.text = Singleton<LivesHandler>.Instance.Lives.ToString();
	}

    /// <summary>
    /// Passes the icon heights of the level being started and of the next level to the segment
    /// loader. For the last level the next height is the same as the current one, since no later
    /// icon exists.
    /// </summary>
    public void SaveNextLevelTransforms(int levelToPlay) {
        float thisHeight = MapIcons.LevelIconHeights[levelToPlay - 1];
        float nextHeight = thisHeight;
        if (levelToPlay < GameConstants.NumberOfLevels) {
            nextHeight = MapIcons.LevelIconHeights[levelToPlay];
        }

        mapSegmentLoader.SetTransformsForNextLevel(thisHeight, nextHeight);
    }

    #endregion
    #region SubMenu Show/Hide Overrides

    /// <summary>
    /// While an auto show is running, requests are refused and null is returned. Otherwise
    /// scrolling stays off while a sub menu is open, and each hide or pop override turns it back
    /// on.
    /// </summary>
    public override BaseSubMenu ShowSubMenu(eSubMenus subMenu, Action onShowAction = null)
    {
        if (isAutoShowing) {
            return null;
        }
        BaseSubMenu toRet = base.ShowSubMenu(subMenu, onShowAction);
        mapScrolling.ScrollingEnabled = false;
        return toRet;
    }

    public override void HideSubMenu()
    {
        base.HideSubMenu();
        mapScrolling.ScrollingEnabled = true;
    }

    public override void PopSubMenu()
    {
        base.PopSubMenu();
        mapScrolling.ScrollingEnabled = true;
    }

    protected override void QuickHideSubMenu()
    {
        base.QuickHideSubMenu();
        mapScrolling.ScrollingEnabled = true;
    }
    #endregion

    #region Clean Up
    /// <summary>
    /// Runs the pending profile-picture unsubscribes, and detaches from the segment loader only if
    /// that loader has not already been destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (OnDestroyAction != null) {
            OnDestroyAction();
        }

        if (!mapSegmentLoader.HasDestroyed) {
            mapSegmentLoader.LevelIconSegmentLoadedHandler -= CheckFriendPinsOnLoadedIcons;
        }
    }
    #endregion
    #region Other Functions
    /// <summary>
    /// Runs the action after the given delay on this object's coroutines. A null action is ignored,
    /// so no coroutine is started.
    /// </summary>
    void DelayedAction(float delay, Action action)
    {
        if (action == null) {
            return;
        }
        
        StartCoroutine(delayedEnumerator(delay, action));
    }
    
    IEnumerator delayedEnumerator(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }
    
    /// <summary>
    /// The back button works in this order: close the top sub menu, else pause an active story,
    /// else ask for confirmation before quitting.
    /// </summary>
    public override void OnBackButtonPressed()
    {
        if(CurrentSubMenu != null) {
            PopSubMenu();
        } else if (Singleton<StoryManager>.Instance.hasActiveStory) {
            Singleton<StoryManager>.Instance.PauseStory();
        } else {
            AVMsgBox.Show (Language.Translate("PopupBox.Quit"), Language.Translate("PopupBox.AreYouSureQuit"), AVMsgBoxType.YES_NO, delegate(AVMsgBoxResponse response) {
                if (response == AVMsgBoxResponse.YES) {
                    Application.Quit();
                }
            });
        }
    }
    
    /// <summary>
    /// When the app resumes, the skull button, the inbox and Facebook requests are checked again,
    /// since time has passed while it was paused.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (!pause) {
            CheckUnlockedSkullChest();
            CheckIfShouldRefreshInbox();
            Singleton<GameData>.Instance.CheckForUserFacebookRequests();
        }
    }

    /// <summary>
    /// Checked on each show after level 15, at most once every ten minutes. Because adCount is read
    /// before it is incremented, it cycles from the first run as interstitial, house ad,
    /// interstitial, interstitial, then house ad, interstitial, interstitial and so on. The house
    /// ad itself is only pushed later, when AutoShowLevel opens a menu.
    /// </summary>
    void ShowAdvertsIfNeeded()
    {
        bool advertDue = Singleton<GameData>.Instance.LevelProgress > 15;
        advertDue = advertDue && Singleton<GameData>.Instance.nextInterstitialTime < DateTime.Now;
        advertDue = advertDue && !Singleton<GameData>.Instance.ShouldShowAdverts();
        
        if (advertDue) {
            if (adCount != 1) {
                AVInterstitialManager.Instance.ShowInterstitial();
                shouldShowHouseAdAfterStory = false;

                if (adCount > 2) {
                    adCount = 0;
                }
            } else {
                shouldShowHouseAdAfterStory = true;

                if (adCount > 2) {
                    adCount = 0;
                }
            }
            Singleton<GameData>.Instance.nextInterstitialTime = DateTime.Now.Add(TimeSpan.FromMinutes(10));
            adCount++;
        }
    }
    #endregion
}
