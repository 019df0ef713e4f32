/*
 * Keeps one player profile's game state and moves it between local preferences, a JSON save on the
 * server and Facebook leaderboard data. The state covers level progress, premium currency,
 * boosters, per-level high scores and stars, paywalled areas, local inbox messages and friend
 * progress pins. Load picks the profile key, may copy the default profile's values into a newly
 * used profile, reads everything through LoadUserPrefs and then logs in to the server, whose
 * returned save is merged by SyncSerialData. Save writes every field back under keys prefixed with
 * the current profile and, unless asked not to, uploads the JSON built by GenerateSaveDataJson.
 * Unity lifecycle callbacks save and schedule local notifications when the app is paused or quits,
 * and refresh friend scores and the inbox when it resumes.
 */
using System.Collections.Generic;
using SimpleJSON;
using TorriRo;
using System;
using UnityEngine;

/// <summary>
/// The Singleton base gives one shared instance; GameData.Instance and
/// Singleton&lt;GameData&gt;.Instance are used interchangeably below and reach the same object.
/// </summary>
public class GameData : Singleton<GameData>
{
    /// <summary>
    /// Written into the server save JSON as the "DataFormatVersion" field.
    /// </summary>
    public static float DataFormatVersion = 0.1F;
    /// <summary>
    /// Prefix used for every profile-scoped key while no account id is stored; Load,
    /// GetDefaultUserLevelProgress and SaveDefaultsProfileToNewProfileId fall back to it.
    /// </summary>
    private const string DefaultProfileKey = "default_";
    /// <summary>
    /// Tri-state cache: -1 not yet checked, 0 normal device, 1 low-end device; IsDeviceLowEnd fills
    /// it on first call.
    /// </summary>
    private static int _deviceIsLowEnd = -1;
    
    //EVENTS
    public Action InboxMessagesUpdatedHandler;
    /// <summary>
    /// Raised at the end of ReceivedFriendProgressUpdate, after the friend pins have been merged.
    /// </summary>
    public Action FriendLevelProgressUpdateHandler;
    /// <summary>
    /// Raised by AddPremiumCurrency and by a successful ConsumePremiumCurrency.
    /// </summary>
    public Action OnPremiumCurrencyValueChanged;
    /// <summary>
    /// Raised from DidLoginToFacebook; OnFacebookLogout is raised from DidLogoutOfFacebook after
    /// friend data is cleared.
    /// </summary>
    public Action OnSuccessfullFacebookLogin;
    public Action OnFacebookLogout;
    
    /// <summary>
    /// Only ResetLocalData writes this here, setting it to zero.
    /// </summary>
    public int Messages { get; protected set; }

    /// <summary>
    /// Highest unlocked level, 1-based, starting at 1. AddHighScore moves it to the completed level
    /// plus one, and SyncSerialData only ever raises it.
    /// </summary>
    public int LevelProgress { get; protected set; }

    /// <summary>
    /// AddHighScore sets this when a new level unlocks and clears it again once the final level is
    /// reached.
    /// </summary>
    public bool ShowUnlockLatestLevel;

    /// <summary>
    /// Backed by _premiumCurrency, declared further down; LoadUserPrefs defaults it to 25 when
    /// nothing is saved.
    /// </summary>
    public int PremiumCurrency 
    { 
        get
        {
            return _premiumCurrency;
        }
        protected set
        {
            _premiumCurrency = value;
        }
    }

    //-----------------CHEST-------------------
    
    public int TreasureCarrotLevel { get; protected set; }

    /// <summary>
    /// Seconds added to local UTC epoch seconds when paywall times are stamped and compared; this
    /// class never assigns it.
    /// </summary>
    public double TimeOffset;

    /// <summary>
    /// Gates local notification scheduling in HandleLeavingTheApp and push registration in
    /// CheckPushNotificationRegistration.
    /// </summary>
    public bool NotificationsEnabled { get; protected set; }
    
    /// <summary>
    /// Cleared on every focus change; nothing in this class sets it true.
    /// </summary>
    public bool IsOnline = false;
    
    /// <summary>
    /// AddHighScore sets this to the level after the one just played, capped at NumberOfLevels.
    /// </summary>
    public int AutoShowLevelOnMap = 0;
    
    /// <summary>
    /// Counts launches across all profiles: Start reads it from an unprefixed key, adds one and
    /// writes it back.
    /// </summary>
    public int AllUserSessionCount = 0;
    /// <summary>
    /// LoadUserPrefs sets this to 1 on the first run of a calendar day and otherwise to the stored
    /// count plus one.
    /// </summary>
    public int TodayUserSessionCount = 0;
    
    /// <summary>
    /// Prefix put in front of every profile-scoped preference key. It stays empty until Load runs,
    /// and Save does nothing while it is empty.
    /// </summary>
    string UserProfile = string.Empty;
    /// <summary>
    /// True only when Load fell back to DefaultProfileKey because no profile id was given or
    /// stored.
    /// </summary>
    bool isDefaultProfile = false;

    //PAYWALL
    
    int[] PaywallLevels = new int[] { 36, 51, 66, 81, 96, 111, 126, 141, 156, 171, 186, 201, 216, 231, 246, 261, 276 };
    /// <summary>
    /// Parallel to PaywallLevels by index; LoadUserPrefs and ResetLocalData reallocate it to
    /// PaywallLevels.Length.
    /// </summary>
    bool[] PaywallUnlocked = new bool[17];
    /// <summary>
    /// Parallel to PaywallLevels: epoch seconds plus TimeOffset, stamped the first time
    /// IsLevelPayWallBlocked sees that level. Zero means not stamped yet. It is reallocated like
    /// PaywallUnlocked.
    /// </summary>
    public double[] PaywallTime = new double[16];

    //-------------------COIN AWARDS-----------------

    int[] CoinRewardLevels = new int[] { 40 };
    /// <summary>
    /// Matched to CoinRewardLevels by index, so completing level 40 yields 10 coins.
    /// </summary>
    int[] CoinRewardAmounts = new int[] { 10 };

    public DateTime nextInterstitialTime = new DateTime();

    //stars
    int[] StarsForLevels = new int[GameConstants.NumberOfLevels];
    /// <summary>
    /// Running total of StarsForLevels; UpdateStarsForLevel, LoadUserPrefs and ResetLocalData keep
    /// it in step with the array.
    /// </summary>
    int m_numberOfStars = 0;

    //boosters
    int[] PreLevelBoosters = new int[4];
    /// <summary>
    /// Booster counts indexed by the booster enum cast to int; both arrays are guarded by length
    /// checks in the accessors below.
    /// </summary>
    int[] InLevelBoosters = new int[5];
    /// <summary>
    /// Level each in-level booster unlocks at, by the same index as InLevelBoosters; a booster is
    /// unlocked once LevelProgress reaches the value.
    /// </summary>
    readonly int[] InLevelBoostersUnlockLevels = { 7, 12, 23, 37, 45 };
    /// <summary>
    /// Unlock level for each pre-level booster, indexed by ePreLevelBoostType, so the first type
    /// needs level 28 and the second needs 15.
    /// </summary>
    readonly int[] PreLevelBoosterUnlockLevels = {28, 15, 10, 10};
    /// <summary>
    /// Level numbers on which the matching pre-level booster is reported locked whatever the
    /// progress; the empty lists lock nothing.
    /// </summary>
    readonly int[] colorRemoveExcptions = { 164 };
    readonly int[] extraMovesExceptions = { };
    readonly int[] extraTimeExceptions = { };
    readonly int[] lineRemoverExceptions = { };

    /// <summary>
    /// Start true on each run, so ShouldDisplaySendHelpPanel and ShouldShowAdverts each return true
    /// once and false afterwards.
    /// </summary>
    bool appJustLoadedForSendHelp = true;
    bool appJustloadedAdvertAllowAd = true;

    public bool DidFailLastLevelAttempt;

    /// <summary>
    /// Highest level whose non-tutorial story was marked seen; lastSeenStoryTutorial plays the same
    /// role for tutorial stories.
    /// </summary>
    int lastSeenStoryNonTutorial;

    int lastSeenStoryTutorial;
    public bool HasSeenGameFinishedTutorial { get; protected set; }
    
    /// <summary>
    /// MinValue makes the first ShouldRefreshMessages and ShouldRefreshFriendProgressPins checks
    /// return true.
    /// </summary>
    DateTime UserInboxRefreshTime = DateTime.MinValue;
    DateTime FriendPinUpdateTime = DateTime.MinValue;

    /// <summary>
    /// LocalInboxMessages is persisted to prefs by Save. UserInboxMessages is only cleared here, on
    /// logout.
    /// </summary>
    public List<UserAidMessage> LocalInboxMessages = new List<UserAidMessage>();
    public List<UserAidMessage> UserInboxMessages = new List<UserAidMessage>();
    /// <summary>
    /// One pin per Facebook id, merged by UpdateFriendPin and cached in prefs by Save.
    /// </summary>
    public List<FriendPinInfo> DownloadedFriendPins = new List<FriendPinInfo>();

    /// <summary>
    /// Both dictionaries are keyed by 1-based level number. A false in HighScoresSubmitted means
    /// the local best has not yet been confirmed by the server.
    /// </summary>
    Dictionary<int, int> HighScores = new Dictionary<int, int>();
    Dictionary<int, bool> HighScoresSubmitted = new Dictionary<int, bool>();
    /// <summary>
    /// Ids of friends sent a life today, reloaded or reset by GetFriendsLivesSentToToday.
    /// </summary>
    List<string> FriendsLivesSentToToday = new List<string>();

    /// <summary>
    /// Runs entry handling first (clearing notifications, loading lives, refreshing friend data),
    /// then subscribes to score-post confirmations and server merge responses, counts the session
    /// and asks for server time.
    /// </summary>
    private void Start()
    {
        HandleEnteringTheApp();
        AVNotificationManager.Prepare();

        ServerInterface.Instance.PostScoresSuccessHandler += ConfirmScoresSubmitted;
        // A merge response is applied through SyncSerialData, and the map menu, when it is the
        // current one, is told to refresh.
        ServerInterface.Instance.OnSaveDataMergeResponse += (fbId, response) => 
        {
            this.SyncSerialData(fbId, response);
            var menu = MenuManager.Instance.GetCurrentMenu() as MenuMap;
            if (menu != null)
                menu.ServerDataHasUpdated();
        };

        // Example: a stored value of 4 becomes 5 and is written back straight away.
        AllUserSessionCount = AVPrefs.GetInt("avprefs_allusersessions", 0);
        AllUserSessionCount = AllUserSessionCount + 1;
        AVPrefs.SetInt("avprefs_allusersessions", AllUserSessionCount);
        
        ServerInterface.Instance.GetServerTime();
    }
    
    /// <summary>
    /// Decides once per run from system memory in megabytes: 512 or less counts as low end, and
    /// later calls read the cached answer.
    /// </summary>
    public static bool IsDeviceLowEnd()
    {
        if (_deviceIsLowEnd == -1)
        {
            _deviceIsLowEnd = 0;
            if (SystemInfo.systemMemorySize <= 512)
                _deviceIsLowEnd = 1;
        }
        return _deviceIsLowEnd == 1;
    }

