/*
 * Collects the game's fixed settings in nested classes: save keys, sprite names, lives and price
 * defaults, grid, scoring, asset paths, timings and menu animation positions. Most members are
 * const, so each value is copied into every use at compile time and cannot change at run time. The
 * exceptions are the two path arrays, the TimeSpan in Timing and the Animations vectors, which are
 * static fields set when their class is first used. Only Animations runs code: it asks the main
 * camera where the screen edge lies in world units and places the menu slide positions from that.
 */
using UnityEngine;

/// <summary>
/// The outer and nested classes hold no instance members, so they only group names, as in
/// GameConstants.Grid.MaxColors.
/// </summary>
public class GameConstants {
	public const int NumberOfLevels = 275;
	public const int ShowRateMeAfterLevel = 7;
	/// <summary>
	/// 24 × 60 × 60 = 86400.
	/// </summary>
	public const int SECONDS_IN_A_DAY = 86400;
	public const string ContactEmail = "support@beachgames.example";
	public const string ContactTitle = "Tropical Trip";
	/// <summary>
	/// As const bools, tests of these flags can be settled at compile time, so changing one needs a
	/// rebuild.
	/// </summary>
	public const bool videoAdsEnabled = true;
	public const bool interstitialAdsEnabled = true;
	
	/// <summary>
	/// String keys for saved player values, all sharing the avprefs_ start. Each value must stay
	/// distinct, because two constants with the same string would address the same stored entry.
	/// Changing a string also means data saved under the old string is no longer reached through
	/// that constant.
	/// </summary>
	public class PrefKeys {
		public const string AllUsersSessionCount = "avprefs_allusersessions";
		
		public const string TimeForNextLife = "avprefs_nextlifetime";
		public const string DefaultProfileAssociatedId = "avprefs_dpaid";
		public const string PurchasedMoreMaxLives = "avprefs_maxlivespurchase";
		public const string HasReceivedFacebookReward = "avprefs_fbreward";
		public const string HasReceivedFirstPurchaseReward = "avprefs_purchasereward";
		public const string HasReceivedFirstPurchaseRewardAmount = "avprefs_purchaserewardamount";
		public const string LastTreasureCarrotDay = "avprefs_treasurecarrottime";
		public const string TreasureCarrotLevel = "avprefs_treasurecarrotlevel";
		public const string LastShownFacebookUpsellDay = "avprefs_facebookupsell";
		public const string LastSendHelpDay = "avprefs_sendhelpday";
		public const string LocalMessageNextId = "avprefs_localmessageid";
		public const string LocalMessagesKey = "avprefs_localmessageskey";
		public const string ProfileUsedBefore = "avprefs_profileused";
		public const string LevelScorePrefix = "avprefs_levelscore";
		public const string LevelStarsPrefix = "avprefs_levelstars";
		public const string ScoreSubmittedPrefix = "avprefs_scoresubmitted";
		public const string LevelProgress = "avprefs_levelprogress";
		public const string SeenFinishedTutorial = "avprefs_seenlastleveltutorial";
		public const string LivesRemaining = "avprefs_lives";
		public const string PremiumCurrencyRemaining = "avprefs_pearls";
		public const string FriendsScoresOnLevelRefreshPrefix = "avprefs_fsolr";
		public const string AllFriendsScoresRefresh = "avprefs_affsr";
		public const string PreLevelBoostersPrefix = "avprefs_prelevelboosters";
		public const string InLevelBoostersPrefix = "avprefs_inlevelboosters";
		public const string PaywallLevelsPrefix = "avprefs_paywalllevels";
		public const string PaywallLevelsTimePrefix = "avprefs_paywalllevelstime";
		public const string PaywallHelpCount = "avprefs_paywallhelp";
		public const string PaywallHelpersPrefix = "avprefs_paywallhelpers";
		public const string StoryProgressTutorial = "avprefs_storytutorial";
		public const string StoryProgressNonTutorial = "avprefs_storynontutorial";
		public const string NotificationsActive = "avprefs_notificationsactive";
		public const string FriendsLivesSentToToday = "avprefs_livessenttoday";
		public const string LastFriendsLivesSentDay = "avprefs_livessentday";
		public const string HasShownRateMePopup = "avprefs_hasshownrateme";
		public const string HasSeenTimedTreasureTutorial = "avprefs_hasseentimedtreasuretutorial";
		public const string CachedFriendPinCount = "avprefs_cachedfriendpincount";
		public const string CachedFriendPinPrefix = "avprefs_cachedfriendpinprefix";
		public const string PushTokenOffsetUsed = "avprefs_pushtokenoffset";
		public const string AppRunsToday = "avprefs_apprunstoday";
		public const string LastDayAppRun = "avprefs_lastdayapprun";
		public const string NextVideoUnlockTime = "avprefs_nextVideoUnlockTime"; 
	}
	
