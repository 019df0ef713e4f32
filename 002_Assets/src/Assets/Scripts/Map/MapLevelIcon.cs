/*
 * Drives one level marker on the map: its number, enabled or locked look, star rating, crown, coin
 * reward banner and a cluster of friend pins. SetEnabled is the main refresh; it picks sprites,
 * adds the banner, checks the crown and ends with SetStars, which compares the saved high score
 * with StarBoundries. Clicks go through OnDidClickLevel to the pre-level or paywall submenu.
 * Friend pins arrive through AddFriendPin, where the first becomes the root button; clicking it
 * lays out the rest once and toggles them with staggered scale tweens, counted in
 * friendAnimationInProgress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TorriRo;
using TorriRo.Extensions;

/// <summary>
/// ExecuteInEditMode makes Start, including the duplicate-number bump and the 330-degree tilt, run
/// in the editor as well as in play.
/// </summary>
[ExecuteInEditMode]
public class MapLevelIcon : MonoBehaviour {

    public int LevelNumber;
    public int[] StarBoundries = new int[3]; //the level score boundries for getting 1 2 or 3 stars EG: 1000, 3000, 5000

    /// <summary>
    /// Local slot for the first (root) friend pin, just above the icon; it is also the target that
    /// AnimateUserFriendPinToPosition tweens back to.
    /// </summary>
    private Vector3 friendPinLocalPosition = new Vector3(0, 0.58f, -0.01f);

    public AVtk2dButton button;
    public tk2dTextMesh LevelNumberMesh;
    public tk2dSprite LevelIconSprite;

    public tk2dSprite StarSprite;
    public tk2dSprite CrownSprite;
    public Camera MapCamera;

    public bool FriendsExpanded;

    /// <summary>
    /// Cleared whenever pins are added or removed, so the next root-pin click recomputes the
    /// layout.
    /// </summary>
    bool friendPinTransformsSet = false;
    /// <summary>
    /// Number of pin scale tweens still running; AnimateFriendPins ignores toggles until it drops
    /// back to zero.
    /// </summary>
    int friendAnimationInProgress = 0;

    public bool IsEnabled = true;
    public eGameEndCondition EndCondition;
    public eGameModes GameMode;
    public bool IsSandLevel;
    public bool IsCampFireLevel;

    /// <summary>
    /// Index 0 is the root pin that carries the button, and later entries are the hidden pins it
    /// expands; capped at six entries and null until the first AddFriendPin.
    /// </summary>
    private List<FriendPin> FriendPinsList;

    /// <summary>
    /// Rating from the last SetStars call on an unlocked icon; the locked path leaves it unchanged.
    /// </summary>
    private int m_Stars;

    /// <summary>
    /// The current reward banner instance, replaced each time AddRewardBanner runs.
    /// </summary>
    GameObject banner;

    /// <summary>
    /// Set through SetLevelIsPayWallBlocked; it routes a click to the paywall menus instead of the
    /// pre-level menu.
    /// </summary>
    bool levelIsPayWallBlocked = false;

	// Use this for initialization
	void Start ()
    {
        button.UIItem.OnClick += OnDidClickLevel;

        // Each other icon that shares this number when it is reached in the scan bumps this one by
        // one, e.g. a second icon numbered 5 becomes 6; the scan follows whatever order
        // FindObjectsOfType returns.
        List<MapLevelIcon> icons = new List<MapLevelIcon>(FindObjectsOfType<MapLevelIcon>());

        foreach (MapLevelIcon icon in icons)
        {
            if(icon != null && icon != this)
            {
                if (icon.LevelNumber == LevelNumber)
                {
                    LevelNumber += 1;
                }
            }
        }

        LevelNumberMesh.text = LevelNumber.ToString();
        // Same X tilt that MapScrolling.UpdateOrientation rotates the map camera to.
        transform.localEulerAngles = new Vector3(330, 0, 0);

        SetEnabled(IsEnabled);
    }

    public void SetEnabled(bool enabled)
    {
        IsEnabled = enabled;
        bool showCrown = false;
        if (enabled)
        {
            button.UseFadedSpriteOnClick = true;
            LevelNumberMesh.gameObject.SetActive(true);
            LevelIconSprite.SetSprite("level-marker-enabled");
            // Levels above the saved progress have not been completed yet, so they still show the
            // coin reward banner.
            if(LevelNumber > Singleton<GameData>.Instance.LevelProgress)
            {
                AddRewardBanner();
            }

            // The crown shows only when logged in and the friend high score for this level belongs
            // to the current user; every other path leaves it hidden.
            if (AVFacebook.Instance.IsLoggedIn())
            {
                AVFacebookFriend topScorer = AVFacebook.Instance.GetFriendHighScoreForLevel(LevelNumber.ToString());
                if (topScorer != null)
                {
                    if (topScorer.ID == AVFacebook.Instance.GetCurrentUserId())
                    {
                        showCrown = true;
                    }
                }
            }
        }
        else
        {
            button.UseFadedSpriteOnClick = false;
            LevelNumberMesh.gameObject.SetActive(false);
            LevelIconSprite.SetSprite("level-marker-disabled");
            // Locked icons also get the banner, as long as the reward is above zero.
            AddRewardBanner();
        }
        CrownSprite.gameObject.SetActive(showCrown);
        // Runs last so the star sprite matches the enabled state just applied.
        SetStars(enabled);
    }

    public int GetStars()
    {
        return m_Stars;
    }

    void AddRewardBanner()
    {
        // Any previous banner is destroyed first, so repeated SetEnabled calls never stack
        // banners.
        if(banner != null)
        {
            GameObject.Destroy(banner);
        }
        
        int rewardCoins = Singleton<GameData>.Instance.GetRewardForCompletingLevel(LevelNumber);
        // Levels with no coin reward get no banner, which leaves the field null so
        // AnimateAwayBanner returns early.
        if (rewardCoins > 0)
        {
            banner = Instantiate(Resources.Load("Prefabs/Map/MapBonusBanner")) as GameObject;
            banner.transform.parent = transform;
            banner.transform.localRotation = Quaternion.identity;
            banner.transform.localPosition = new Vector3(0, 1, -0.1f);

			banner.GetComponentInChildren<tk2dTextMesh>().text = Language.Translate("Economy.BonusCoins");
        }
    }

    void AnimateAwayBanner()
    {
        if(banner == null)
        {
            return;
        }

        tk2dSprite bannerSprite = banner.GetComponent<tk2dSprite>();
        BorderedLabel[] labels = banner.GetComponentsInChildren<BorderedLabel>();
        
        // The tween is hosted on this icon rather than the banner; each update writes the alpha (1
        // down to 0 over 3 s) into the banner sprite and into both colours of every label, and
        // Commit refreshes the text mesh so the change shows.
        iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "time", 3.0f, "onupdate", (Action<object>)((alpha) =>
        {
            Color bannerColor = bannerSprite.color;
            bannerColor.a = (float)alpha;
            bannerSprite.color = bannerColor;
            foreach (BorderedLabel label in labels)
            {
                Color bgColor = label.background;
                bgColor.a = (float)alpha;
                label.background = bgColor;

                Color textColor = label.foreground;
                textColor.a = (float)alpha;
                label.foreground = textColor;
                label.gameObject.GetComponent<tk2dTextMesh>().Commit();
            }
        })));
        // Runs alongside the fade, lifting the banner 3 units over the same 3 seconds.
        iTween.MoveBy(banner, new Vector3(0, 3, 0), 3.0f);
    }
    

    public void SetLevelNumber(int number)
    {
        LevelNumber = number;
        LevelNumberMesh.text = number.ToString();
    }

    public void SetLevelIsPayWallBlocked(bool locked)
    {
        levelIsPayWallBlocked = locked;
    }

    void SetStars(bool levelIsUnlocked)
    {
        if (!levelIsUnlocked)
        {
            StarSprite.SetSprite("level-marker-star00");
        }
        else
        {
            int highscore = Singleton<GameData>.Instance.GetHighScore(LevelNumber);
            m_Stars = 0;

            // Counts boundaries reached from the lowest and stops at the first miss, so the
            // boundaries are read as ascending; e.g. with 1000, 3000, 5000 a high score of 3200
            // passes the first two and breaks on the third, giving 2 stars.
            for (int i = 0; i < 3; i++)
            {
                if (highscore >= StarBoundries[i])
                {
                    m_Stars = i + 1;
                }
                else
                {
                    break;
                }
            }

            if(m_Stars == 0)
            {
                StarSprite.SetSprite("level-marker-star00");
            }
            else if(m_Stars == 1)
            {
                StarSprite.SetSprite("level-marker-star01");
            }
            else if(m_Stars == 2)
            {
                StarSprite.SetSprite("level-marker-star02");
            }
            else
            {
                StarSprite.SetSprite("level-marker-star03");
            }
        }
    }

    public void AnimateUnlock()
    {
        StartCoroutine(UnlockAnimationSequence());
    }

    IEnumerator UnlockAnimationSequence()
    {
        AddRewardBanner();
        this.DelayedAction(0.2f, () =>
                {
                    AnimateAwayBanner();
                });
        yield return new WaitForSeconds(1.0f);

        LevelNumberMesh.gameObject.SetActive(true);
        LevelIconSprite.SetSprite("level-marker-enabled");
        yield return new WaitForSeconds(0.5f);
        Singleton<GameData>.Instance.GiveAnyUnlockCoinReward(LevelNumber);
    }
    
    public void OnDidClickLevel()
    {
        // Clicks are ignored entirely while a story is active.
        if(Singleton<StoryManager>.Instance.hasActiveStory)
        {
            return;
        }

        if(IsEnabled)
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            // Set before any submenu is shown, so both the paywall and pre-level paths see this
            // icon as current.
            MenuPreLevel.CurrentLevelIcon = this;
            if (levelIsPayWallBlocked)
            {
				MenuMap map = MenuManager.Instance.GetCurrentMenu() as MenuMap;

				if(map != null)
				{
	                double unlocktime = Singleton<GameData>.Instance.GetPaywallTime(LevelNumber);
	                // Seconds since the Unix epoch, shifted by the game's TimeOffset to match the
	                // scale of the stored paywall time.
	                double currentTime = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds + Singleton<GameData>.Instance.TimeOffset;
	                // A time unlock needs an online state and a wait of SECONDS_IN_A_DAY times the
	                // multiplier past the stored time; e.g. with multiplier 2 the level opens two
	                // days after it, and before that the paywall menu is shown.
	                if(Singleton<GameData>.Instance.IsOnline && currentTime > unlocktime + GameConstants.SECONDS_IN_A_DAY * Singleton<GameData>.Instance.GetPayWallTimeMultiplyer())
	                {
	                    Singleton<Analytics>.Instance.RecordPaywallMethod(Singleton<GameData>.Instance.LevelProgress.ToString(), "Time");
	                    MenuManager.Instance.GetCurrentMenu().ShowSubMenu(eSubMenus.MapPayWallUnlockedMenu);
	                }
	                else
	                {
	                    MenuManager.Instance.GetCurrentMenu().ShowSubMenu(eSubMenus.MapPayWallMenu);
	                }
				}
				else
				{
                    // Outside the map menu the time check is skipped and the paywall menu is
                    // shown.
                    MenuManager.Instance.GetCurrentMenu().ShowSubMenu(eSubMenus.MapPayWallMenu);
				}
            }
            else
            {
                MenuManager.Instance.GetCurrentMenu().ShowSubMenu(eSubMenus.PreLevelMenu);
            }
        }
    }

    void OnClickFriendIconButton()
    {
        // Layout runs once per set of pins; later clicks only toggle.
        if (!friendPinTransformsSet)
        {
            friendPinTransformsSet = true;
            // Places pins 1 to n-1 into the root pin's FriendPositions slots, centring small
            // groups and skipping slot 2 for odd counts. Traces: 2 pins use slot 2; 3 pins use 1
            // and 3; 4 pins use 1, 2 and 3; 5 pins use 0, 1, 3 and 4; 6 pins use 0 to 4.
            bool isEven = FriendPinsList.Count % 2 == 0;
            int middleOffset = 0;
            if (FriendPinsList.Count <= 2)
            {
                middleOffset = 2;
            }
            else if (FriendPinsList.Count <= 4)
            {
                middleOffset = 1;
            }
            for (int i = 1; i < FriendPinsList.Count; i++)
            {
                int index = i + middleOffset - 1;
                if (index >= 2 && !isEven)
                {
                    index += 1;
                }
                FriendPinsList[i].transform.parent = FriendPinsList[0].FriendPositions[index];
                // A zero local position puts each pin exactly on its slot.
                FriendPinsList[i].transform.localPosition = Vector3.zero;
            }
        }
        StartCoroutine(AnimateFriendPins());
    }

    IEnumerator AnimateFriendPins()
    {
        // Toggles are dropped while any pin tween from the previous toggle is still running.
        if (friendAnimationInProgress == 0)
        {
            FriendsExpanded = !FriendsExpanded;
            if (FriendsExpanded)
            {
                // Started by name so that StopCoroutine by name can cancel an earlier timer; each
                // expand restarts the 3-second auto-hide.
                StopCoroutine("AutoHideFriends");
                StartCoroutine("AutoHideFriends");
            }

            for (int i = 1; i < FriendPinsList.Count; i++)
            {
                // Incremented before each tween; AnimationFinishedOnFriend decrements it when
                // iTween calls it back by name on this object.
                friendAnimationInProgress++;
                if (i != 0)
                {
                    // Staggers the pins 0.12 s apart.
                    yield return new WaitForSeconds(0.12f);
                }
                FriendPinsList[i].gameObject.SetActive(true);
                int index = i;
                // Collapsing shrinks each pin to the same near-zero scale that AddFriendPin gives
                // new hidden pins; pins are activated first so the tween can play in both
                // directions.
                iTween.ScaleTo(FriendPinsList[i].gameObject, iTween.Hash("scale", FriendsExpanded ? new Vector3(1, 1, 1) : new Vector3(0.00001f, 0.00001f, 0.00001f), "time", 0.3f, "easetype", iTween.EaseType.easeInOutSine, "islocal", true, "oncompletetarget", gameObject, "oncomplete", "AnimationFinishedOnFriend", "oncompleteparams", index));
            }
        }
    }

    void AnimationFinishedOnFriend(int index)
    {
        friendAnimationInProgress--;
        // Collapsed pins are deactivated only after their shrink finishes.
        FriendPinsList[index].gameObject.SetActive(FriendsExpanded);
    }

    //returns the position of this map level's friends pin
    public Vector3 GetFriendPinPosition()
    {
        // The offset is added in world axes and is not rotated by the icon's tilt.
        return transform.position + friendPinLocalPosition;
    }

    //hides this marker in preparation for unlocking
    public void HideForUnlock(bool moveLocalUserPinBack, Transform tempParent)
    {
        if (FriendPinsList == null)
        {
            AVDebug.LogError("FriendPinList is null on level icon number " + LevelNumber + ". It shouldn't be!");
            return;
        }

        LevelNumberMesh.gameObject.SetActive(false);
        LevelIconSprite.SetSprite("level-marker-disabled");
        // The root pin is parked under tempParent at the same local slot, then moved back under
        // this icon at the end of the frame; setting Transform.parent keeps world position, so the
        // pin stays where tempParent put it until AnimateUserFriendPinToPosition slides it to its
        // slot here.
        if (moveLocalUserPinBack)
        {
            if (FriendPinsList.Count > 0 && tempParent != null)
            {
                FriendPin rootPin = FriendPinsList[0];
                rootPin.transform.parent = tempParent;
                rootPin.transform.localPosition = friendPinLocalPosition;
                StartCoroutine(DelayedReturnToParent(rootPin));
            }
        }
    }

    IEnumerator DelayedReturnToParent(FriendPin pin)
    {
        yield return new WaitForEndOfFrame();
        pin.transform.parent = transform;
    }

    public void AnimateUserFriendPinToPosition()
    {
        if (FriendPinsList == null)
        {
            AVDebug.LogError("FriendPinList is null on level icon number " + LevelNumber + ". It shouldn't be!");
            return;
        }

        if (FriendPinsList.Count > 0)
        {
            FriendPin rootPin = FriendPinsList[0];
            // Tweens the local position back to the root slot after a 0.5 s delay, over 1 s.
            iTween.MoveTo(rootPin.gameObject, iTween.Hash("position", friendPinLocalPosition,
                "time", 1.0f, "delay", 0.5f,
                "islocal", true,
                "easeType", iTween.EaseType.easeInOutSine, "loopType", iTween.LoopType.none));
        }
    }
    
    //adds a friend to the level icon
    public void AddFriendPin(FriendPin friend)
    {
        //if this is the first pin added, initialize the list
        if (FriendPinsList == null)
        {
            FriendPinsList = new List<FriendPin>();
        }

        // Pins past the sixth are dropped silently.
        if (FriendPinsList.Count >= 6)
        {
            return;
        }

        friend.transform.parent = transform;

        // A new pin invalidates the previous layout.
        friendPinTransformsSet = false;
        //if this is not the first pin
        if (FriendPinsList.Count > 0)
        {
            // Extra pins start hidden at near-zero scale until expanded; adding one also enables
            // the root button, which stays disabled while the root is alone.
            friend.transform.localScale = new Vector3(0.00001f, 0.00001f, 0.00001f);
            friend.gameObject.SetActive(false);
            if (FriendPinsList[0].Button != null)
            {
                FriendPinsList[0].Button.collider.enabled = true;
            }
        }
        else //if this is the first pin, parent it to the level pin.
        {
            friend.transform.localScale = new Vector3(1, 1, 1);
            friend.transform.localPosition = friendPinLocalPosition;
            // Only the root pin gets the click handler, and its collider starts off because there
            // is nothing to expand yet.
            if (friend.Button != null)
            {
                friend.Button.UIItem.OnClick += OnClickFriendIconButton;
                friend.Button.collider.enabled = false;
            }
        }

        friend.renderer.sortingOrder = 4;
        friend.transform.rotation = transform.rotation;
        FriendPinsList.Add(friend);
    }

    //removes all the friend pins on this level icon
    public void RemoveAllFriendPins()
    {
        friendPinTransformsSet = false;
        // Reset along with the pins, so the toggle guard in AnimateFriendPins starts from zero for
        // the next set.
        friendAnimationInProgress = 0;
        if (FriendPinsList != null)
        {
            for (int i = 0; i < FriendPinsList.Count; i++)
            {
                Destroy(FriendPinsList[i].gameObject);
            }
            FriendPinsList.Clear();
        }
    }

    public bool HasRootFriendPin()
    {
        if (FriendPinsList == null)
        {
            return false;
        }
        else if (FriendPinsList.Count > 0)
        {
            return true;
        }
        return false;
    }

    IEnumerator AutoHideFriends()
    {
        yield return new WaitForSeconds(3.0f);
        // Collapses through the same toggle path after 3 s if the pins are still expanded; if a
        // tween is running at that moment, the toggle is ignored.
        if (FriendsExpanded)
        {
            OnClickFriendIconButton();
        }
    }

    void OnDestroy()
    {
        // Stops the friend-pin, auto-hide, return-to-parent and unlock coroutines that may still
        // be waiting on this icon.
        StopAllCoroutines();
    }
}