    /// <summary>
    /// Plain concatenation; with the default profile, "avprefs_pearls" becomes
    /// "default_avprefs_pearls".
    /// </summary>
    public string GetProfileKey(string key)
    {
        return UserProfile + key;
    }

    /// <summary>
    /// Reads the default profile's level progress without loading it. It uses the stored default
    /// account id if there is one, else DefaultProfileKey, and returns 1 when nothing was saved.
    /// </summary>
    public int GetDefaultUserLevelProgress()
    {
        var id = AVPrefs.GetString("avprefs_dpaid", string.Empty);
        string profile;
        if (!string.IsNullOrEmpty(id))
            profile = id;
        else
            profile = GameData.DefaultProfileKey;

        return AVPrefs.GetInt(profile + "avprefs_levelprogress", 1);
    }

    //PAYWALL FOR AREAS

    public void UnlockPayWall()
    {
        // Only the area whose paywall level equals LevelProgress exactly is unlocked; progress 51
        // unlocks index 1, while progress 52 matches nothing.
        bool foundUnlock = false;
        for (int i = 0; i < PaywallLevels.Length; i++)
        {
            if (PaywallLevels[i] == LevelProgress)
            {
                PaywallUnlocked[i] = true;
                AVPrefs.SetBool(GetProfileKey("avprefs_paywalllevels" + i), true);
                foundUnlock = true;
                break;
            }
        }

        if (foundUnlock)
        {
            AVDebug.LogWarning("New area unlocked!");
            // The friend-help counter goes back to zero so help for the next wall starts from
            // scratch. Save then persists and uploads the unlock before the map menu is told.
            AVPrefs.SetInt(GetProfileKey("avprefs_paywallhelp"), 0);
            AVPrefs.Save();
            Save();
            var menu = MenuManager.Instance.GetCurrentMenu() as MenuMap;
            if (menu != null)
                menu.UnlockPayWallLevel();
        }
        else
        {
            // When LevelProgress is not a paywall level, nothing is changed or saved.
            AVDebug.LogError("Tried to Unlock A Paywall but found no matching Paywall for level progress!");
        }
    }

    //REWARD FOR URLOCKING AN AREA
    //this returns the index of where the 'level' is in CoinRewardLevels
    //This is used to find the respective amount of coins to reward
    public int GetRewardForCompletingLevel(int level)
    {
        // Finds the level's index in CoinRewardLevels and returns the amount at that index. Level
        // 40 gives index 0 and so 10 coins; any other level gives 0.
        int returnIndex = -1;
        for (int i = 0; i < CoinRewardLevels.Length; i++)
        {
            if (CoinRewardLevels[i] == level)
            {
                returnIndex = i;
                break;
            }
        }
        
        if (returnIndex == -1)
            return 0;

        // A level found in CoinRewardLevels with no matching amount logs the array lengths and
        // yields 0.
        if (returnIndex < CoinRewardAmounts.Length)
            return CoinRewardAmounts[returnIndex];
        else
            AVDebug.LogError(string.Format("GetRewardForCompletingLevel:: Level: {0}. Index ({1}) CoinRewardLevels.Length = {2} CoinRewardAmounts.Length = {3}", level, returnIndex, CoinRewardLevels.Length, CoinRewardAmounts.Length));

        return 0;
    }

    //add an inbox message carrying any coin reward for unlocking this level

    public void GiveAnyUnlockCoinReward(int level)
    {
        // The coins are not added to currency here. They travel as a local inbox message whose
        // data is the amount as text, and are persisted with the inbox on the next Save.
        var coins = GetRewardForCompletingLevel(level);
        if (coins > 0)
        {
            Singleton<GameData>.Instance.LocalInboxMessages.Add(new UserAidMessage(UserAidMessage.LocalMessageType.LevelUnlockReward, coins.ToString()));

            if (InboxMessagesUpdatedHandler != null)
                InboxMessagesUpdatedHandler();
        }
    }
	
	public int TotalNumberOfStars{
		get{
			return m_numberOfStars;
		}
	}
	
	/// <summary>
	/// Level is 1-based, and stars only ever rise. The total grows by the difference: stored 1, new
	/// 3 adds 2 to the total, and a later 2 for the same level is ignored.
	/// </summary>
	public void UpdateStarsForLevel(int level, int stars){
		if(level < 0 || level > GameConstants.NumberOfLevels){
			AVDebug.LogError("GameData.UpdateStarsForLevel - Level number exceeds bounds! (" + level + ")");
			return;
		}
		if(stars > StarsForLevels[level-1]){
			m_numberOfStars += (stars - StarsForLevels[level-1]);
			StarsForLevels[level-1] = stars;
		}
	}
	
	/// <summary>
	/// Level number is 1-based, so level 1 reads index 0; there is no bounds check here.
	/// </summary>
	public int GetStarsForLevel(int levelNum){
		return StarsForLevels[levelNum-1];
	}

    /// <summary>
    /// Installs a one-shot login callback. On success it pins the player's own progress, passes the
    /// id and token to the server and loads the profile keyed by the Facebook user id, logging out
    /// again if that load fails. onComplete receives the load result, or false on login failure or
    /// any other response.
    /// </summary>
    public static void SetFacebookLoginHandler(Action<bool> onComplete)
    {
        AVFacebook.Instance.OnLoggedIn = null;
        AVFacebook.Instance.OnLoggedIn = (loginSuccess) =>
        {
            // Cleared inside the callback so that a later login event does not rerun this flow.
            AVFacebook.Instance.OnLoggedIn = null;

            if (loginSuccess == AVFacebook.RequestResponse.Success)
            {
                GameData.Instance.UpdateFriendPin(AVFacebook.Instance.GetCurrentUserId(), GameData.Instance.LevelProgress);
                ServerInterface.Instance.SetFacebookIdAndAccessToken(AVFacebook.Instance.GetCurrentUserId(), AVFacebook.Instance.GetAccessToken());
                Singleton<GameData>.Instance.Load(AVFacebook.Instance.GetCurrentUserId(), (loadSuccess) => 
                {
                    if (loadSuccess)
                        Singleton<GameData>.Instance.DidLoginToFacebook();
                    else
                        LogoutFacebookUser();
                    
                    if (onComplete != null)
                        onComplete(loadSuccess);
                });
            }
            else if (loginSuccess == AVFacebook.RequestResponse.Failed)
            {
                // Only an explicit failure shows the network error box; any other non-success
                // response just reports false.
                AVMsgBox.Show(Language.Translate("Network.Error"), Language.Translate("Network.SomethingWentWrong"));
                if (onComplete != null)
                    onComplete(false);
                
            }
            else
            {
                if (onComplete != null)
                    onComplete(false);
            }
        };
    }

    /// <summary>
    /// The handler is installed before Login is called so the login response has somewhere to go.
    /// </summary>
    public static void LoginFacebookUser(Action<bool> onComplete = null)
    {
        SetFacebookLoginHandler(onComplete);
        AVFacebook.Instance.Login();
    }

    /// <summary>
    /// Ends the Facebook session, clears friend data held here, then tells the server interface
    /// about the logout.
    /// </summary>
    public static void LogoutFacebookUser()
    {
        AVFacebook.Instance.LogOut();
        Singleton<GameData>.Instance.DidLogoutOfFacebook();
        ServerInterface.Instance.UserHasLoggedOutOfFacebook();
    }

    /// <summary>
    /// Subscribes to friend progress and score responses and, if the map menu is showing, lets it
    /// offer sending lives.
    /// </summary>
    public void DidLoginToFacebook()
    {
        if (OnSuccessfullFacebookLogin != null)
            OnSuccessfullFacebookLogin();
        
        AddFacebookFriendScoresHandling();
        var menu = MenuManager.Instance.GetCurrentMenu() as MenuMap;
        if (menu != null)
            menu.CheckShowSendLivesOnFacebookLogin();
    }

    /// <summary>
    /// Drops friend pins and server inbox messages, and resets both refresh times to MinValue so
    /// the next login refreshes at once.
    /// </summary>
    public void DidLogoutOfFacebook()
    {
        DownloadedFriendPins.Clear();
        UserInboxMessages.Clear();

        UserInboxRefreshTime = DateTime.MinValue;
        FriendPinUpdateTime = DateTime.MinValue;

        if (OnFacebookLogout != null)
            OnFacebookLogout();
        RemoveFacebookScoreHandlers();
    }
    
    /// <summary>
    /// Also requests scores for each newly discovered friend, and asks for every friend's scores
    /// when the last full refresh is an hour old or more.
    /// </summary>
    void AddFacebookFriendScoresHandling()
    {
        ServerInterface.Instance.GetFriendProgressHandler += ReceivedFriendProgressUpdate;
        ServerInterface.Instance.GetScoresForAllUsersHandler += DidReceiveAllFriendsScoresUpdate;
        AVFacebook.Instance.NewFriendHasBeenFound += (friendId) => 
        {
            ServerInterface.Instance.GetAllScoresForUsers(friendId);
        };
        
        if (ShouldRefreshAllFriendsScores())
            ServerInterface.Instance.GetAllScoresForUsers(AVFacebook.Instance.GetFacebookFriendIdsAsCsv());
    }

    void RemoveFacebookScoreHandlers()
    {
        ServerInterface.Instance.GetFriendProgressHandler -= ReceivedFriendProgressUpdate;
        ServerInterface.Instance.GetScoresForAllUsersHandler -= DidReceiveAllFriendsScoresUpdate;
        // Assigning null removes every subscriber, including the anonymous lambda added above,
        // which -= could not remove.
        AVFacebook.Instance.NewFriendHasBeenFound = null;
    }

    /// <summary>
    /// Expects a JSON array of objects with friend id "fId" and level "l" as a string; int.Parse
    /// throws on non-numeric text. Entries with level 0 or less, or an empty id, are skipped.
    /// </summary>
    public void ReceivedFriendProgressUpdate(ServerInterface.pJSON jsonNode)
    {
        JSONArray arrayOfFriends = (JSONArray)jsonNode.json;
        
        for (int i = 0; i < arrayOfFriends.Count; i++)
        {
            JSONNode currentFriend = arrayOfFriends[i];
            string friendId = (string)currentFriend["fId"];
            int levelProgress = int.Parse((string)currentFriend["l"]);
            if (levelProgress > 0 && !string.IsNullOrEmpty(friendId))
            {
                Singleton<GameData>.Instance.UpdateFriendPin(friendId, levelProgress);
            }
        }
        
        Singleton<GameData>.Instance.SetFriendProgressPinsRefreshed();

        if (FriendLevelProgressUpdateHandler != null)
            FriendLevelProgressUpdateHandler();
    }