	/// <summary>
	/// Sprite names as plain strings, so a misspelt value is not caught at compile time and each
	/// must match the sprite's name exactly, including case and hyphens.
	/// </summary>
	public class SpriteNames {
		// Game Grid
		public const string TileDark = "tile-dark";
		public const string TileLight = "tile-light";
		/// <summary>
		/// The six shell colors match Grid.MaxColors of 6, and the Combo, Pearl, SwappingHazard and
		/// Tiki groups repeat the same order: red, blue, green, yellow, orange, purple.
		/// </summary>
		public const string PieceRed = "shell-red";
		public const string PieceBlue = "shell-blue";
		public const string PieceGreen = "shell-green";
		public const string PieceYellow = "shell-yellow";
		public const string PieceOrange = "shell-orange";
		public const string PiecePurple = "shell-purple";
		public const string ComboRed = "comboshell-red";
		public const string ComboBlue = "comboshell-blue";
		public const string ComboGreen = "comboshell-green";
		public const string ComboYellow = "comboshell-yellow";
		public const string ComboOrange = "comboshell-orange";
		public const string ComboPurple = "comboshell-purple";
		public const string RainbowShell = "shell-rainbow";
		
		// Map
		public const string MenuStarUnlit = "shared-star-empty"; 
		public const string MenuStarLit = "shared-star-full"; 
		public const string HudStarUnlit = "hud-top-bar-star-unlit"; 
		public const string HudStarLit = "hud-top-bar-star-lit"; 
		public const string PreLevelIconStar = "pre-level-star";
		/// <summary>
		/// Each of the four ice cream sprites has a melted counterpart with the same number below.
		/// </summary>
		public const string BottomCollectable1 = "Icecream01";
		public const string BottomCollectable2 = "Icecream02";
		public const string BottomCollectable3 = "Icecream03";
		public const string BottomCollectable4 = "Icecream04";
		public const string BottomCollectableMelted1 = "Icecream_melted01";
		public const string BottomCollectableMelted2 = "Icecream_melted02";
		public const string BottomCollectableMelted3 = "Icecream_melted03";
		public const string BottomCollectableMelted4 = "Icecream_melted04";
		public const string MarshmallowPink = "MarshmallowPink";
		public const string MarshmallowWhite = "MarshmallowWhite";
		public const string MarshmallowToastedPink = "MarshmallowToastedPink";
		public const string MarshmallowToastedWhite = "MarshmallowToastedWhite";
		public const string StackableHazard1 = "stone01";
		public const string StackableHazard2 = "stone02";
		public const string StackableHazard3 = "stone03";
		public const string StackableHazard4 = "stone04";
		public const string StackableHazard5 = "stone05";
		public const string SwappingHazardRed = "crab-red";
		public const string SwappingHazardBlue = "crab-blue";
		public const string SwappingHazardGreen = "crab-green";
		public const string SwappingHazardYellow = "crab-yellow";
		public const string SwappingHazardOrange = "crab-orange";
		public const string SwappingHazardPurple = "crab-purple";
		/// <summary>
		/// Same string as CollectableUICrab, so both constants name one sprite.
		/// </summary>
		public const string SwappingHazardCrab = "ui-crab";
		public const string Bonfire = "Campfire";
		public const string ExplodingHazard = "mine";
		public const string CoconutHazard = "coconut-full";
		public const string GoodChest = "chest-skull-good";
		public const string BadChest = "chest-skull-bad";
		public const string MysteryChest = "chest-skull-mystery";
		public const string PearlRed = "pearl-red";
		public const string PearlBlue = "pearl-blue";
		public const string PearlGreen = "pearl-green";
		public const string PearlYellow = "pearl-yellow";
		public const string PearlOrange = "pearl-orange";
		public const string PearlPurple = "pearl-purple";
		public const string PearlGlow = "pearl-glow";
		public const string OysterPearl = "oyster-pearl";
		public const string TikiRed = "tiki-red";
		public const string TikiBlue = "tiki-blue";
		public const string TikiGreen = "tiki-green";
		public const string TikiYellow = "tiki-yellow";
		public const string TikiOrange = "tiki-orange";
		public const string TikiPurple = "tiki-purple";
		public const string TurtleHazard = "turtle-body";
		public const string Goo = "goo";
		public const string GooPipe = "goo-pipe";
		public const string Sand1 = "sand01";
		public const string Sand2 = "sand02";
		public const string CollectableUICrab = "ui-crab";
		public const string PreLevelTargetIconFriend = "prelevel-icon-friend";
		
