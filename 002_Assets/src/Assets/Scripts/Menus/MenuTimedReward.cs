/*
 * Runs the timed treasure chest menu. It decides whether a free chest can be opened, lets the
 * player pick a chest, animates the pick and grants a random unlocked booster. The static fields
 * timeCanReceiveReward and hasReceivedCachedTime cache the server's wait time. This lets OnShow
 * and the countdown skip the server request while that wait is still running. Control goes from
 * OnShow to CheckCanOpenWithServer, then either to the UpdateTimer countdown or to
 * ShowMultipleChoiceChests. A chest click then runs AnimateSelectedChestToCenter, then
 * SwitchAnimatedChestToActual (invoked by iTween when scaling ends), ShowTreasureChest and
 * OpenChestAndGiveReward. When the countdown reaches zero it calls CheckCanOpenWithServer again.
 */
using System;
using System.Collections;
using UnityEngine;
using TorriRo;

public class MenuTimedReward : BaseSubMenu
{
    /// <summary>
    /// Chest buttons. ShowMultipleChoiceChests hooks clicks on the first six by fixed index, so the
    /// array needs at least six entries.
    /// </summary>
    [SerializeField]
    TreasureChestPieces[] chestsObjects;
    [SerializeField]
    AVtk2dButton closeButton;
    [SerializeField]
    AVtk2dButton claimButton;
    [SerializeField]
    AVtk2dButton LoginButton;
    [SerializeField]
    GameObject GiveRewardObject;
    [SerializeField]
    AnimationParent availabilitySprite;
    [SerializeField]
    AnimationParent chestTop;
    [SerializeField]
    AnimationParent chestBottom;
    [SerializeField]
    GameObject radial;
    [SerializeField]
    tk2dSprite rewardSprite;
    [SerializeField]
    tk2dTextMesh upperText;
    [SerializeField]
    tk2dTextMesh lowerText;

    /// <summary>
    /// Countdown value shown by UpdateTimer, reduced by one second on each tick.
    /// </summary>
    TimeSpan timeSpanRemaining;
    /// <summary>
    /// Index into chestsObjects of the chest the player picked. The animation, swap and reward
    /// steps all read it.
    /// </summary>
    int chestIndexSelected;
    /// <summary>
    /// Makes sure the lower text is moved up only once per instance, however often the countdown
    /// view is shown.
    /// </summary>
    bool lowerTextRaised;

    /// <summary>
    /// Shared by all instances. Holds the local time when a chest becomes available, and is valid
    /// only while hasReceivedCachedTime is true.
    /// </summary>
    static DateTime timeCanReceiveReward;
    static bool hasReceivedCachedTime = false;

    /// <summary>
    /// Caches a server wait given in seconds. For example, 90 sets the available time to now plus 1
    /// minute 30 seconds, and 0 sets it to now. A negative value leaves the cache unchanged.
    /// </summary>
    public static void ReceivedCanOpenUpdate(int time)
    {
        if (time > 0)
        {
            hasReceivedCachedTime = true;
            TimeSpan wait = new TimeSpan(0, 0, time);
            timeCanReceiveReward = DateTime.Now + wait;
        }
        else if (time == 0)
        {
            hasReceivedCachedTime = true;
            timeCanReceiveReward = DateTime.Now;
        }
    }

    // Returns zero if the server hasn't informed us yet
    public static TimeSpan GetTimeUntilChestCanBeOpened()
    {
        // Returns zero both when nothing is cached and when the cached time has already passed.
        if (!hasReceivedCachedTime || DateTime.Now > timeCanReceiveReward)
        {
            return TimeSpan.Zero;
        }
        else
        {
            return timeCanReceiveReward - DateTime.Now;
        }
    }

    public override void OnInitialize()
    {
        // Close and claim behave the same way: both play the press sound and close the sub-menu.
        closeButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            CloseSubMenu();
        };

        claimButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            CloseSubMenu();
        };

        LoginButton.UIItem.OnClick += LoginToFacebook;
    }

    public override void OnShow(BaseMenu parent, float delay, System.Action onShowAction = null)
    {
        base.OnShow(parent, delay, onShowAction);

        // Resets the view to locked, idle chests with no claim or login button before deciding
        // which state to show.
        claimButton.gameObject.SetActive(false);
        LoginButton.gameObject.SetActive(false);
        for (int i = 0; i < chestsObjects.Length; ++i)
        {
            chestsObjects[i].ChestPadlock.gameObject.SetActive(true);
            chestsObjects[i].Particles.Stop();
            chestsObjects[i].Pulse.enabled = false;
        }

        // Logged-out players get the waiting view, which in that case shows the Facebook prompt
        // and the login button.
        if (!ServerInterface.IsLoggedIn())
        {
            ShowWaitingTreasureChest();
        }
        else
        {
            CheckCanOpenWithServer();
        }
    }

    void LoginToFacebook()
    {
        // Only a successful login continues to the server check. On failure the menu stays on the
        // login prompt.
        GameData.LoginFacebookUser((success) =>
        {
            if (success)
            {
                Singleton<Analytics>.Instance.RecordFacebookLogin("Map/TimedReward");

                CheckCanOpenWithServer();
            }
        });
    }

    void CheckCanOpenWithServer()
    {
        // A cached time still in the future is shown at once without contacting the server. An
        // expired one is cleared so that the server is asked again.
        if (hasReceivedCachedTime)
        {
            if (timeCanReceiveReward > DateTime.Now)
            {
                ShowUnavailableTreasureChest(timeCanReceiveReward - DateTime.Now);
                return;
            }
            else
            {
                // Clear the cache to request another check from server
                hasReceivedCachedTime = false;
            }
        }

        ShowWaitingTreasureChest();

        // The waiting view stays up while the request runs. A result of zero or less offers the
        // chests without caching anything; a positive result is cached and counted down.
        Singleton<ServerInterface>.Instance.CheckCanOpenTreasureChest((timeRemaing) =>
        {
            if (timeRemaing <= 0)
            {
                // Display choice of 6 chests
                ShowMultipleChoiceChests();
            }
            else
            {
                hasReceivedCachedTime = true;
                TimeSpan wait = new TimeSpan(0, 0, timeRemaing);
                timeCanReceiveReward = DateTime.Now + wait;
                ShowUnavailableTreasureChest(wait);
            }
        });
    }

    /// <summary>
    /// Has two layouts. Logged in, it shows the digging message with please-wait text. Logged out,
    /// it shows only the Facebook-required message plus the login button.
    /// </summary>
    void ShowWaitingTreasureChest()
    {
        upperText.gameObject.SetActive(true);
        if (ServerInterface.IsLoggedIn())
        {
            lowerText.gameObject.SetActive(true);
            upperText.text = Language.Translate("Rewards.TimedPrizeDiggingUpLoot");
            lowerText.text = Language.Translate("Rewards.PleaseWait");
            LoginButton.gameObject.SetActive(false);
        }
        else
        {
            upperText.text = Language.Translate("Network.FacebookRequired");
            lowerText.gameObject.SetActive(false);
            LoginButton.gameObject.SetActive(true);
        }
        radial.SetActive(false);
    }

    void ShowUnavailableTreasureChest(TimeSpan t)
    {
        timeSpanRemaining = t;
        upperText.gameObject.SetActive(false);
        lowerText.gameObject.SetActive(true);
        LoginButton.gameObject.SetActive(false);
        // This untranslated text is replaced with formatted hours, minutes and seconds on
        // UpdateTimer's first pass, which runs as soon as the coroutine starts.
        lowerText.text = Language.Translate("Rewards.ComeBack");
        if (!lowerTextRaised)
            lowerText.transform.Translate(new Vector3(0f, 0.27f, 0f));
        lowerTextRaised = true;
        radial.SetActive(false);

        for (int i = 0; i < chestsObjects.Length; ++i)
        {
            chestsObjects[i].ChestPadlock.gameObject.SetActive(true);
            chestsObjects[i].Particles.Stop();
            chestsObjects[i].Pulse.enabled = false;
        }
        StopCoroutine(UpdateTimer());
        // Starts the countdown, which re-checks with the server when it reaches zero.
        StartCoroutine(UpdateTimer());
    }

    void ShowMultipleChoiceChests()
    {
        GiveRewardObject.gameObject.SetActive(false);
        upperText.gameObject.SetActive(false);
        lowerText.gameObject.SetActive(true);
        LoginButton.gameObject.SetActive(false);
        lowerText.text = Language.Translate("Rewards.ChooseAChest");

        // Disable padlock on each and hook up clicked buttons
        int index = 0;
        // Visually unlocks every chest with particles and pulse on, then wires the first six
        // chests to their fixed-index handlers.
        for (int i = 0; i < chestsObjects.Length; ++i)
        {
            chestsObjects[i].ChestPadlock.gameObject.SetActive(false);
            chestsObjects[i].Particles.Play();
            chestsObjects[i].Pulse.enabled = true;
        }
        chestsObjects[index++].UIItem.OnClick += OnClickedDidOpenChestOne;
        chestsObjects[index++].UIItem.OnClick += OnClickedDidOpenChestTwo;
        chestsObjects[index++].UIItem.OnClick += OnClickedDidOpenChestThree;
        chestsObjects[index++].UIItem.OnClick += OnClickedDidOpenChestFour;
        chestsObjects[index++].UIItem.OnClick += OnClickedDidOpenChestFive;
        chestsObjects[index++].UIItem.OnClick += OnClickedDidOpenChestSix;
    }

    /// <summary>
    /// Each wrapper passes its fixed chest index, 0 to 5, to OnClickedDidOpenChest.
    /// </summary>
    void OnClickedDidOpenChestOne() { OnClickedDidOpenChest(0); }
    void OnClickedDidOpenChestTwo() { OnClickedDidOpenChest(1); }
    void OnClickedDidOpenChestThree() { OnClickedDidOpenChest(2); }
    void OnClickedDidOpenChestFour() { OnClickedDidOpenChest(3); }
    void OnClickedDidOpenChestFive() { OnClickedDidOpenChest(4); }
    void OnClickedDidOpenChestSix() { OnClickedDidOpenChest(5); }
    void OnClickedDidOpenChest(int index)
    {
        // Once a chest is chosen, canClick is cleared on every chest, so later clicks on any chest
        // do nothing.
        if (chestsObjects[index].canClick)
        {
            chestIndexSelected = index;
            AnimateSelectedChestToCenter();
        }
    }

    void AnimateSelectedChestToCenter()
    {
        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.DailyChestZoom);

        const float TIME = 0.5f;
        // Every chest loses clickability, pulse and particle emission. Each chest has its own try
        // block, so an exception on one chest does not skip the fades for the rest.
        for (int i = 0; i < chestsObjects.Length; ++i)
        {
            try
            {
                chestsObjects[i].canClick = false;
                chestsObjects[i].Pulse.enabled = false;
                chestsObjects[i].Particles.enableEmission = false;
            }
            catch (Exception e)
            {
                AVDebug.LogError("Error: " + e.Message);
            }

            // Chests that were not chosen fade their four pieces to transparent over TIME seconds.
            if (i != chestIndexSelected)
            {
                AViTween.FadeTo(chestsObjects[i].ChestTop.gameObject, 0.0f, TIME, 0.0f, null, iTween.LoopType.none, iTween.EaseType.easeOutExpo);
                AViTween.FadeTo(chestsObjects[i].ChestBottom.gameObject, 0.0f, TIME, 0.0f, null, iTween.LoopType.none, iTween.EaseType.easeOutExpo);
                AViTween.FadeTo(chestsObjects[i].ChestBack.gameObject, 0.0f, TIME, 0.0f, null, iTween.LoopType.none, iTween.EaseType.easeOutExpo);
                AViTween.FadeTo(chestsObjects[i].ChestPadlock.gameObject, 0.0f, TIME, 0.0f, null, iTween.LoopType.none, iTween.EaseType.easeOutExpo);
            }
        }

        // Moves the chosen chest to the reward object's x and y while keeping its own z.
        iTween.MoveTo(chestsObjects[chestIndexSelected].gameObject, iTween.Hash("time", TIME, "position", new Vector3(GiveRewardObject.transform.position.x, GiveRewardObject.transform.position.y, chestsObjects[chestIndexSelected].transform.position.z), "easetype", iTween.EaseType.easeInOutSine));
        // When scaling finishes, iTween calls SwitchAnimatedChestToActual by name on this object,
        // so renaming that method silently breaks the sequence.
        iTween.ScaleTo(chestsObjects[chestIndexSelected].gameObject, iTween.Hash("time", TIME, "scale", GiveRewardObject.transform.localScale, "easetype", iTween.EaseType.easeInOutSine, "oncompletetarget", gameObject, "oncomplete", "SwitchAnimatedChestToActual"));
    }

    void SwitchAnimatedChestToActual()
    {
        // Hides every other chest. On the chosen chest it hides top, bottom and padlock, leaving
        // only ChestBack, which OpenChestAndGiveReward then fades out.
        for (int i = 0; i < chestsObjects.Length; ++i)
        {
            if (i != chestIndexSelected)
            {
                chestsObjects[i].gameObject.SetActive(false);
            }
            else
            {
                chestsObjects[i].ChestTop.gameObject.SetActive(false);
                chestsObjects[i].ChestBottom.gameObject.SetActive(false);
                chestsObjects[i].ChestPadlock.gameObject.SetActive(false);
            }
        }
        ShowTreasureChest();
    }

    void ShowTreasureChest()
    {
        GiveRewardObject.gameObject.SetActive(true);
        upperText.gameObject.SetActive(false);
        lowerText.gameObject.SetActive(false);
        radial.SetActive(false);

        // The reward coroutine and the server open request start together, and the coroutine does
        // not wait for the server.
        StartCoroutine(OpenChestAndGiveReward());
        Singleton<ServerInterface>.Instance.OpenTreasureChest();

        // Clear the cache because we clearly can't collect another chest now
        hasReceivedCachedTime = false;
    }

    /// <summary>
    /// Timeline: the open sounds play, then after 0.2 s the chest back starts a 1.5 s fade while
    /// the reward is granted and the pieces pop off. After 1.0 s the reward is shown, and after 0.3
    /// s more the radial appears. The booster is granted before it is displayed.
    /// </summary>
    IEnumerator OpenChestAndGiveReward()
    {
        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.DailyChestOpened);
        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.DailyChestPop);

        yield return new WaitForSeconds(0.2f);

        AViTween.FadeTo(chestsObjects[chestIndexSelected].ChestBack.gameObject, 0.0f, 1.5f, 0.0f, null, iTween.LoopType.none, iTween.EaseType.easeOutExpo);

        string frameName = string.Empty;
        string rewardName = string.Empty;
        // Picks only from unlocked boosters. With none unlocked, the fallback index 0 is still
        // granted.
        int rewardIndex = GetRandomBoosterRewardIndex();
        ProcessReward(rewardIndex, ref frameName, ref rewardName, true);
        RemoveChestPieces();

        yield return new WaitForSeconds(1.0f);

        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.MenuSlideIn);
        ShowRewardSprite(frameName, rewardName);

        yield return new WaitForSeconds(0.3f);

        ShowRadial();
    }

    void RemoveChestPieces()
    {
        // All three pieces use the same rise and speeds, so they fly off together.
        float riseByValue = 3.0f;
        float xSpeed = 6.0f;
        float ySpeed = 7.0f;
        SharedAnimations.PopOff(chestTop.gameObject, chestTop.sprite.gameObject, chestTop.gameObject, chestTop.gameObject, chestTop.sprite, null, 2.0f, 0.0f, -1.0f, riseByValue, xSpeed, ySpeed);
        SharedAnimations.PopOff(chestBottom.gameObject, chestBottom.sprite.gameObject, chestBottom.gameObject, chestBottom.gameObject, chestBottom.sprite, null, 2.0f, 0.0f, -1.0f, riseByValue, xSpeed, ySpeed);
        SharedAnimations.PopOff(availabilitySprite.gameObject, availabilitySprite.sprite.gameObject, availabilitySprite.gameObject, availabilitySprite.gameObject, availabilitySprite.sprite, null, 2.0f, 0.0f, -1.0f, riseByValue, xSpeed, ySpeed);
    }

    /// <summary>
    /// Maps a reward index to its large frame name and translated title: indices 0 to 3 are
    /// pre-level boosters and 4 to 8 are in-level ones. When giveReward is false, only the names
    /// are filled. Any other index leaves both ref strings unchanged and grants nothing.
    /// </summary>
    public static void ProcessReward(int rewardIndex, ref string frameName, ref string rewardName, bool giveReward)
    {
        switch (rewardIndex)
        {
            case 0:
                frameName = "prelevel-booster-rainbow-large";
                rewardName = Language.Translate("Boosters.ColourRemoverPurchaseTitle");
                if (giveReward)
                {
                    Singleton<GameData>.Instance.AddPreLevelBooster(ePreLevelBoostType.ColourRemover, 1);
                }
                break;

            case 1:
                frameName = "prelevel-booster-special-large";
                rewardName = Language.Translate("Boosters.LineRemoverPurchaseTitle");
                if (giveReward)
                {
                    Singleton<GameData>.Instance.AddPreLevelBooster(ePreLevelBoostType.LineRemover, 1);
                }
                break;

            case 2:
                frameName = "prelevel-booster-plusfive-large";
                rewardName = Language.Translate("Boosters.ExtraMovesPurchaseTitle");
                if (giveReward)
                {
                    Singleton<GameData>.Instance.AddPreLevelBooster(ePreLevelBoostType.ExtraMoves, 1);
                }
                break;

            case 3:
                frameName = "prelevel-booster-timer-large";
                rewardName = Language.Translate("Boosters.ExtraTimePurchaseTitle");
                if (giveReward)
                {
                    Singleton<GameData>.Instance.AddPreLevelBooster(ePreLevelBoostType.ExtraTime, 1);
                }
                break;

            case 4:
                frameName = "booster-shovel-large";
                rewardName = Language.Translate("Boosters.ShovelPurchaseTitle");
                if (giveReward)
                {
                    Singleton<GameData>.Instance.AddInLevelBooster(eInLevelBoostType.RemoveSingleShell, 1);
                }
                break;

            case 5:
                frameName = "booster-octopus-large";
                rewardName = Language.Translate("Boosters.SquidPurchaseTitle");
                if (giveReward)
                {
                    Singleton<GameData>.Instance.AddInLevelBooster(eInLevelBoostType.RemoveRow, 1);
                }
                break;

            case 6:
                frameName = "booster-jellyfish-large";
                rewardName = Language.Translate("Boosters.JellyfishPurchaseTitle");
                if (giveReward)
                {
                    Singleton<GameData>.Instance.AddInLevelBooster(eInLevelBoostType.RemoveColumn, 1);
                }
                break;

            case 7:
                frameName = "booster-whale-large";
                rewardName = Language.Translate("Boosters.WhalePurchaseTitle");
                if (giveReward)
                {
                    Singleton<GameData>.Instance.AddInLevelBooster(eInLevelBoostType.RemoveSquare, 1);
                }
                break;

            case 8:
                frameName = "booster-beachball-large";
                rewardName = Language.Translate("Boosters.BeachBallTitle");
                if (giveReward)
                {
                    Singleton<GameData>.Instance.AddInLevelBooster(eInLevelBoostType.RemoveColor, 1);
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Uses the same index mapping as ProcessReward, but with the small frame names and without
    /// granting anything. Unknown indices leave the strings unchanged.
    /// </summary>
    public static void GetSmallSpriteNameForType(int rewardIndex, ref string frameName, ref string rewardName)
    {
        switch (rewardIndex)
        {
            case 0:
                frameName = "prelevel-booster-rainbow-small";
                rewardName = Language.Translate("Boosters.ColourRemoverPurchaseTitle");
                break;

            case 1:
                frameName = "prelevel-booster-special-small";
                rewardName = Language.Translate("Boosters.LineRemoverPurchaseTitle");
                break;

            case 2:
                frameName = "prelevel-booster-plusfive-small";
                rewardName = Language.Translate("Boosters.ExtraMovesPurchaseTitle");
                break;

            case 3:
                frameName = "prelevel-booster-timer-small";
                rewardName = Language.Translate("Boosters.ExtraTimePurchaseTitle");
                break;

            case 4:
                frameName = "bottom-bar-booster-shovel";
                rewardName = Language.Translate("Boosters.ShovelPurchaseTitle");
                break;

            case 5:
                frameName = "bottom-bar-booster-squid";
                rewardName = Language.Translate("Boosters.SquidPurchaseTitle");
                break;

            case 6:
                frameName = "bottom-bar-booster-jellyfish";
                rewardName = Language.Translate("Boosters.JellyfishPurchaseTitle");
                break;

            case 7:
                frameName = "bottom-bar-booster-whale";
                rewardName = Language.Translate("Boosters.WhalePurchaseTitle");
                break;

            case 8:
                frameName = "bottom-bar-booster-beachball";
                rewardName = Language.Translate("Boosters.BeachBallTitle");
                break;

            default:
                break;
        }
    }

    // Just ez claps out a random index that should be either a pre or in level booster index
    public static int GetRandomBoosterRewardIndex()
    {
        // Collects reward indices for unlocked boosters: pre-level type i becomes i and in-level
        // type i becomes i + 4. For example, pre-level 0 and 2 plus in-level 1 unlocked give [0,
        // 2, 5], and Range(0, 3) picks one of those three with equal chance.
        System.Collections.Generic.List<int> unlockedBoosters = new System.Collections.Generic.List<int>();

        for (int i = 0; i < 4; ++i)
        {
            if (Singleton<GameData>.Instance.IsPreLevelBoosterUnlocked((ePreLevelBoostType)i))
            {
                unlockedBoosters.Add(i);
            }
        }

        for (int i = 0; i < 5; ++i)
        {
            if (Singleton<GameData>.Instance.IsInLevelBoosterUnlocked((eInLevelBoostType)i))
            {
                unlockedBoosters.Add(i + 4);
            }
        }

        // An empty list logs an error and returns 0, which ProcessReward treats as the colour
        // remover.
        if (unlockedBoosters.Count == 0)
        {
            AVDebug.LogError("No boosters are unlocked yet! Cannot find random index");
            return 0;
        }

        return unlockedBoosters[UnityEngine.Random.Range(0, unlockedBoosters.Count)];
    }

    void ShowRewardSprite(string frameName, string rewardName)
    {
        // An empty frame name, as left by an unknown index, shows nothing and no claim button.
        // Otherwise the parent must be a MenuMap, or the cast below throws.
        if (!string.IsNullOrEmpty(frameName))
        {
            AVtk2dSprite.SetSpriteWithMatchedSize(ref rewardSprite, frameName);
            rewardSprite.gameObject.SetActive(true);
            upperText.gameObject.SetActive(true);
            lowerText.gameObject.SetActive(false);
            // The translated string receives the reward title as its first argument.
            upperText.text = string.Format(Language.Translate("Rewards.ReceivedBoost"), rewardName);
            claimButton.gameObject.SetActive(true);
            SharedAnimations.SpawnIn(rewardSprite.gameObject, 1.0f);

            ((MenuMap)parentMenu).TimedRewardWasGivenRecently();
        }
    }

    void ShowRadial()
    {
        radial.SetActive(true);
        SharedAnimations.SpawnIn(radial, 1.0f);
    }

    /// <summary>
    /// Each pass shows the remaining time as two-digit hours, minutes and seconds, waits one
    /// second, then subtracts one second. For example, starting at 2 s it shows 02, 01 and then 00
    /// seconds, and re-checks with the server one second after showing zero.
    /// </summary>
    IEnumerator UpdateTimer()
    {
        bool stop = false;
        while (!stop)
        {
            string hours = string.Format("{0:00}", timeSpanRemaining.Hours);
            string minutes = string.Format("{0:00}", timeSpanRemaining.Minutes);
            string seconds = string.Format("{0:00}", timeSpanRemaining.Seconds);

            lowerText.text = string.Format(Language.Translate("Rewards.ComeBack"), hours, minutes, seconds);

            // Stopping is decided before the wait, so the zero value stays on screen for a full
            // second before the re-check.
            stop = timeSpanRemaining.TotalSeconds <= 0;

            yield return new WaitForSeconds(1.0f);
            timeSpanRemaining = timeSpanRemaining.Subtract(new TimeSpan(0, 0, 1));
        }

        if (stop)
        {
            CheckCanOpenWithServer();
        }
    }
}