    /// <summary>
    /// Expects a JSON object keyed by user id, each value an array of {"l": level, "s": score}; a
    /// non-object response is ignored. The player's own entry is reconciled with local scores
    /// first.
    /// </summary>
    public void DidReceiveAllFriendsScoresUpdate(ServerInterface.pJSON jsonObject)
    {
        JSONClass response = jsonObject.json.AsObject;
        if (response == null)
        {
            return;
        }

        foreach (KeyValuePair<string, JSONNode> keyValues in response)
        {
            string id = keyValues.Key;
            JSONArray scores = keyValues.Value.AsArray;

            if (id == AVFacebook.Instance.GetCurrentUserId())
                CheckLocalUserHighScoresAgainstLocal(scores);

            for (int i = 0; i < scores.Count; i++)
            {
                JSONNode score = scores[i];
                // Entries without a level are skipped. Each remaining score, the player's own
                // included, is handed to the Facebook friend score list.
                if (!string.IsNullOrEmpty(score["l"]))
                {
                    int level = score["l"].AsInt;
                    int levelScore = score["s"].AsInt;
                    AVFacebook.Instance.AddFriendScore(id, level.ToString(), levelScore);
                }
            }
        }
        
        Singleton<GameData>.Instance.SetRefreshedAllFriendsScores();
    }

    /// <summary>
    /// Reconciles the player's leaderboard entries with local bests. Local 1200 against server 900
    /// marks the level unsubmitted so SubmitUnsyncedScores reposts 1200; server 900 against local
    /// 600 adopts 900 as already submitted. Equal scores change nothing.
    /// </summary>
    void CheckLocalUserHighScoresAgainstLocal(JSONArray array)
    {
        //update in case local scores were higher than lb
        for (int i = 0; i < array.Count; i++)
        {
            JSONNode score = array[i];
            if (!string.IsNullOrEmpty(score["l"]))
            {
                int level = score["l"].AsInt;
                int levelScore = score["s"].AsInt;
                int localScore = GetHighScore(level);
                if (localScore > levelScore)
                {
                    HighScoresSubmitted[level] = false; 
                    AVFacebook.Instance.AddLocalUserScore(level.ToString(), localScore);
                }
                else if (localScore < levelScore)
                {
                    HighScores[level] = levelScore;
                    HighScoresSubmitted[level] = true;
                    AVFacebook.Instance.AddLocalUserScore(level.ToString(), levelScore);
                }
            }
        }
        
        Singleton<GameData>.Instance.SubmitUnsyncedScores();
    }

    /// <summary>
    /// Quitting goes through the same save and notification scheduling as pausing.
    /// </summary>
    void OnApplicationQuit()
    {
        HandleLeavingTheApp();
    }