		public const string ScoopUp = "booster-shovel-flick";
		public const string ScoopDown = "booster-shovel-scoop";
		public const string BoosterRainbowShell = "prelevel-booster-rainbow-large";
		public const string BoosterSpikedShell = "prelevel-booster-special-large";
		public const string BoosterExtraMoves = "prelevel-booster-plusfive-large";
		public const string BoosterExtraTime = "prelevel-booster-timer-large";
		public const string BoosterShellShovel = "booster-shovel-large";
		public const string BoosterOctopus = "booster-octopus-large";
		public const string BoosterJellyFish = "booster-jellyfish-large";
		public const string BoosterWhale = "booster-whale-large";
		public const string BoosterBeachBall = "booster-beachball-large";
		/// <summary>
		/// Each small pre-level booster icon has a locked variant, while the bottom-bar boosters
		/// further down have none.
		/// </summary>
		public const string BoosterRainbowShellSmall = "prelevel-booster-rainbow-small";
		public const string BoosterRainbowShellSmallLocked = "prelevel-booster-rainbow-small-locked";
		public const string BoosterSpikedShellSmall = "prelevel-booster-special-small";
		public const string BoosterSpikedShellSmallLocked = "prelevel-booster-special-small-locked";
		public const string BoosterExtraMovesSmall = "prelevel-booster-plusfive-small";
		public const string BoosterExtraMovesSmallLocked = "prelevel-booster-plusfive-small-locked";
		public const string BoosterExtraTimeSmall = "prelevel-booster-timer-small";
		public const string BoosterExtraTimeSmallLocked = "prelevel-booster-timer-small-locked";
		public const string BoosterShellShovelSmall = "bottom-bar-booster-shovel";
		public const string BoosterOctopusSmall = "bottom-bar-booster-squid";
		public const string BoosterJellyFishSmall = "bottom-bar-booster-jellyfish";
		public const string BoosterWhaleSmall = "bottom-bar-booster-whale";
		public const string BoosterBeachBallSmall = "bottom-bar-booster-beachball";
		
		public const string MapLevelIconEnabled = "level-marker-enabled";
		public const string MapLevelIconDisabled = "level-marker-disabled";
		/// <summary>
		/// Four star markers, from none to three, matching the 00 to 03 endings of their strings.
		/// </summary>
		public const string MapLevelStarsNone = "level-marker-star00";
		public const string MapLevelStarsOne = "level-marker-star01";
		public const string MapLevelStarsTwo = "level-marker-star02";
		public const string MapLevelStarsThree = "level-marker-star03";
		public const string MapHudPearlReward = "map-hud-pearl-reward";
		public const string MapHudFacebookReward = "map-hud-sign-in-bonus";
		public const string MapTreasureChest = "IAP02";
		
		public const string FacebookIcon = "shared-fb-icon";
		public const string LeaderboardSelected = "leaderboard-frame-life";
		public const string LeaderboardUnselected = "leaderboard-frame-mail";
		public const string MessageSelected = "life-send-select";
		public const string MessageUnselected = "life-send";
		
		public const string DefaultProfilePic = "facebook-silhouette";
		public const string PaywallParrot = "map-hud-paywall-parrot";
		public const string MessageTile = "menu-scroll-item";
		public const string MessageTileTwo = "menu-scroll-item-two";
	}
	
	public class GameDefaults {
		public const float ShellShockGameSpeed = 1f;
		public const float ClearSpecialsGameSpeed = 1f;
		public const int MaxLivesPurchaseCost = 99;
		public const int RefillLivesCost = 9;
		public const int MaxLives = 5;
		/// <summary>
		/// In seconds this is 25 × 60 = 1500.
		/// </summary>
		public const int LifeReplenishMinutes = 25;
		/// <summary>
		/// PurchasedMaxLives 8 is three more than MaxLives 5.
		/// </summary>
		public const int PurchasedMaxLives = 8;
		/// <summary>
		/// Tied to MaxLives, so a new player starts with full lives; since both are const, changing
		/// MaxLives changes this one too after a rebuild.
		/// </summary>
		public const int StartingLives = GameConstants.GameDefaults.MaxLives;
		public const int StartingCurrency = 25;
		public const int StartingBoosterAmount = 3;
		public const int FacebookLoginBonus = 25;
		public const int CarrotTreasureRewardBoostAmount = 1;
		public const int CarrotUnlock = 11;
		public const int CarrotDistance = 5;
		public const int FirstPurchaseBonusAmount = 25;
		/// <summary>
		/// LevelContinueMoves 5 and LevelContinueTime 15 equal Boosts.ExtraMoves and
		/// Boosts.ExtraTime, but the pairs are separate literals and do not follow each other when
		/// one is edited.
		/// </summary>
		public const int LevelContinueMoves = 5;
		public const float LevelContinueTime = 15f;
		public const int LevelContinueCost = 9;
		public const int PayWallTicketCost = 9;
		/// <summary>
		/// Identifier strings rather than display text; the request and received ids must stay
		/// distinct.
		/// </summary>
		public const string PayWallHelpRequestId = "HELP_REQ";
		public const string PayWallHelpReceivedId = "HELP_RCVD";
		public const int PaywallHelpRequiredToUnlock = 3;
		public const int SkullTimedRewardBonusLevelUnlock = 16;
		public const int HideBonusRewardStickersUntilAfterLevel = 0;
	}
    
	public class Grid {
		public const float GapBetweenCells = 1.57f;
		public const float DepthOfBoarder = 0.11f;
		public const int MaxColors = 6;
		/// <summary>
		/// A color remover needs a chain one longer than a line remover: 5 against 4.
		/// </summary>
		public const int ChainLengthForLineRemover = 4;
		public const int ChainLengthForColorRemovers = 5;
		public const int LineRemoverBombComboRange = 3;
	}
	
	public class Map {
		public const float SegmentTransformSpacing = 10.24f;
	}
	
	public class Scoring {
		public const int SpecialMultiplier = 2;
		public const int MaxCombo = 11;
		public const int MaxMultiplier = 10;
		public const float MeterSpeed = 0.5f;
	    /// <summary>
	    /// Several hazard scores below also equal 25, but they are separate literals, so changing
	    /// PieceScore leaves them as they are.
	    /// </summary>
	    public const int PieceScore = 25;
		public const int CollectableBaseScore = 0;
		/// <summary>
		/// The bottom collectable and marshmallow both score 5000, twenty times the lowest non-zero
		/// piece score of 25 and five times SandScore.
		/// </summary>
		public const int BottomCollectableCollectionScore = 5000;
		public const int LineRemoverScore = 50;
		public const int BombScore = 100;
		public const int ColorRemoverScore = 250;
		public const int SandScore = 1000;
		/// <summary>
		/// The zero entries give no points while still keeping a named value for each scoring case.
		/// </summary>
		public const int SeaweedScore = 0;
		public const int MarshmallowCollectionScore = 5000;
		public const int StoneScore = 25;
		public const int LightBonfire = 1000;
		public const int CrabScore = 25;
		public const int ExplodingHazardScore = 0;
		public const int BreakingHazardScore = 25;
		public const int SpawningHazardScore = 25;
		public const int ColorChangingHazardScore = 25;
		public const int TowerHazardScore = 25;
		public const int SpreadingHazardScore = 25;
		public const int SpreadingHazardGeneratorScore = 0;
		public const int OysterScore = 25;
		public const int OysterPearlScore = 100;
		public const int TurtleScore = 25;
	}
	