    /// <summary>
    /// Any focus change clears IsOnline; regaining focus requests the server time again.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        IsOnline = false;
        if (focus)
        {
            ServerInterface.Instance.GetServerTime();
        }
    }

    /// <summary>
    /// Pausing saves and schedules notifications; resuming clears them and refreshes friend data.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            HandleLeavingTheApp();
        }
        else
        {
            HandleEnteringTheApp();
        }
    }

    /// <summary>
    /// Saving comes first, so state is persisted even when notifications are disabled. The rest
    /// schedules lives, chest, reminder and paywall notifications to fire while the app is away.
    /// </summary>
    void HandleLeavingTheApp()
    {
        Save();
        
        if (NotificationsEnabled)
        {

            Singleton<LivesHandler>.Instance.HandleLeavingTheApp();
            // The chest notice needs the chest unlock level and a server login. Zero time
            // remaining means the chest is already openable, so the notice is pushed one hour out
            // instead.
            if (LevelProgress >= GameConstants.GameDefaults.SkullTimedRewardBonusLevelUnlock && ServerInterface.IsLoggedIn())
            {
                TimeSpan timeSpan = MenuTimedReward.GetTimeUntilChestCanBeOpened();
                if (timeSpan.TotalSeconds == 0)
                    timeSpan = new TimeSpan(1, 0, 0);

                AVNotificationManager.ScheduleLocalNotification("Tropical Trip", Language.Translate("Notifications.TimedChest"), (long) timeSpan.TotalSeconds, 2);
            }

            // Reminders fire at days 1, 2 and 3, then twenty more every three days, at days 6
            // through 63. The first loop uses texts 0 to 2 and the second continues from text 3.
            TimeSpan day = new TimeSpan(1, 0, 0, 0);
            TimeSpan threeDays = new TimeSpan(3, 0, 0, 0);
            TimeSpan currentTime = new TimeSpan(0, 0, 0, 0);
            for (int i = 0; i < 3; i++)
            {
                currentTime = currentTime.Add(day);
                AVNotificationManager.ScheduleLocalNotification("Tropical Trip", MessageForDailyNotification(i), (long) currentTime.TotalSeconds, 3);
            }
            
            for (int i = 0; i < 20; i++)
            {
                currentTime = currentTime.Add(threeDays);
                AVNotificationManager.ScheduleLocalNotification("Tropical Trip", MessageForDailyNotification(i+3), (long) currentTime.TotalSeconds, 3);
            }

            // The unlock moment is the stamped paywall time plus 24 hours times the multiplier.
            // Stamped at T, the first wall (level 36) frees at T+86400 and later walls at
            // T+172800; only a positive remainder is scheduled.
            if (IsLatestLevelPayWallBlocked())
            {
                var timeAtWhichPayunlockis = Singleton<GameData>.Instance.GetPaywallTime(Singleton<GameData>.Instance.LevelProgress) + 24 * 3600 * Singleton<GameData>.Instance.GetPayWallTimeMultiplyer();
                var currentTimeSince1970 = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + Singleton<GameData>.Instance.TimeOffset;
                var secondsLeft = timeAtWhichPayunlockis - currentTimeSince1970;
                if (secondsLeft > 0)
                {
                    // The int cast drops fractional seconds from the remaining time.
                    TimeSpan span = new TimeSpan(0, 0,(int)secondsLeft);
                    AVNotificationManager.ScheduleLocalNotification("Tropical Trip", "New levels have unlocked. Come and play!", (long)span.TotalSeconds, 3);
                }
            }
        }
    }

    /// <summary>
    /// Cycles through four texts by day modulo 4, so 5 picks "No passport required..."; negative
    /// input falls through to the default text.
    /// </summary>
    string MessageForDailyNotification(int day)
    {
        switch (day % 4)
        {
            case 0:
            default:
                return "Wish you were here...";

            case 1:
                return "No passport required...";

            case 2:
                return "Time for fun in the sun...";

            case 3:
                return "Get away from it all...";
        }
    }

    /// <summary>
    /// Clears the notifications scheduled on leaving and reloads lives. When logged in, it
    /// refreshes friend scores at most hourly and the inbox at most every 30 seconds.
    /// </summary>
    void HandleEnteringTheApp()
    {
        CheckPushNotificationRegistration();
        
        AVNotificationManager.ClearAllLocalNotifications();
        Singleton<LivesHandler>.Instance.Load();

        if (ServerInterface.IsLoggedIn())
        {
            if (Singleton<GameData>.Instance.ShouldRefreshAllFriendsScores())
            {
                ServerInterface.Instance.GetAllScoresForUsers(AVFacebook.Instance.GetFacebookFriendIdsAsCsv());
            }

            if (Singleton<GameData>.Instance.ShouldRefreshMessages())
            {
                ServerInterface.Instance.GetMessageInbox();
            }
        }
    }

    /// <summary>
    /// With notifications on, it registers when not registered or when there is no device token.
    /// Otherwise it re-sends the token only when the stored UTC offset differs, then stores the
    /// offset the server returns.
    /// </summary>
    void CheckPushNotificationRegistration()
    {
        if (Singleton<GameData>.Instance.NotificationsEnabled)
        {
            bool isRegistered = AVNotificationManager.IsRegistered();
            string deviceToken = AVNotificationManager.GetDeviceToken();
            if (!isRegistered || string.IsNullOrEmpty(deviceToken))
            {
                AVNotificationManager.RegisterPushNotifications();
            }
            else
            {
                if (HasPushTokenOffsetChanged())
                {
                    ServerInterface.Instance.AddPushToken(deviceToken, (offset) => 
                    {
                        SetPushTokenOffset(offset);
                    });
                }
            }
        }
    }
	
	/// <summary>
	/// Backing field for PremiumCurrency.
	/// </summary>
	int _premiumCurrency;
	/// <summary>
	/// Records an analytics purchase with the menu stack, the current grid level (0 when no grid is
	/// active) and the displayed pre-level, then adds the amount, saves and notifies listeners.
	/// </summary>
	public void AddPremiumCurrency(int toAdd)
	{
        var currentMenu = MenuManager.Instance.GetCurrentMenu().GetMenuStackAsString();
        int gridPosition = 0;
        if (GridManager.HasInstance() && GridManager.Instance.CurrentLevel > 0)
            gridPosition = GridManager.Instance.CurrentLevel;
        
        Singleton<Analytics>.Instance.RecordGoldBought(currentMenu, gridPosition, MenuPreLevel.LevelDisplayed(), toAdd);
		PremiumCurrency += toAdd;
		Save();
        
        if (OnPremiumCurrencyValueChanged != null)
            OnPremiumCurrencyValueChanged();
	}
	
	/// <summary>
	/// Returns false and leaves the balance untouched when the player cannot afford the cost. On
	/// success there is no Save call here, so the new balance is persisted by the next Save.
	/// </summary>
	public bool ConsumePremiumCurrency(int amount)
	{
        if (!CanAffordPremiumCurrency(amount))
			return false;
		
        PremiumCurrency -= amount;
		
        if (OnPremiumCurrencyValueChanged != null)
            OnPremiumCurrencyValueChanged();
		
        return true;
	}
	
	/// <summary>
	/// An exact balance is enough: 10 against a cost of 10 returns true.
	/// </summary>
	public bool CanAffordPremiumCurrency(int amount)
	{
        return PremiumCurrency >= amount;
	}
	
	/// <summary>
	/// The index is checked against PreLevelBoosters.Length. A level-specific exception reports the
	/// booster locked; otherwise it unlocks once LevelProgress reaches its unlock level, for
	/// example 28 for index 0.
	/// </summary>
	public bool IsPreLevelBoosterUnlocked(ePreLevelBoostType typeIndex)
	{
		int index = (int)typeIndex;
		if(index < 0 || index >= PreLevelBoosters.Length)
		{
			AVDebug.LogError("PreLevel Booster index is out of bounds! Attempted index " + index + " but length is " + PreLevelBoosters.Length);
			return false;
		}
		
		bool isSpecialUnlockCase = SpecialPreBoosterUnlockedRules(typeIndex);
		
		if(isSpecialUnlockCase)
        {
		    return false;
		}
		else
        {
		    return PreLevelBoosterUnlockLevels[index] <= LevelProgress;
		}
	}
	
	/// <summary>
	/// Takes the level number from the current pre-level icon, or -1 when there is none, so no
	/// exception matches then. Only the colour remover has an entry, level 164.
	/// </summary>
	bool SpecialPreBoosterUnlockedRules(ePreLevelBoostType type)
	{
	    int levelNum = -1;
        //find out currenet level num
		if(MenuPreLevel.CurrentLevelIcon != null)
		{
			levelNum = MenuPreLevel.CurrentLevelIcon.LevelNumber;
		}
		
		//BOOSTER Color Remover
		if(type == ePreLevelBoostType.ColourRemover)
		{
			for (int i = 0; i < colorRemoveExcptions.Length; i++) 
			{
				if(levelNum == colorRemoveExcptions[i])
					return true;
			}
		}
		
		//BOOSTER Extra Moves
		if(type == ePreLevelBoostType.ExtraMoves)
		{
			for (int i = 0; i < extraMovesExceptions.Length; i++) 
			{
				if(levelNum == extraMovesExceptions[i])
					return true;
			}
		}
		
		//BOOSTER Extra Time
		if(type == ePreLevelBoostType.ExtraTime)
		{
			for (int i = 0; i < extraTimeExceptions.Length; i++) 
			{
				if(levelNum == extraTimeExceptions[i])
					return true;
			}
		}
		
		//BOOSTER Line Remover
		if(type == ePreLevelBoostType.LineRemover)
		{
			for (int i = 0; i < lineRemoverExceptions.Length; i++) 
			{
				if(levelNum == lineRemoverExceptions[i])
					return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Gives the unlock level for the booster type, or 0 after logging when the index is out of
	/// range.
	/// </summary>
	public int GetPreLevelBoosterUnlockLevel(ePreLevelBoostType typeIndex){
		int index = (int)typeIndex;
		if(index < 0 || index >= PreLevelBoosters.Length)
		{
			AVDebug.LogError("PreLevel Booster index is out of bounds! Attempted index " + index + " but length is " + PreLevelBoosters.Length);
			return 0;
		}
		return PreLevelBoosterUnlockLevels[index];
	}
	
	public int GetPreLevelBooster(ePreLevelBoostType typeIndex)
	{
		int index = (int)typeIndex;
		if(index < 0 || index >= PreLevelBoosters.Length)
		{
			AVDebug.LogError("PreLevel Booster index is out of bounds! Attempted index " + index + " but length is " + PreLevelBoosters.Length);
			return 0;
		}
		return PreLevelBoosters[index];
	}
	
	/// <summary>
	/// Counts are not clamped, so a negative value lowers the count and can take it below zero.
	/// </summary>
	public void AddPreLevelBooster(ePreLevelBoostType typeIndex, int value)
	{
		int index = (int)typeIndex;
		if(index < 0 || index >= PreLevelBoosters.Length)
		{
			AVDebug.LogError("PreLevel Booster index is out of bounds! Attempted index " + index + " but length is " + PreLevelBoosters.Length);
			return;
		}
        PreLevelBoosters[index] += value;
	}
	
	/// <summary>
	/// Subtracts one through AddPreLevelBooster; it does not check the count first.
	/// </summary>
	public void ConsumePreLevelBooster(ePreLevelBoostType index)
	{
		AddPreLevelBooster(index, -1);
	}
	
	/// <summary>
	/// Unlocked once LevelProgress reaches the matching entry, so index 2 needs level 23.
	/// </summary>
	public bool IsInLevelBoosterUnlocked(eInLevelBoostType typeIndex)
	{
		int index = (int)typeIndex;
		if(index < 0 || index >= InLevelBoosters.Length)
		{
			AVDebug.LogError("PreLevel Booster index is out of bounds! Attempted index " + index + " but length is " + InLevelBoosters.Length);
			return false;
		}
		
		return InLevelBoostersUnlockLevels[index] <= LevelProgress;
	}
	
	public int GetInLevelBoosterUnlockLevel(eInLevelBoostType typeIndex){
		int index = (int)typeIndex;
		if(index < 0 || index >= InLevelBoosters.Length)
		{
			AVDebug.LogError("PreLevel Booster index is out of bounds! Attempted index " + index + " but length is " + InLevelBoosters.Length);
			return 0;
		}
		return InLevelBoostersUnlockLevels[index];
	}
	
	public int GetInLevelBooster(eInLevelBoostType typeIndex)
	{
		int index = (int)typeIndex;
		if(index < 0 || index >= InLevelBoosters.Length)
		{
			AVDebug.LogError("PreLevel Booster index is out of bounds! Attempted index " + index + " but length is " + InLevelBoosters.Length);
			return 0;
		}
		return InLevelBoosters[index];
	}
	
	public void AddInLevelBooster(eInLevelBoostType typeIndex, int value)
	{
		int index = (int)typeIndex;
		if(index < 0 || index >= InLevelBoosters.Length)
		{
			AVDebug.LogError("PreLevel Booster index is out of bounds! Attempted index " + index + " but length is " + InLevelBoosters.Length);
			return;
		}
        InLevelBoosters[index] += value;
	}
	
	/// <summary>
	/// Checks only that the count is positive; the unlock level is not consulted here.
	/// </summary>
	public bool CanUseInLevelBooster(eInLevelBoostType index)
	{
		return GetInLevelBooster(index) > 0;
	}
	
	public void ConsumeInLevelBooster(eInLevelBoostType index)
	{
		AddInLevelBooster(index, -1);
	}
	
	/// <summary>
	/// The finished-all-levels value returns its persisted flag. Any other level below
	/// LevelProgress counts as seen, as does any level up to the mark for that track: progress 10
	/// with tutorial mark 12 treats level 11 as seen and 13 as unseen.
	/// </summary>
	public bool HasSeenStoryAlready(int level, bool isTutorial)
	{
        if (level == StoryManager.FinishedAllLevelsTutorial)
            return HasSeenGameFinishedTutorial;

		return level < LevelProgress || level <= (isTutorial ? lastSeenStoryTutorial : lastSeenStoryNonTutorial);
	}
	
	/// <summary>
	/// The finished-all-levels value is saved at once as NumberOfLevels, which LoadUserPrefs
	/// compares against. Other levels overwrite the track mark, even with a lower value, and reach
	/// prefs on the next Save.
	/// </summary>
	public void SetSeenStory(int level, bool isTutorial)
	{
        if (level == StoryManager.FinishedAllLevelsTutorial)
        {
            HasSeenGameFinishedTutorial = true;
            AVPrefs.SetInt(GetProfileKey("avprefs_seenlastleveltutorial"), GameConstants.NumberOfLevels);
            AVPrefs.Save();
            return;
        }

		if(isTutorial)
		{
			lastSeenStoryTutorial = level;
		}
		else
		{
            lastSeenStoryNonTutorial = level;
		}
	}

    /// <summary>
    /// Note that checking the current level can stamp its paywall time as a side effect.
    /// </summary>
    public bool IsLatestLevelPayWallBlocked()
    {
        return IsLevelPayWallBlocked(LevelProgress);
    }

    /// <summary>
    /// Relies on PaywallLevels being ascending and stops once it passes the level: 40 checks 36,
    /// then stops at 51 and returns 0.
    /// </summary>
    public double GetPaywallTime(int level)
    {
        for (int i = 0; i < PaywallLevels.Length; i++)
        {
            if (PaywallLevels[i] > level)
                return 0;

            if (PaywallLevels[i] == level)
                return PaywallTime[i];
        }
        return 0;
    }

    /// <summary>
    /// Returns 1 only while LevelProgress sits on the first paywall level; every other level gives
    /// 2, doubling the wait.
    /// </summary>
    public int GetPayWallTimeMultiplyer()
    {
        var currentLevel = LevelProgress;
        if (PaywallLevels[0] == currentLevel)
            return 1;
        else
            return 2;
    }

    /// <summary>
    /// Non-paywall levels are never blocked. The first query at a paywall level stamps its start
    /// time in memory, and the level stays blocked until PaywallUnlocked is set for it.
    /// </summary>
    public bool IsLevelPayWallBlocked(int level)
    {
        for (int i = 0; i < PaywallLevels.Length; i++)
        {
            if (PaywallLevels[i] > level)
                return false;

            if (PaywallLevels[i] == level)
            {
                if (PaywallTime[i] == 0)
                {
                    PaywallTime[i] = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + GameData.Instance.TimeOffset;
                }
                return !PaywallUnlocked[i];
            }
        }
        return false;
    }

    /// <summary>
    /// Reads the unprefixed secure flag written by SetNotificationsActive, defaulting to false.
    /// </summary>
    public bool GetNotificationsActive()
    {
        return AVPrefs.GetBoolSecure("avprefs_notificationsactive", false);
    }
    
    /// <summary>
    /// Also updates NotificationsEnabled, which Save writes under the profile-prefixed key.
    /// </summary>
    public void SetNotificationsActive(bool active)
    {
        NotificationsEnabled = active;
        AVPrefs.SetBoolSecure("avprefs_notificationsactive", active);
        AVPrefs.Save();
    }

    /// <summary>
    /// The Facebook and first-purchase reward flags are global, not profile-prefixed;
    /// ShowNewProfilePrompt resets the Facebook flag for a fresh profile.
    /// </summary>
    public void SetHasReceivedFacebookReward()
    {
        AVPrefs.SetBool("avprefs_fbreward", true);
        AVPrefs.Save();
    }

    public bool HasReceivedFacebookReward()
    {
        return AVPrefs.GetBool("avprefs_fbreward", false);
    }

    public void SetHasReceivedFirstPurchaseReward(int amount)
    {
        AVPrefs.SetBool("avprefs_purchasereward", true);
        AVPrefs.SetInt("avprefs_purchaserewardamount", amount);
        AVPrefs.Save();
    }

    public bool HasReceivedFirstPurchaseReward()
    {
        return AVPrefs.GetBool("avprefs_purchasereward", false);
    }

    public int GetFirstPurchaseRewardAmount()
    {
        return AVPrefs.GetInt("avprefs_purchaserewardamount", 0);
    }

    /// <summary>
    /// True when an hour or more has passed since the last refresh, and always true before the
    /// first one.
    /// </summary>
    public bool ShouldRefreshFriendProgressPins()
    {
        return ((DateTime.Now - FriendPinUpdateTime).TotalMinutes >= 60);
    }

    public void SetFriendProgressPinsRefreshed()
    {
        FriendPinUpdateTime = DateTime.Now;
    }

    /// <summary>
    /// Refresh times are stored per profile and per level number, so each level's friend scores
    /// refresh at most hourly.
    /// </summary>
    public bool ShouldRefreshScoresForLevel(int levelNumber)
    {
        DateTime lastUpdated = AVPrefs.GetDateTimeSecure(GetProfileKey("avprefs_fsolr" + levelNumber), DateTime.MinValue);
        return (DateTime.Now - lastUpdated).TotalMinutes >= 60;
    }

    public void SetScoresRefreshedForLevel(int levelNumber)
    {
        AVPrefs.SetDateTimeSecure(GetProfileKey("avprefs_fsolr" + levelNumber), DateTime.Now);
        AVPrefs.Save();
    }
    
    public bool ShouldRefreshAllFriendsScores()
    {
        DateTime lastUpdated = AVPrefs.GetDateTimeSecure( GetProfileKey("avprefs_affsr"), DateTime.MinValue);
        return (DateTime.Now - lastUpdated).TotalMinutes >= 60;
    }
    
    public void SetRefreshedAllFriendsScores()
    {
        AVPrefs.SetDateTimeSecure(GetProfileKey("avprefs_affsr"), DateTime.Now);
        AVPrefs.Save();
    }

    /// <summary>
    /// Throttles inbox fetches to one every 30 seconds.
    /// </summary>
    public bool ShouldRefreshMessages()
    {
        return (DateTime.Now - UserInboxRefreshTime).TotalSeconds >= 30;
    }

    /// <summary>
    /// Stamps the refresh time and lets inbox listeners redraw.
    /// </summary>
    public void SetMessagesRefreshed()
    {
        UserInboxRefreshTime = DateTime.Now;
        if (InboxMessagesUpdatedHandler != null)
            InboxMessagesUpdatedHandler();
    }

    /// <summary>
    /// Compares local calendar dates, so the answer resets at local midnight.
    /// </summary>
    public bool HasShownFacebookUpsellToday()
    {
        DateTime lastUpdated = AVPrefs.GetDateTimeSecure(GetProfileKey("avprefs_facebookupsell"), DateTime.MinValue);
        return lastUpdated.Date == DateTime.Today;
    }

    public void SetHasShownFacebookUpsell()
    {
        AVPrefs.SetDateTimeSecure(GetProfileKey("avprefs_facebookupsell"), DateTime.Now);
        AVPrefs.Save();
    }

    bool HasSetTreasureCarrotToday()
    {
        DateTime lastSet = AVPrefs.GetDateTimeSecure(GetProfileKey("avprefs_treasurecarrottime"), DateTime.MinValue);
        return lastSet.Date == DateTime.Today;
    }

    void LoadTreasureCarrotLevel()
    {
        TreasureCarrotLevel = AVPrefs.GetInt(GetProfileKey("avprefs_treasurecarrotlevel"), 0);
        TreasureCarrotLevel = 0; //treasurecarrot is always disabled  
    }

    /// <summary>
    /// The requested level and today's timestamp still go to prefs, so HasSetTreasureCarrotToday
    /// stays true for the rest of the day and the timestamp is uploaded.
    /// </summary>
    void SetTreasureCarrotLevel(int level)
    {
        AVPrefs.SetDateTimeSecure(GetProfileKey("avprefs_treasurecarrottime"), DateTime.Now);
        AVPrefs.SetInt(GetProfileKey("avprefs_treasurecarrotlevel"), level);
        AVPrefs.Save();

        TreasureCarrotLevel = level;
        TreasureCarrotLevel = 0; //treasurecarrot is always disabled  
    }

    public void SetHasSeenRateMePopup()
    {
        AVPrefs.SetBool("avprefs_hasshownrateme", true);
        AVPrefs.Save();
    }

    public bool HasSeenRateMePopup()
    {
        return AVPrefs.GetBool("avprefs_hasshownrateme", false);
    }

    public void SetHasSeenTimedTreasureTutorial()
    {
        AVPrefs.SetBool(GetProfileKey("avprefs_hasseentimedtreasuretutorial"), true);
        AVPrefs.Save();
    }

    public bool HasSeenTimedTreasureTutorial()
    {
        return AVPrefs.GetBool(GetProfileKey("avprefs_hasseentimedtreasuretutorial"), false);
    }

    public bool HasSeenSendHelpPanelToday()
    {
        DateTime lastUpdated = AVPrefs.GetDateTimeSecure(GetProfileKey("avprefs_sendhelpday"), DateTime.MinValue);
        return lastUpdated.Date == DateTime.Today;
    }

    /// <summary>
    /// Gives true on the first call of each run and false afterwards; ShouldShowAdverts below works
    /// the same way.
    /// </summary>
    public bool ShouldDisplaySendHelpPanel()
    {
        if (appJustLoadedForSendHelp)
        {
            appJustLoadedForSendHelp = false;
            return true;
        }
        return appJustLoadedForSendHelp;
    }

    public bool ShouldShowAdverts()
    {
        if (appJustloadedAdvertAllowAd)
        {
            appJustloadedAdvertAllowAd = false;
            return true;
        }
        return appJustloadedAdvertAllowAd;
    }

    public void SetHasSeenSendHelpPanelToday()
    {
        AVPrefs.SetDateTimeSecure(GetProfileKey("avprefs_sendhelpday"), DateTime.Now);
        AVPrefs.Save();
    }

    public void SetPushTokenOffset(int offset)
    {
        AVPrefs.SetInt(GetProfileKey("avprefs_pushtokenoffset"), offset);
        AVPrefs.Save();
    }

    /// <summary>
    /// Takes the local UTC offset in whole hours, truncated, so +5:30 becomes 5. The stored 99
    /// means none recorded, which also forces a resend.
    /// </summary>
    public bool HasPushTokenOffsetChanged()
    {
        TimeSpan span = DateTime.Now - DateTime.UtcNow;
        int currentOffset = (int)span.TotalHours;

        int lastOffset = AVPrefs.GetInt(GetProfileKey("avprefs_pushtokenoffset"), 99);
        if (lastOffset == 99 || lastOffset != currentOffset)
            return true;
        return false;
    }

	/// <summary>
	/// Chooses the profile: the given id, else the stored default id, else DefaultProfileKey. A
	/// never-used profile either becomes the default and inherits the default_ data, or, when
	/// another default already exists, starts fresh or from a server backup through
	/// ShowNewProfilePrompt.
	/// </summary>
	public void Load(string profileToLoad, Action<bool> onHasLoadedAction)
	{
        isDefaultProfile = false;
	    //Determine which profile should be loaded
		if (string.IsNullOrEmpty(profileToLoad))
        {
            //Use the stored default profile id if there is one
            string defaultProfileId = AVPrefs.GetString("avprefs_dpaid", string.Empty);
            if (!string.IsNullOrEmpty(defaultProfileId))
                profileToLoad = defaultProfileId;
            else
            {
                isDefaultProfile = true;
                profileToLoad = GameData.DefaultProfileKey;
            }
        }
        
        // Must be set before any GetProfileKey call, since every key below is built from it.
        UserProfile = profileToLoad;

        //Check if profile loaded has not been used before
        //To see if we need to copy the default profile values
        if (!isDefaultProfile && !AVPrefs.GetBool(GetProfileKey("avprefs_profileused"), false))
        {
            //Check for a default profile has been used
            //But only set the default profile if it has not already been created
            string id = AVPrefs.GetString("avprefs_dpaid", string.Empty);
            if (string.IsNullOrEmpty(id))
            {
                // This first used account becomes the stored default and takes over the anonymous
                // default_ progress.
                AVPrefs.SetString("avprefs_dpaid", profileToLoad);
                id = profileToLoad;
                
                SaveDefaultsProfileToNewProfileId(profileToLoad);
            }
            
            //if not the same continue, else it can be safely eassumed it will work
            if (id != profileToLoad)
            {
                //Check if logged into the server
                if (ServerInterface.CanLogIn())
                {
                    //download info from server and prompt if we should try and resave
                    ServerInterface.Instance.LoadUserDataHandler += (string userId, string serialData) =>
                    {
                        // Clearing the handler makes this one-shot. The backup counts only when
                        // the server returned non-empty data for this same user id.
                        ServerInterface.Instance.LoadUserDataHandler = null;
                        ShowNewProfilePrompt(onHasLoadedAction, (!string.IsNullOrEmpty(userId) && userId == profileToLoad && !string.IsNullOrEmpty(serialData)), serialData);
                    };
                    
                    ServerInterface.Instance.LoginToServer(MenuTimedReward.ReceivedCanOpenUpdate);
                }
                else
                {
                    //Check for local save
                    ShowNewProfilePrompt(onHasLoadedAction, false);
                }

                // The early return skips LoadDataAndLogin; ShowNewProfilePrompt calls
                // onHasLoadedAction itself.
                return;
            }
        }
        
        LoadDataAndLogin(onHasLoadedAction);
	}

    /// <summary>
    /// Both branches wipe in-memory state and make this profile the stored default. With a backup
    /// it reloads prefs and merges the server JSON; without one it resets the Facebook reward flag
    /// and saves the zeroed state, which also uploads it.
    /// </summary>
    void ShowNewProfilePrompt(Action<bool> onHasLoadedAction, bool hasBackup, string serialBackupData = "")
    {
        if (hasBackup)
        {
            // The reset clears friend pins, which LoadUserPrefs only merges into, before prefs are
            // reloaded.
            ResetLocalData();
            LoadUserPrefs();
            AVPrefs.SetString("avprefs_dpaid", UserProfile);
            SyncSerialData(UserProfile, serialBackupData);
            onHasLoadedAction(true);
        }
        else
        {
            ResetLocalData();
            AVPrefs.SetString("avprefs_dpaid", UserProfile);
            AVPrefs.SetBool("avprefs_fbreward", false);
            Save();
            onHasLoadedAction(true);
        }
    }
    
    /// <summary>
    /// Switches UserProfile to default_ just to read those values, then switches to the new id and
    /// writes them locally only. The reset afterwards leaves memory to be refilled from the copied
    /// keys.
    /// </summary>
    void SaveDefaultsProfileToNewProfileId(string profileId)
    {
        UserProfile = GameData.DefaultProfileKey;
        
        LoadUserPrefs();
        
        UserProfile = profileId;
        Save(false);
        
        ResetLocalData();
    }

    /// <summary>
    /// When a server login is possible, the callback waits for the login handler and SyncSerialData
    /// waits for the user data; otherwise the callback is invoked at once with true.
    /// </summary>
    void LoadDataAndLogin(Action<bool> onHasLoadedAction = null)
    {
        LoadUserPrefs();

        CheckPushNotificationRegistration();
        
        //Login to servers
        if (ServerInterface.CanLogIn())
        {
            if (onHasLoadedAction != null)
                ServerInterface.Instance.OnLoginHandler += onHasLoadedAction;
            ServerInterface.Instance.LoadUserDataHandler += SyncSerialData;
            ServerInterface.Instance.LoginToServer(MenuTimedReward.ReceivedCanOpenUpdate);
        }
        else 
        {
            onHasLoadedAction(true);
        }
    }

    /// <summary>
    /// Every value has a default when missing: 25 currency, level 1, StartingBoosterAmount of each
    /// booster, and scores marked submitted.
    /// </summary>
    void LoadUserPrefs()
    {
        Singleton<LivesHandler>.Instance.Load();
        PremiumCurrency = AVPrefs.GetInt(GetProfileKey("avprefs_pearls"), 25);
        LevelProgress = AVPrefs.GetInt(GetProfileKey("avprefs_levelprogress"), 1);
        
        // The finished tutorial flag is stored as NumberOfLevels, and it is forced off while the
        // player has not reached the final level.
        HasSeenGameFinishedTutorial = AVPrefs.GetInt(GetProfileKey("avprefs_seenlastleveltutorial"), 0) == GameConstants.NumberOfLevels;
        
        if (LevelProgress < GameConstants.NumberOfLevels)
        {
            HasSeenGameFinishedTutorial = false;
        }
        
        TodayUserSessionCount = 1;
        DateTime dateOfLastAppRun = AVPrefs.GetDateTimeSecure(GetProfileKey("avprefs_lastdayapprun"), DateTime.MinValue);
        if (DateTime.Today == dateOfLastAppRun.Date)
        {
            TodayUserSessionCount = AVPrefs.GetInt(GetProfileKey("avprefs_apprunstoday"), 0) + 1;
        }
        
        NotificationsEnabled = AVPrefs.GetBool(GetProfileKey("avprefs_notificationsactive"), true);
        
        Singleton<LivesHandler>.Instance.CheckForMissingLives();
        
        lastSeenStoryNonTutorial = AVPrefs.GetInt(GetProfileKey("avprefs_storynontutorial"), 0);
        lastSeenStoryTutorial = AVPrefs.GetInt(GetProfileKey("avprefs_storytutorial"), 0);
        
        //Score Info
        string scorePrefsKey = GetProfileKey("avprefs_levelscore");
        string scoreSubmittedPrefsKey = GetProfileKey("avprefs_scoresubmitted");
		string scoreStarsPrefsKey = GetProfileKey("avprefs_levelstars");
		
		m_numberOfStars = 0;
		
        // Adds or updates an entry for every level from 1 to NumberOfLevels, so Save and
        // SubmitUnsyncedScores can index the dictionaries without checks.
        for (int i = 0; i < GameConstants.NumberOfLevels; i++)
        {
            int current = i+1;
            int levelHighScore = AVPrefs.GetInt(scorePrefsKey + current, 0);
			
			StarsForLevels[i] = AVPrefs.GetInt(scoreStarsPrefsKey + current, 0);
			m_numberOfStars += StarsForLevels[i];
			
            if (!HighScores.ContainsKey(current))
                HighScores.Add(current, levelHighScore);
            else
                HighScores[current] = levelHighScore;

            // Defaults to submitted, so levels that were never saved are not reposted.
            bool isHighScoreConfirmed = AVPrefs.GetBool(scoreSubmittedPrefsKey + current, true);
            if (!HighScoresSubmitted.ContainsKey(current))
                HighScoresSubmitted.Add(current, isHighScoreConfirmed);
            else
                HighScoresSubmitted[current] = isHighScoreConfirmed; 
        }

        //PreLevel Boosters
        for (int i = 0; i < PreLevelBoosters.Length; i++)
        {
            //Start the player with three of each booster
            PreLevelBoosters[i] = AVPrefs.GetInt(GetProfileKey("avprefs_prelevelboosters" + i), GameConstants.GameDefaults.StartingBoosterAmount);
        }
        
        //InLevel Boosters
        for (int i = 0; i < InLevelBoosters.Length; i++)
        {
            InLevelBoosters[i] = AVPrefs.GetInt(GetProfileKey("avprefs_inlevelboosters" + i), GameConstants.GameDefaults.StartingBoosterAmount);
        }

        //PAYWALL AREAS
        PaywallUnlocked = new bool[PaywallLevels.Length];
        for (int i = 0; i < PaywallLevels.Length; i++)
        {
            PaywallUnlocked[i] = AVPrefs.GetBool(GetProfileKey("avprefs_paywalllevels" + i), false);
        }

        PaywallTime = new double[PaywallLevels.Length];
        for (int i = 0; i < PaywallLevels.Length; i++)
         {
            PaywallTime[i] = AVPrefs.GetDouble(GetProfileKey("avprefs_paywalllevelstime" + i), 0);
        }

        //INBOX MESSAGES
        LocalInboxMessages.Clear();
        // Each message is stored as "type||id||data". Entries with fewer than two parts are
        // skipped, the data part is optional, and a non-numeric type makes int.Parse throw.
        int messageCount = AVPrefs.GetInt(GetProfileKey("avprefs_localmessageskey"), 0);
        for (int i = 0; i < messageCount; i++)
        {

            string key = GetProfileKey("avprefs_localmessageskey" + i);
            string stringData = AVPrefs.GetString(key, string.Empty);
            if (!string.IsNullOrEmpty(stringData))
            {
                // Save formats a null data value as an empty string, so a reloaded message has ""
                // data rather than null.
                string[] split = stringData.Split(new string[] {"||"}, StringSplitOptions.None);
                if (split.Length >= 2)
                {
                    UserAidMessage.LocalMessageType type = (UserAidMessage.LocalMessageType) int.Parse(split[0]);
                    string messageId = split[1];
                    string data = null;
                    if (split.Length > 2)
                        data = split[2];

                    LocalInboxMessages.Add(new UserAidMessage(type, messageId, data));
                }
            }
        }

        //FRIEND PIN
        int cachedFriendPinCount = AVPrefs.GetInt(GetProfileKey("avprefs_cachedfriendpincount"), 0);
        for (int i = 0; i < cachedFriendPinCount; i++)
        {
            string cached = AVPrefs.GetString(GetProfileKey("avprefs_cachedfriendpinprefix" + i), string.Empty);
            if (!string.IsNullOrEmpty(cached))
            {
                string[] split = cached.Split(new [] { "," }, StringSplitOptions.None);
                if (split.Length == 2 && !string.IsNullOrEmpty(split[0]) && !string.IsNullOrEmpty(split[1]))
                {
                    UpdateFriendPin(split[0], int.Parse(split[1]));
                }
            }
        }

        //CARROT
        if (!HasSetTreasureCarrotToday())
            SetTreasureCarrotLevel(Math.Max(GameConstants.GameDefaults.CarrotUnlock, LevelProgress) + GameConstants.GameDefaults.CarrotDistance);
        else
            LoadTreasureCarrotLevel();
    }

    /// <summary>
    /// Resets in-memory progress only and writes nothing to prefs. Story marks, notification
    /// settings and the profile key are left as they are.
    /// </summary>
    void ResetLocalData()
    {
        //Set local booster data to default values
        PreLevelBoosters[0] = Messages = PremiumCurrency = PreLevelBoosters[3] =
            PreLevelBoosters[2] = PreLevelBoosters[1] = 0;
        InLevelBoosters[0] = InLevelBoosters[1] = InLevelBoosters[2] = InLevelBoosters[3] =
            InLevelBoosters[4] = 0;
        LevelProgress = 1;

        //Reset level scores
        for (int i = 0; i < GameConstants.NumberOfLevels; i++)
        {
            int current = i + 1;
            HighScores[current] = 0;
            HighScoresSubmitted[current] = true;
            StarsForLevels[i] = 0;
        }
        m_numberOfStars = 0;
        PaywallUnlocked = new bool[PaywallLevels.Length];
        PaywallTime = new double[PaywallLevels.Length];

        LocalInboxMessages.Clear();
        DownloadedFriendPins.Clear();
    }

	/// <summary>
	/// Does nothing until a profile is loaded. It writes every profile field, optionally uploads
	/// the JSON, and only then flushes prefs.
	/// </summary>
	public void Save(bool saveToServer = true)
	{
        //Do not save data when logged out
        if (string.IsNullOrEmpty(UserProfile))
            return;

		//Mark this profile as used
        AVPrefs.SetBool(GetProfileKey("avprefs_profileused"), true);
        AVPrefs.SetBool(GetProfileKey("avprefs_notificationsactive"), true);
		
		//Core user data
        AVPrefs.SetInt(GetProfileKey("avprefs_pearls"), PremiumCurrency);
        AVPrefs.SetInt(GetProfileKey("avprefs_levelprogress"), LevelProgress);
        AVPrefs.SetBool(GetProfileKey("avprefs_notificationsactive"), NotificationsEnabled);

        // This timestamp lets LoadUserPrefs tell whether the next run falls on the same day for
        // TodayUserSessionCount.
        AVPrefs.SetDateTimeSecure(GetProfileKey("avprefs_lastdayapprun"), DateTime.Now);
        AVPrefs.SetInt(GetProfileKey("avprefs_apprunstoday"), TodayUserSessionCount);

        Singleton<LivesHandler>.Instance.Save();

        AVPrefs.SetInt(GetProfileKey("avprefs_storynontutorial"), lastSeenStoryNonTutorial);
        AVPrefs.SetInt(GetProfileKey("avprefs_storytutorial"), lastSeenStoryTutorial);
        
        //Level High Scores and whether they have been submitted
        string profilePrefix = GetProfileKey("avprefs_levelscore");
        string profileSubmitPrefix = GetProfileKey("avprefs_scoresubmitted");
		string profileStarsPrefix = GetProfileKey("avprefs_levelstars");
        
        for (int i = 0; i < GameConstants.NumberOfLevels; i++)
        {
            int level = i+1;
            // Indexes every level directly, which needs the entries LoadUserPrefs or
            // ResetLocalData put in place.
            int score = HighScores[level];
            AVPrefs.SetInt(profilePrefix + level, score);
            
            bool isSubmitted = HighScoresSubmitted[level];
            AVPrefs.SetBool(profileSubmitPrefix + level, isSubmitted);
			
			AVPrefs.SetInt(profileStarsPrefix + level, StarsForLevels[i]);
        }
        
        //PreLevel Boosters
        for (int i = 0; i < PreLevelBoosters.Length; i++)
        {
            AVPrefs.SetInt(GetProfileKey("avprefs_prelevelboosters" + i), PreLevelBoosters[i]);
        }
        
        //InLevel Boosters
        for (int i = 0; i < InLevelBoosters.Length; i++)
        {
            AVPrefs.SetInt(GetProfileKey("avprefs_inlevelboosters" + i), InLevelBoosters[i]);
        }

        //PAYWALL AREAS
        for (int i = 0; i < PaywallLevels.Length; i++)
            AVPrefs.SetBool(GetProfileKey("avprefs_paywalllevels" + i), PaywallUnlocked[i]);

        for (int i = 0; i < PaywallLevels.Length; i++)
            AVPrefs.SetDouble(GetProfileKey("avprefs_paywalllevelstime" + i), PaywallTime[i]);

        //INBOX MESSAGES
        AVPrefs.SetInt(GetProfileKey("avprefs_localmessageskey"), LocalInboxMessages.Count);
        for (int i = 0; i < LocalInboxMessages.Count; i++)
        {
            string key = GetProfileKey("avprefs_localmessageskey" + i);
            UserAidMessage current = LocalInboxMessages[i];
            string stringData = string.Format("{0}||{1}||{2}", (int)current.LocalType, current.MessageId, current.messageData);
            AVPrefs.SetString(key, stringData);
        }

        //FRIEND PIN
        AVPrefs.SetInt(GetProfileKey("avprefs_cachedfriendpincount"), DownloadedFriendPins.Count);
        for (int i = 0; i < DownloadedFriendPins.Count; i++)
        {
            FriendPinInfo current = DownloadedFriendPins[i];
            AVPrefs.SetString(GetProfileKey("avprefs_cachedfriendpinprefix" + i), current.FacebookId + "," + current.LevelProgress);
        }
        
        // SaveToServer itself returns early when the server login is missing.
        if (saveToServer)
            SaveToServer();
		
		//Done save
		AVPrefs.Save();
	}

    /// <summary>
    /// Unsubscribes itself first, so each login delivers the data once; empty or invalid JSON
    /// changes nothing. Scores are merged whatever the progress, while the other fields are taken
    /// from the server only when its progress is not behind the local one.
    /// </summary>
    void SyncSerialData(string fbId, string serialData)
    {
        ServerInterface.Instance.LoadUserDataHandler -= SyncSerialData;

        if (string.IsNullOrEmpty(serialData))
            return;
        
        //Submit any unsynced scores after adding any improved scores to the player
        JSONNode jsonNode = JSON.Parse (serialData);
        if (jsonNode == null)
        {
            AVDebug.LogError("JSON was invalid. JSON DATA-->\n" + serialData);
            return;
        }
        
        float dataVersion = jsonNode["DataFormatVersion"].AsFloat;
        
        //Sync the scores up
        JSONArray scores = jsonNode["Scores"].AsArray;
        // Server array index i holds level i+1. A higher server score is adopted as submitted and
        // shown locally; a lower one marks the local best unsubmitted so it is reposted.
        for (int i = 0; i < scores.Count; i++)
        {
            int level = i+1;
            // int.Parse throws if a score entry is not numeric text.
            int score = int.Parse(scores[i].Value);
            if (HighScores.ContainsKey(level))
            {
                //Set this score using the local version if the server score is higher
                //Then force the app to check in with LeaderBoards
                //If they are the same then mark both as submitted
                if (score > HighScores[level])
                {
                    HighScores[level] = score;
                    HighScoresSubmitted[level] = true;
                    AVFacebook.Instance.AddLocalUserScore(level.ToString(), score);
                }
                else if (score < HighScores[level])
                {
                    HighScoresSubmitted[level] = false; 
                }
            }
            else
            {
                //New Level info
                HighScores.Add(level, score);
                if (HighScoresSubmitted.ContainsKey(level))
                    HighScoresSubmitted[level] = true;
                else
                    HighScoresSubmitted.Add(level, true);
                AVFacebook.Instance.AddLocalUserScore(level.ToString(), score);
            }
        }
        
        //Only changing of data if down logged in has been acheived
        int levelProgress = jsonNode["LevelProgress"].AsInt; 
        // Local progress 60 against server 55 stops here, keeping local currency, boosters and
        // progress after the score merge.
        if (levelProgress < LevelProgress)
        {
            //Should we do anything here, may just abort as there is new data everywhere,
            //this way the user won't lose anything because of the lastest update since
            //Only scores are kept the same until being updated to the server.
            
            return;
        }
        
        // From here the server is not behind, so currency is overwritten from the server even when
        // progress is equal.
        PremiumCurrency = jsonNode["PremiumCurrency"].AsInt;
        bool seenFinishedTutorial = jsonNode["SeenFinishTutorial"].AsBool;
        bool seenTreasureChestTutorial = jsonNode["HasSeenTimedTreasureTutorial"].AsBool;
        if (seenTreasureChestTutorial && !HasSeenTimedTreasureTutorial())
        {
            SetHasSeenTimedTreasureTutorial();
        }
        // The chest level is taken only if the server set it today; conversion errors are logged
        // without stopping the merge.
        try
        {
            double lastSetCarrotTime = jsonNode["TreasureChestLastSet"].AsDouble;
            if (lastSetCarrotTime != 0)
            {
                DateTime lastSetTreasureChest = AVDateTime.UnixTimeStampToDateTime(lastSetCarrotTime);
                if (lastSetTreasureChest.Date == DateTime.Today)
                {
                    TreasureCarrotLevel = jsonNode["TreasureChestLevel"].AsInt;
                    AVPrefs.SetInt(GetProfileKey("avprefs_treasurecarrotlevel"), TreasureCarrotLevel);
                }
            }
        }
        catch (Exception err)
        {
            AVDebug.LogError("GameDataLoadSave.SyncSerialData (TreasureChestLastSet) EXCEPTION: " + err.Message);
        }

        TreasureCarrotLevel = 0; //treasurecarrot is always disabled  

        bool hasReceivedPurchaseReward = jsonNode["HasReceivedFirstPurchaseReward"].AsBool;
        var purchaseRewardAmount = jsonNode["FirstPurchaseAmount"].AsInt;

        bool hasReceivedFacebookReward = jsonNode["HasReceivedFacebookReward"].AsBool;
        if (hasReceivedFacebookReward)
            SetHasReceivedFacebookReward();

        if (hasReceivedPurchaseReward)
            SetHasReceivedFirstPurchaseReward(purchaseRewardAmount);

        //Sync the boosters up
        JSONArray preLevelBoosters = jsonNode["PreLevelBoosters"].AsArray;
        JSONArray inLevelBoosters = jsonNode["InLevelBoosters"].AsArray;
        bool isPayWalled = jsonNode["IsCurrentLevelPaywallBlocked"].AsBool;
        JSONArray paywallhelpers = jsonNode["CurrentPaywallHelpers"].AsArray;

        // Helper ids from the server are replayed through AddPayWallHelpFromUser, which skips
        // duplicates and can unlock the wall at three helpers.
        if (isPayWalled && levelProgress >= this.LevelProgress)
        {
            for (int i = 0; i < paywallhelpers.Count; i++)
            {
                Singleton<GameData>.Instance.AddPayWallHelpFromUser(paywallhelpers[i]);
            }
        }
        
        // With the server ahead, progress and both story marks jump to its level, and every wall
        // below it unlocks: server 70 frees 36, 51 and 66 but not 81.
        if (levelProgress > LevelProgress)
        {
            LevelProgress = levelProgress;
            lastSeenStoryTutorial = LevelProgress;
            lastSeenStoryNonTutorial = LevelProgress;
            HasSeenGameFinishedTutorial = seenFinishedTutorial;

            for (int i = 0; i < PaywallLevels.Length; i++)
            {
                if (PaywallLevels[i] < LevelProgress)
                {
                    PaywallUnlocked[i] = true;
                }
            }
        }
        else if (levelProgress == LevelProgress)
        {
            // At equal progress the finished tutorial flag is ORed, so a true on either side
            // survives.
            HasSeenGameFinishedTutorial |= seenFinishedTutorial;
        }

        // When the server says the shared level is not blocked but the local copy is, the wall is
        // unlocked here, which also saves and uploads.
        if (LevelProgress == levelProgress && !isPayWalled)
        {
            if (IsLevelPayWallBlocked(levelProgress))
                UnlockPayWall();
        }

        // Boosters are overwritten from the server for each index it supplies; missing indexes
        // keep their local counts.
        for (int i = 0; i < PreLevelBoosters.Length; i++)
        {
            if (preLevelBoosters.Count > i)
                PreLevelBoosters[i] = preLevelBoosters[i].AsInt;
        }
        
        for (int i = 0; i < InLevelBoosters.Length; i++)
        {
            if (inLevelBoosters.Count > i)
                InLevelBoosters[i] = inLevelBoosters[i].AsInt;
        }

        // Saves locally only, avoiding an upload of the data just received, then reposts any
        // scores marked unsubmitted.
        Save(false);
        SubmitUnsyncedScores();
    }
    
    /// <summary>
    /// Sends the JSON save along with LevelProgress, and only when logged in to the server.
    /// </summary>
    void SaveToServer()
    {
        if (!ServerInterface.IsLoggedIn())
            return;

        JSONNode saveNode = GenerateSaveDataJson();
        ServerInterface.Instance.SaveUserData(saveNode.ToString(), LevelProgress);
    }

    /// <summary>
    /// Every value is written as a string; SyncSerialData reads them back with AsInt, AsBool and
    /// AsDouble.
    /// </summary>
    JSONNode GenerateSaveDataJson()
    {
        JSONNode jsonNode = new JSONClass();
        jsonNode.Add("DataFormatVersion", DataFormatVersion.ToString());
        
        jsonNode.Add("LevelProgress", LevelProgress.ToString());
        jsonNode.Add("SeenFinishTutorial", HasSeenGameFinishedTutorial.ToString());
        jsonNode.Add("PremiumCurrency", PremiumCurrency.ToString());
        jsonNode.Add("TreasureChestLevel", TreasureCarrotLevel.ToString());
        jsonNode.Add("TreasureChestLastSet", AVDateTime.DateTimeToUnixTimeStamp(AVPrefs.GetDateTimeSecure(GetProfileKey("avprefs_treasurecarrottime"), DateTime.MinValue)).ToString());
        jsonNode.Add("HasSeenTimedTreasureTutorial", HasSeenTimedTreasureTutorial().ToString());

        jsonNode.Add("FirstPurchaseAmount", GetFirstPurchaseRewardAmount().ToString());
        jsonNode.Add("HasReceivedFirstPurchaseReward", HasReceivedFirstPurchaseReward().ToString());
        jsonNode.Add("HasReceivedFacebookReward", HasReceivedFacebookReward().ToString());

        JSONArray scores = new JSONArray();
        // Position i holds level i+1, matching how SyncSerialData reads the array; with keys 1 to
        // NumberOfLevels every level is included.
        for (int i = 0; i < HighScores.Count; i++)
        {
            if (HighScores.ContainsKey(i+1))
                scores.Add(HighScores[i+1].ToString());
        }
        jsonNode.Add("Scores", scores);
        
        JSONArray preLevelBoosters = new JSONArray();
        foreach (var item in PreLevelBoosters)
        {
            preLevelBoosters.Add(item.ToString());
        }
        jsonNode.Add("PreLevelBoosters", preLevelBoosters);
        
        JSONArray inLevelBoosters = new JSONArray();
        foreach (var item in InLevelBoosters)
        {
            inLevelBoosters.Add(item.ToString());
        }
        jsonNode.Add("InLevelBoosters", inLevelBoosters);

        // Evaluating the blocked flag may stamp the current paywall time.
        jsonNode.Add("IsCurrentLevelPaywallBlocked", IsLatestLevelPayWallBlocked().ToString());
        JSONArray paywallhelpers = new JSONArray();
        // Writes one helper id per stored help, up to the stored count.
        for (int i = 0; i < GetPayWallHelpReceived(); i++)
        {
            paywallhelpers.Add(GetPayWallHelperFacebookId(i));
        }
        jsonNode.Add("CurrentPaywallHelpers", paywallhelpers);

        return jsonNode;
    }

    public string GetSaveDataAsString()
    {
        return GenerateSaveDataJson().ToString();
    }

    /// <summary>
    /// On the same day it reloads the CSV of friend ids. On a new day it stamps today, clears the
    /// stored list and returns an empty one.
    /// </summary>
    public List<string> GetFriendsLivesSentToToday()
    {
        DateTime lastSet = AVPrefs.GetDateTimeSecure(GetProfileKey("avprefs_livessentday"), DateTime.MinValue);
        if (lastSet.Date == DateTime.Today)
        {
            string friendIdsCsv = AVPrefs.GetString(GetProfileKey("avprefs_livessenttoday"), string.Empty);
            FriendsLivesSentToToday = new List<string>(friendIdsCsv.Split(','));
        }
        else
        {
            AVPrefs.SetDateTimeSecure(GetProfileKey("avprefs_livessentday"), DateTime.Now);
            AVPrefs.SetString(GetProfileKey("avprefs_livessenttoday"), string.Empty);
            AVPrefs.Save();
            
            FriendsLivesSentToToday = new List<string>();
        }
        
        return FriendsLivesSentToToday;
    }
    
    /// <summary>
    /// Writes the whole in-memory list back as CSV, so it builds on whatever
    /// GetFriendsLivesSentToToday last loaded; duplicates are not checked.
    /// </summary>
    public void AddFriendLifeSentToday(string friend)
    {
        FriendsLivesSentToToday.Add(friend);
        AVPrefs.SetString(GetProfileKey("avprefs_livessenttoday"), string.Join(",", FriendsLivesSentToToday.ToArray()));
        AVPrefs.Save();
    }

    public void AddFriendsLivesSentToday(string[] friends)
    {
        FriendsLivesSentToToday.AddRange(friends);
        AVPrefs.SetString(GetProfileKey("avprefs_livessenttoday"), string.Join(",", FriendsLivesSentToToday.ToArray()));
        AVPrefs.Save();
    }

    /// <summary>
    /// Searches only the in-memory list, which reflects the last GetFriendsLivesSentToToday load
    /// plus later additions.
    /// </summary>
    public bool HasSentLifeToUserToday(string userId)
    {
        for (int i = 0; i < FriendsLivesSentToToday.Count; i++)
        {
            if (userId == FriendsLivesSentToToday[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Help is stored as a count plus indexed helper ids; UnlockPayWall resets the count to zero.
    /// </summary>
    public int GetPayWallHelpReceived()
    {
        return AVPrefs.GetInt(GetProfileKey("avprefs_paywallhelp"), 0);
    }

    public string GetPayWallHelperFacebookId(int index)
    {
        return AVPrefs.GetString(GetProfileKey("avprefs_paywallhelpers" + index), string.Empty);
    }

    /// <summary>
    /// Returns false for a helper already recorded, otherwise appends the id at the next index.
    /// When the current level is blocked and a third distinct helper arrives, it adds an inbox
    /// message, records analytics and unlocks the wall.
    /// </summary>
    public bool AddPayWallHelpFromUser(string userId)
    {
        int helpReceived = AVPrefs.GetInt(GetProfileKey("avprefs_paywallhelp"), 0);
        for (int i = 0; i < helpReceived; i++)
        {
            string current = AVPrefs.GetString(GetProfileKey("avprefs_paywallhelpers" + i), string.Empty);
            if (current == userId)
                return false;
        }
        
        AVPrefs.SetString(GetProfileKey("avprefs_paywallhelpers" + helpReceived), userId);
        helpReceived++;
        AVPrefs.SetInt(GetProfileKey("avprefs_paywallhelp"), helpReceived);

        if (IsLatestLevelPayWallBlocked() && helpReceived >= 3)
        {
            LocalInboxMessages.Add(new UserAidMessage(UserAidMessage.LocalMessageType.HelpUnlockedPaywall, null));
            Analytics.Instance.RecordPaywallMethod(GameData.Instance.LevelProgress.ToString(), "Friends");
            UnlockPayWall();
        }
        return true;
    }

    //check id in case paywall help is being sent twice
    public bool HasAlreadyReceivedHelpFromFacebookId(string fbId)
    {
        // Checks the stored helper ids for this Facebook id, so repeated help requests are not
        // counted twice.
        int helpReceived = GetPayWallHelpReceived();
        for (int i = 0; i < helpReceived; i++)
        {
            string currentId = AVPrefs.GetString(GetProfileKey("avprefs_paywallhelpers" + i), string.Empty);
            if (fbId == currentId)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Fetches Facebook app requests asynchronously. "HELP_REQ" adds a HelpRequested message with
    /// "id:name:requestId"; "HELP_RCVD" is deleted and, while blocked and from a new helper, counts
    /// toward the unlock. An unknown friend's name shows as "?".
    /// </summary>
    public void CheckForUserFacebookRequests()
    {
        if (AVFacebook.Instance.IsLoggedIn())
        {
            AVFacebook.Instance.GetAppRequests((result) =>
            {
                if (result != null && result.Count > 0)
                {
                    for (int i = 0; i < result.Count; i++)
                    {
                        if (result[i].data == "HELP_REQ")
                        {
                            //Check to see if this friend is being helped already
                            AVFacebookFriend friend = AVFacebook.Instance.GetFacebookFriend(result[i].fromUserId);
                            string friendName = friend == null ? "?" : friend.Name;
                            string msgData = result[i].fromUserId + ":" + friendName + ":" + result[i].requestId;
                            if (!LocalMessagesContainMatchingTypeAndData(UserAidMessage.LocalMessageType.HelpRequested, msgData))
                                LocalInboxMessages.Add(new UserAidMessage(UserAidMessage.LocalMessageType.HelpRequested, msgData));
                        }
                        else if (result[i].data == "HELP_RCVD")
                        {
                            // A received-help request is deleted whether or not it is counted.
                            AVFacebook.Instance.DeleteAppRequest(result[i].requestId);
                            if (IsLatestLevelPayWallBlocked() && !HasAlreadyReceivedHelpFromFacebookId(result[i].fromUserId))
                            {
                                //ensure friend has not already helped
                                AVFacebookFriend friend = AVFacebook.Instance.GetFacebookFriend(result[i].fromUserId);
                                string friendName = friend == null ? "?" : friend.Name;
                                string msgData = result[i].fromUserId + ":" + friendName;

                                //Add this to unlock data
                                GameData.Instance.AddPayWallHelpFromUser(result[i].fromUserId);

                                if (!LocalMessagesContainMatchingTypeAndData(UserAidMessage.LocalMessageType.HelpReceived, msgData))
                                    LocalInboxMessages.Add(new UserAidMessage(UserAidMessage.LocalMessageType.HelpReceived, msgData));
                            }
                        }
                    }
                    
                    // Listeners are notified and a local save runs whenever any requests came
                    // back, even if none added a message.
                    if (InboxMessagesUpdatedHandler != null)
                        InboxMessagesUpdatedHandler();
                    
                    Save(false);
                }
            });
        }
    }
    
    /// <summary>
    /// Removes the first message matching each id; other lists are untouched and nothing is saved
    /// here. Listeners are notified even when nothing matched.
    /// </summary>
    public void RemoveLocalInboxMessage(List<string> messageIds)
    {
        if (messageIds == null || messageIds.Count == 0)
            return;

        for (int i = 0; i < messageIds.Count; i++)
        {
            for (int j = 0; j < LocalInboxMessages.Count; j++)
            {
                if (messageIds[i] == LocalInboxMessages[j].MessageId)
                {
                    LocalInboxMessages.RemoveAt(j);
                    break;
                }
            }
        }
        
        if (InboxMessagesUpdatedHandler != null)
            InboxMessagesUpdatedHandler();
    }
    
    /// <summary>
    /// Both type and data must match, which keeps the same request from being added to the inbox
    /// twice.
    /// </summary>
    bool LocalMessagesContainMatchingTypeAndData(UserAidMessage.LocalMessageType type, string msgData)
    {
        for (int i = 0; i < LocalInboxMessages.Count; i++)
        {
            if (LocalInboxMessages[i].LocalType == type && LocalInboxMessages[i].messageData == msgData)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Clamps the level to NumberOfLevels, and existing pins only move forward: a pin at 20 stays
    /// at 20 when updated with 15.
    /// </summary>
    public void UpdateFriendPin(string friendId, int lvlProgress)
	{
        //Set a max pin value
        bool found = false;
        if (lvlProgress > GameConstants.NumberOfLevels)
            lvlProgress = GameConstants.NumberOfLevels;

        for (int i = 0; i < DownloadedFriendPins.Count; i++)
        {
            FriendPinInfo pin = DownloadedFriendPins[i];
            if (pin.FacebookId == friendId)
            {
                found = true;
                if (pin.LevelProgress < lvlProgress)
                {
                    pin.LevelProgress = lvlProgress;
                }
                break;
            }
        }
        
        if (!found)
        {
            FriendPinInfo info = new FriendPinInfo();
            info.FacebookId = friendId;
            info.LevelProgress = lvlProgress;
            DownloadedFriendPins.Add(info);
        }
	}
    
    /// <summary>
    /// Returns true only for a score above the stored best, which is then marked unsubmitted.
    /// Finishing level 12 at progress 12 raises progress to 13; replaying level 5 changes only
    /// AutoShowLevelOnMap, to 6. Nothing is saved here.
    /// </summary>
    public bool AddHighScore(int levelNum, int score)
    {
        bool isNewHighScore = false;
        int storedHighScore = GetHighScore(levelNum);
        if (score > storedHighScore)
        {
            HighScores[levelNum] = score;
            HighScoresSubmitted[levelNum] = false;
            isNewHighScore = true;
            if (AVFacebook.Instance.IsLoggedIn())
                AVFacebook.Instance.AddLocalUserScore(levelNum.ToString(), score);
        }
        
        AutoShowLevelOnMap = Math.Min(levelNum + 1, GameConstants.NumberOfLevels);
        if (LevelProgress < levelNum + 1)
        {
            LevelProgress = levelNum + 1;
            ShowUnlockLatestLevel = true; 
            if (AVFacebook.Instance.IsLoggedIn())
            {
                // Posts a zero score for the newly unlocked level so it shows on the Facebook
                // leaderboard.
                AVFacebook.Instance.AddLocalUserScore((LevelProgress).ToString(), 0);
            }
            
            if (LevelProgress >= GameConstants.NumberOfLevels)
            {
                AutoShowLevelOnMap = GameConstants.NumberOfLevels;
                ShowUnlockLatestLevel = false; 
            }

            if (AVFacebook.Instance.IsLoggedIn())
            {
                string facebookId = AVFacebook.Instance.GetCurrentUserId();
                UpdateFriendPin(facebookId, LevelProgress);
            }
        }
        
        return isNewHighScore;
    }
    
    /// <summary>
    /// Levels with no entry report 0.
    /// </summary>
    public int GetHighScore(int levelNum)
    {
        if (HighScores.ContainsKey(levelNum))
            return HighScores[levelNum];
        
        return 0;
    }

    //Look at our local scores and post any that are not marked as submitted to the leaderboard
    public void SubmitUnsyncedScores()
    {
        // Only completed levels are checked: progress 13 covers levels 1 to 12. The lists are
        // created lazily so a single batched post carries every unsubmitted score.
        int maxLevelToTest = Math.Min(LevelProgress - 1, GameConstants.NumberOfLevels);
        if (ServerInterface.IsLoggedIn())
        {
            List<int> levelsToSubmit = null;
            List<int> scoresToSubmit = null;
            for (int level = 1; level <= maxLevelToTest; level++)
            {
                if (!HighScoresSubmitted[level])
                {
                    if (levelsToSubmit == null)
                    {
                        levelsToSubmit = new List<int>();
                        scoresToSubmit = new List<int>();
                    }
                    
                    int submitScore = HighScores[level];
                    levelsToSubmit.Add(level);
                    scoresToSubmit.Add(submitScore);
                }
            }

            if (levelsToSubmit != null && scoresToSubmit != null)
            {
                ServerInterface.Instance.PostScores(levelsToSubmit.ToArray(), scoresToSubmit.ToArray());
            }
        }
    }

    /// <summary>
    /// The server confirms with an array of level numbers. Known levels are marked submitted and
    /// unknown ones ignored, then the flags are saved locally.
    /// </summary>
    void ConfirmScoresSubmitted(ServerInterface.pJSON jsonContainer)
    {
        //This is an int[] in a JSONArray
        JSONArray array = (JSONArray)jsonContainer.json;
        for (int i = 0; i < array.Count; i++)
        {
            int level = int.Parse(array[i]);
            if (HighScoresSubmitted.ContainsKey(level))
            {
                HighScoresSubmitted[level] = true;
            }
        }
        
        Save(false);
    }
}