	/// <summary>
	/// Asset paths relative to a root folder, written with forward slashes and no file extension.
	/// </summary>
	public class ResourcePaths {
		public const string LevelManager = "Prefabs/LevelManagers/LevelManager";
	    public const string LevelEditor = "Prefabs/LevelManagers/LevelEditorManager";
		public const string EditorButton = "Prefabs/Editor/Button";
		public const string LevelEditorHud = "Prefabs/Editor/LevelEditorHud";
		public const string TextMeshPrefab = "Prefabs/Editor/TextMeshPrefab";
	    public const string PiecePrefab = "Prefabs/Pieces/PiecePrefab";
	    public const string EdgeStraightPrefab = "Prefabs/Boarder/Edge-Straight";
	    public const string EdgeConcavePrefab = "Prefabs/Boarder/Edge-Corner-Concave";
	    public const string EdgeConvexPrefab = "Prefabs/Boarder/Edge-Corner-Convex";
		public const string TugWarPrefab = "Prefabs/GameComponents/TugWar";
		public const string WarningLabelPrefab = "Prefabs/GameComponents/WarningLabel";
			
		public const string RotatingParrotPrefab = "Prefabs/GameComponents/ParrotParent";
		public const string ParrotColorBlue = "Models/Parrot/Materials/Blue/parrot-blue-body";
		public const string ParrotColorRed = "Models/Parrot/Materials/Red/parrot-red-body";
		public const string ParrotColorPurple = "Models/Parrot/Materials/Purple/parrot-purple-body";
		public const string ParrotColorGreen = "Models/Parrot/Materials/Green/parrot-green-body";
		public const string TutorialFinger = "Prefabs/GameComponents/TutorialFinger";
		public const string MapBonusBanner = "Prefabs/Map/MapBonusBanner";
		
		/// <summary>
		/// Prefixes, not whole paths; the low-resolution set uses the same name under a low folder.
		/// </summary>
		public const string MapSegmentPngPrefix = "MapSegments/map-islands";
		public const string MapSegmentLowPngPrefix = "MapSegments/low/map-islands";
		
		public const string MapSegmentLevelIconsPrefix = "MapLevels/map-icons";
		
		/// <summary>
		/// Arrays cannot be const in C#, so these are static fields, and their elements can be
		/// reassigned at run time.
		/// </summary>
		public static string[] MenuScreens = new string[] {
            "Prefabs/Menus/TitleScreen",
            "Prefabs/Menus/MapScreen",
            "Prefabs/Menus/LevelHud",
            "Prefabs/Menus/LevelRetryPanel"
        };
        
        public static string[] SubMenuScreens = new string[] {
            "Prefabs/SubMenus/PreLevelPanel",
            "Prefabs/SubMenus/MapInfoPanel",
            "Prefabs/SubMenus/LivesPanel",
            "Prefabs/SubMenus/IAPPanel",
            "Prefabs/SubMenus/MessagePanel",
            "Prefabs/SubMenus/MapSettingsPanel",
            "Prefabs/SubMenus/LevelCompletePanel",
            "Prefabs/SubMenus/LivesRequestPanel",
            "Prefabs/SubMenus/LivesSendPanel",
            "Prefabs/SubMenus/PayWallPanel",
            "Prefabs/SubMenus/PayWallUnlockedPanel",
            "Prefabs/SubMenus/TimedRewardPanel",
            "Prefabs/SubMenus/AidRequestPanel",
            "Prefabs/SubMenus/InviteFriendsPanelDoubleList" , 
            "Prefabs/SubMenus/MenuMorePreBoostersPanel" , 
            "Prefabs/SubMenus/BoosterUnlockedPanel",
            "Prefabs/SubMenus/MenuAreYouEnjoying",
            "Prefabs/SubMenus/MenuRateUs",
            "Prefabs/SubMenus/HudSettingsPanel",
            "Prefabs/SubMenus/HudQuitConfirmPanel",
            "Prefabs/SubMenus/HudMoreBoostersPanel",
            "Prefabs/SubMenus/IAPSpecialOffer",
            "Prefabs/SubMenus/NewLeaderPanel",
            "Prefabs/SubMenus/GuestLoginMenu",
            "Prefabs/SubMenus/LoadingPanel",
            "Prefabs/SubMenus/MoreMovesPanel",
			"Prefabs/SubMenus/InviteFriendsPanelReturnToMap",
			"Prefabs/SubMenus/MenuRecivedLivePanel",
			"Prefabs/SubMenus/HouseAdPanel"
        };
	}
	
	public class Tags {
		public const string GamePiece = "GamePiece";
	}
	
	public class Layers {
		public const string Map = "Map";
	}
	
	public class Timing {
		public const float SubsequentSpecialPieceDelay = 0.6f;
		/// <summary>
		/// One minute; TimeSpan is a struct, which C# does not allow as const, hence static
		/// readonly.
		/// </summary>
		public static readonly System.TimeSpan TimeBetweenTimedRewards = new System.TimeSpan(hours: 0, minutes: 1, seconds: 0);
		/// <summary>
		/// Boosts has its own LineEffectAnimTime of 1 against 3 here, while both
		/// LineEffect2ScaleDelay values are 1.5; the two classes do not share these constants.
		/// </summary>
		public const float LineEffectAnimTime = 3f;
		public const float LineEffect2ScaleDelay = 1.5f;
	}
	
	public class Levels {
		/// <summary>
		/// Both directories end with a slash, so a name can be appended with no separator: adding
		/// LevelNamePrefix gives "Level Data/Level".
		/// </summary>
		public const string LevelDataDirectory = "Level Data/";
		public const string TestLevelDataDirectory = "Level Data/UnitTests/";
		public const string LevelNamePrefix = "Level";
		
		/// <summary>
		/// Uses an editor_ start instead of the avprefs_ start that every PrefKeys entry has.
		/// </summary>
		public const string SavedLevelsKey = "editor_saved_games";
	}
	
	public class Collectables {
		/// <summary>
		/// If the three ice cream timers start together, the fade runs from 0.3 to 0.3 + 0.2 = 0.5
		/// s, ending after the 0.4 s scale.
		/// </summary>
		public const float IceCreamScaleTime = 0.4f;
		public const float IceCreamFadeOutDelay = 0.3f;
		public const float IceCreamFadeOutTime = 0.2f;
		public const float MarshmallowToastTime = 0.5f;
	}
	
	public class Boosts {
		public const float ScoopRemoveTime = 0.5f;
		public const float TentacleMaxLength = 1365f;
		/// <summary>
		/// The jellyfish path spans 25.5 − (−10) = 35.5 units, with the waypoint 17.5 units past
		/// the start.
		/// </summary>
		public const float JellyfishStartPosition = -10;
		public const float JellyfishWaypoint1Position = 7.5f;		// 7.5
		public const float JellyfishEndPosition = 25.5f;			// 25.5
		public const float JellyfishRemoveDistance = 18f;			// 18
		public const float WhaleScaleTime = 0.8f;
		public const float WhaleDelayPieceAnimTime = 0.5f;
		public const float WhaleRotateAmount = -2f;
		public const float WhaleRemoveDelay = 1f;
		public const float WhaleClearDelay = 0.5f;
		public const float ShakeTime = 0.8f;
		public const float ShakeAmount = 20f;
		public const float RockShakeAmount = 0.2f;
		public const float LineRemoveTime = 1f;
		public const float RemoveDelay = 1.8f;
		/// <summary>
		/// Equals StartingBoosterAmount 3 but is its own literal, unlike AmountOfBoostPerPurchase
		/// below, which is bound to it.
		/// </summary>
		public const int AmountOfBoostAvailableWhenUnlocked = 3;
		
		public const float LineEffectAnimTime = 1f;
		public const float LineEffect2ScaleDelay = 1.5f;
		
		// Pre Level Booster Pricing
		public const int PreBooster1PurchaseCost = 9;
		public const int PreBooster2PurchaseCost = 8;
		public const int PreBooster3PurchaseCost = 9;
		public const int PreBooster4PurchaseCost = 9;
		/// <summary>
		/// Bound to StartingBoosterAmount, so both stay 3 unless that default changes.
		/// </summary>
		public const int AmountOfBoostPerPurchase = GameConstants.GameDefaults.StartingBoosterAmount;
		
		// In Game Booster Pricing
		public const int Booster1PurchaseCost = 19;
		public const int Booster2PurchaseCost = 21;
		public const int Booster3PurchaseCost = 23;
		public const int Booster4PurchaseCost = 25;
		public const int Booster5PurchaseCost = 27;
		
		public const float ExtraTime = 15f;			// 15
		
		public const int ExtraMoves = 5;
	}
	
	public class Hazards {
		public const float RearHazardFadeTime = 0.3f;
		public const float FrontHazardFadeTime = 0.3f;
		public const float SwappingHazardRotationTime = 0.4f;
		public const int MineIncreaseAmount = 3;
		public const float PopOffDelay = 2f;
		/// <summary>
		/// Read as a chance, 0.6 is 60 percent.
		/// </summary>
		public const float ChanceToSpawnCollectableIfPresent = 0.6f;
		public const float PearlCrossfadeTime = 0.5f;
		public const float GooSpreadTime = 0.5f;
	}
	
	/// <summary>
	/// The from and away positions sit two screen-edge distances left and right of the resting x of
	/// 0, all at z −0.5. These vectors are built when the class is first used, so that first use
	/// needs a main camera; const members here are copied into their uses and do not trigger it.
	/// </summary>
	public class Animations {
		/// <summary>
		/// Static field initializers run in textual order, so the width cached while building these
		/// vectors is reset to 0 by the m_ScreenWidth initializer below, and the next call measures
		/// again.
		/// </summary>
		public static Vector3 MenuAnimateFromPosition = new Vector3(-ScreenWidth() * 2f, 0f, -0.5f);
		public static Vector3 MenuAnimateToPosition = new Vector3(0, 0f, -0.5f);
		public static Vector3 MenuAnimateAwayPosition = new Vector3(ScreenWidth() * 2f, 0f, -0.5f);
		public const float MenuSpringInTime = 0.6f;
		public const float MenuSineOutTime = 0.25f;
		public const float MenuAnimateInWait = 0.1f;
		public const float ButtonSpringInTime = 0.3f;
		public const float FadeLayerFadeTime = 0.4f;
		
		/// <summary>
		/// Zero means not yet measured, so a measured value of exactly 0 is measured again on every
		/// call.
		/// </summary>
		private static float m_ScreenHeight = 0;
		private static float m_ScreenWidth = 0;

		private static float ScreenHeight(){
			if(m_ScreenHeight == 0){
				Vector3 position = new Vector3(0, Screen.height, 0);
				m_ScreenHeight = Camera.main.ScreenToWorldPoint(position).y;
			}
			
			return m_ScreenHeight;
		}
		
		/// <summary>
		/// Converts the right screen edge, pixel x = Screen.width, to world space and keeps the
		/// world x, measuring once and reusing the cached result.
		/// </summary>
		private static float ScreenWidth(){
			if(m_ScreenWidth == 0){
				Vector3 position = new Vector3(Screen.width, 0, 0);
				// Camera.main must exist here, or the call throws a NullReferenceException.
				m_ScreenWidth = Camera.main.ScreenToWorldPoint(position).x;
			}
			
			return m_ScreenWidth;
		}
	}
}
