using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using TorriRo;
using TorriRo.WindowsPlugin;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The map side's jobs (the map, the pre-level boosters, lives, the paywall, the store, settings, how to play, a booster
	// unlocked, adverts, rate us, the back key and leaving the app) played with the Player's commands by a returning guest
	// whose progress is written in the prefs first, as the game keeps it; then the rules they rest on.
	[Collection("Engine")]
	public class MapTests : GameTest
	{
		const string Guest = "default_";  // the prefix of a guest's keys in the prefs (GameData's default profile)

		readonly TextWriter oldOut = Console.Out;
		readonly StringWriter console = new StringWriter();
		readonly DebugLog log = new DebugLog();
		readonly List<string> urls = new List<string>();

		public MapTests()
		{
			NewAppRun();
			Console.SetOut(console);
			Trace.Listeners.Add(log);
			EngineHost.UrlOpened += urls.Add;
		}

		public override void Dispose()
		{
			EngineHost.UrlOpened -= urls.Add;
			Trace.Listeners.Remove(log);
			base.Dispose();
			Console.SetOut(oldOut);
		}

		#region The map

		[Fact]
		public void P4_MapShowsProgressStarsAndCountersScrollsAndOpensThePreLevelPanel()
		{
			Pref("avprefs_levelscore3", 1400);
			Start(12);

			Assert.Equal("5", Text("LivesButton/Count"));
			Assert.Equal("25", Text("PremiumCurrencyButton/Count"));
			Assert.Equal("0", Text("MessagesButton/Count"));
			Assert.Equal("Full", Text("LifeCounterText"));
			Assert.True(Icon(12).IsEnabled);
			Assert.False(Icon(13).IsEnabled);
			Assert.Equal("level-marker-disabled", Icon(13).LevelIconSprite.CurrentSprite.name);
			Assert.Equal("level-marker-star02", Icon(3).StarSprite.CurrentSprite.name);
			Assert.Null(Icon(40));

			float y = Map.mapScrolling.MapCamera.transform.position.y;
			Do("swipe Level12 down", "wait 2", "swipe Level20 down", "wait 2", "swipe Level24 down", "wait 2");
			Assert.True(Map.mapScrolling.MapCamera.transform.position.y > y + 5f);
			Assert.NotNull(Icon(30));

			Do("tap Level13", "wait 2");
			Assert.Null(Panel<BaseSubMenu>());
			Do("tap Level12", "wait 2");
			Assert.Equal("Level 12", Text("PreLevelPanel(Clone)/LevelText"));
			NoErrors();
		}

		[Fact]
		public void P4_WinningLevel39UnlocksLevel40WithAnimationAndPaysItsCoinsOnce()
		{
			AVPrefs.SetBool("avprefs_hasshownrateme", true);
			Start(39);
			PlayAndWin(39, "tap NextButton");
			while (Map == null)
				EngineHost.Frame();
			Assert.Equal(40, Data.LevelProgress);
			Assert.Equal("level-marker-disabled", Icon(40).LevelIconSprite.CurrentSprite.name);
			Do("wait 2");
			Assert.Equal("level-marker-enabled", Icon(40).LevelIconSprite.CurrentSprite.name);
			Do("wait 3");
			Assert.True(Icon(40).IsEnabled);
			Assert.Equal("1", Text("MessagesButton/Count"));
			Assert.Equal("Level 40", Text("PreLevelPanel(Clone)/LevelText"));

			Do("tap PreLevelPanel(Clone)/CloseButton", "wait 1", "tap MessagesButton", "wait 2", "tap AcceptAllButton", "wait 2");
			Assert.Equal(35, Data.PremiumCurrency);
			PlayAndWin(39);
			Assert.Equal("0", Text("MessagesButton/Count"));
			Assert.Equal(35, Data.PremiumCurrency);
			NoErrors();
		}

		#endregion
		#region The pre-level panel and its boosters

		[Fact]
		public void P5_BoostersUnlockedByProgressAreSelectedUsedUpAndTakeEffect()
		{
			Start(30);
			Do("tap Level30", "wait 2", "tap ColourRemoverBoost", "tap LineRemoverBoost", "tap ExtraMovesBoost");
			Assert.All(Panel<MenuPreLevel>().PreLevelBoosts.Take(3), b => Assert.True(b.isSelected));
			Assert.False(Panel<MenuPreLevel>().PreLevelBoosts[3].gameObject.activeSelf);  // a moves level offers no extra time
			Do("tap PlayButton", "wait 8");
			Assert.Equal("25", Text("Moves/CounterText"));
			PieceObject[] pieces = UnityEngine.Object.FindObjectsOfType<PieceObject>();
			Assert.Contains(pieces, p => p.isColorRemover);
			Assert.Contains(pieces, p => p.isBomb || p.isLineRemover);
			Assert.Equal(new[] { 2, 2, 2, 3 }, Boosters());

			// Level 3 is timed: +15 s, with a bought line remover and the colour remover, which can clear a "+5" shell
			// before the level starts; at progress 12 the colour and line removers are locked
			Restart();
			Pref("avprefs_prelevelboosters1", 0);
			Pref("avprefs_levelprogress", 30);
			Pref("avprefs_pearls", 13);
			Player.Boot();
			Do("tap FrontGuestLogin", "wait 8", "tap Level3", "wait 2", "tap ColourRemoverBoost", "tap LineRemoverBoost", "wait 2", "tap buyButton", "wait 2", "tap ExtraTimeBoost", "tap PlayButton", "wait 1");
			Assert.Equal("1:15", Text("Timer/Timer"));
			Do("wait 8");
			Assert.NotEqual("1:15", Text("Timer/Timer"));  // the timer runs
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<PieceObject>(), p => p.isColorRemover);
			NoErrors();
			Restart();
			Start(12);
			Do("tap Level12", "wait 2", "tap ColourRemoverBoost", "tap LineRemoverBoost");
			Assert.Equal("prelevel-booster-rainbow-small-locked", Panel<MenuPreLevel>().PreLevelBoosts[0].icon.CurrentSprite.name);
			Assert.DoesNotContain(Panel<MenuPreLevel>().PreLevelBoosts, b => b.isSelected);
			NoErrors();
		}

		[Fact]
		public void P5_NoBoosterLeftIsBoughtForCoinsOrOpensTheStoreAndPlayWithoutLivesOpensTheLivesPanel()
		{
			Pref("avprefs_prelevelboosters2", 0);
			Pref("avprefs_lives", 0);
			AVPrefs.SetDateTimeSecure(Guest + "avprefs_nextlifetime", DateTime.Now.AddMinutes(10));
			Start(12, 5);
			Do("tap Level12", "wait 2", "tap ExtraMovesBoost", "wait 2", "tap buyButton", "wait 2");
			Assert.IsType<MenuMapBuyPremiumCurrency>(Panel<BaseSubMenu>());
			Data.AddPremiumCurrency(20);
			Do("tap IAPPanel(Clone)/CloseButton", "wait 2", "tap buyButton", "wait 2");
			Assert.Equal(16, Data.PremiumCurrency);
			Assert.Equal(3, Data.GetPreLevelBooster(ePreLevelBoostType.ExtraMoves));
			Assert.True(Panel<MenuPreLevel>().PreLevelBoosts[2].isSelected);

			Do("tap PlayButton", "wait 2");
			Assert.IsType<MenuMapLives>(Panel<BaseSubMenu>());
			Do("tap RefillButton", "wait 2");
			Assert.Equal(5, Lives.Lives);
			Assert.Equal(7, Data.PremiumCurrency);
			Assert.True(Panel<MenuPreLevel>().PreLevelBoosts[2].isSelected);
			Do("tap PlayButton", "wait 8");
			Assert.Equal("30", Text("Moves/CounterText"));
			NoErrors();
		}

		#endregion
		#region Lives

		[Fact]
		public void P14_LivesCatchUpForTimeAwayAndKeepRegeneratingUpToTheMaximumButNotForAHandEditedTime()
		{
			Pref("avprefs_lives", 1);
			AVPrefs.SetDateTimeSecure(Guest + "avprefs_nextlifetime", DateTime.Now.AddMinutes(-30));
			Start(12);
			Assert.Equal(3, Lives.Lives);
			Assert.InRange(Lives.TimeUntilNextLife, 19 * 60f, 20 * 60f);

			Do("pause");
			AVPrefs.SetDateTimeSecure(Guest + "avprefs_nextlifetime", DateTime.Now.AddSeconds(3));
			Do("resume", "wait 4");
			Assert.Equal(4, Lives.Lives);
			Assert.Equal("4", Text("LivesButton/Count"));
			Assert.InRange(Lives.TimeUntilNextLife, 24 * 60f, 25 * 60f);

			// The next run, with the next-life time moved back by hand in the prefs file: it is not believed, no life comes
			NoErrors();
			Restart();
			string prefs = Path.Combine(folder, "PlayerPrefs.txt");
			string[] lines = File.ReadAllLines(prefs);
			int at = Array.FindIndex(lines, l => l.Split('\t')[1] == Guest + "avprefs_nextlifetime");
			lines[at] = lines[at].Substring(0, lines[at].LastIndexOf('\t') + 1) + DateTime.Now.AddHours(-3).ToBinary();
			File.WriteAllLines(prefs, lines);
			Login();
			Assert.Equal(4, Lives.Lives);

			Do("pause");
			AVPrefs.SetDateTimeSecure(Guest + "avprefs_nextlifetime", DateTime.Now.AddHours(-3));
			Do("resume", "wait 1");
			Assert.Equal(5, Lives.Lives);
			Assert.Equal("Full", Text("LifeCounterText"));

			// The life a level takes comes back while it is played: winning it gives none beyond the maximum
			Do("tap Level2", "wait 2", "tap PlayButton", "wait 8", "pause");
			AVPrefs.SetDateTimeSecure(Guest + "avprefs_nextlifetime", DateTime.Now.AddSeconds(-1));
			Do("resume", "wait 1");
			Assert.Equal(5, Lives.Lives);
			Singleton<ScoreManager>.Instance.AddFixedValueToScore(50000);
			UnityEngine.Object.FindObjectOfType<LevelCompleteCheck>().AddMoveBonus(-int.Parse(Text("Moves/CounterText")));
			Singleton<GridManager>.Instance.InvokeEndConditions();
			Do("wait 12");
			Assert.IsType<LevelCompletePopup>(Panel<BaseSubMenu>());
			Assert.Equal(5, Lives.Lives);
			NoErrors();
		}

		[Fact]
		public void P14_RefillAndTheMaximumOfEightForCoinsKeptAfterARestartAndOneVideoAnHour()
		{
			Pref("avprefs_lives", 2);
			AVPrefs.SetDateTimeSecure(Guest + "avprefs_nextlifetime", DateTime.Now.AddMinutes(10));
			Start(12, 120);
			Do("tap LivesButton", "wait 2", "tap RefillButton", "wait 2");
			Assert.Equal(5, Lives.Lives);
			Assert.Equal(111, Data.PremiumCurrency);
			Assert.Null(AVUnityAdManager.Instance.OnRewardVideoFinished);  // the closed panel no longer waits for a video
			Do("tap LivesButton", "wait 2", "tap PermanentlyIncreaseButton", "wait 2");
			Assert.Equal(8, Lives.Lives);
			Assert.Equal(12, Data.PremiumCurrency);

			// After a restart the maximum is still 8: 6 lives and one more for the 10 minutes away
			Restart();
			Pref("avprefs_lives", 6);
			AVPrefs.SetDateTimeSecure(Guest + "avprefs_nextlifetime", DateTime.Now.AddMinutes(-10));
			Login();
			Assert.Equal(8, Lives.MaxLives);
			Assert.Equal(7, Lives.Lives);
			Do("tap LivesButton", "wait 2", "tap watchVideoBtn", "wait 2");
			Assert.Equal(8, Lives.Lives);
			Assert.IsType<RecivedLifeFromVideo>(Panel<BaseSubMenu>());
			Do("tap YesButton", "wait 2", "tap LivesButton", "wait 2");
			Assert.Null(Find("watchVideoBtn"));
			NoErrors();
		}

		#endregion
		#region The paywall at level 36

		[Fact]
		public void P15_PaywallAt36OpensForNineCoinsOrTheStoreWhenShort()
		{
			Start(36, 5);
			Do("tap Level36", "wait 2");
			Assert.IsType<MenuMapPayWall>(Panel<BaseSubMenu>());
			Do("tap GetTicketsButton", "wait 2");
			Assert.IsType<MenuMapBuyPremiumCurrency>(Panel<BaseSubMenu>());
			Data.AddPremiumCurrency(20);
			Do("key Escape", "wait 2", "tap GetTicketsButton", "wait 2");
			Assert.Equal(16, Data.PremiumCurrency);
			Assert.False(Data.IsLevelPayWallBlocked(36));
			Assert.Equal("Level 36", Text("PreLevelPanel(Clone)/LevelText"));
			NoErrors();
		}

		[Fact]
		public void P15_PaywallOpensAfterTheWaitOnlyOnAKnownServerTime()
		{
			AVPrefs.SetDouble(Guest + "avprefs_paywalllevelstime0", UnixNow() - 25 * 3600);
			Start(36);
			Do("tap Level36", "wait 2");
			Assert.IsType<MenuMapPayWall>(Panel<BaseSubMenu>());
			Assert.Equal("No internet connection", Text("NoInternetText"));

			Do("tap PayWallPanel(Clone)/CloseButton", "wait 2");
			Data.IsOnline = true;  // as the server's static/time reply sets it (ServerInterface.GetServerTime)
			Do("tap Level36", "wait 2");
			Assert.IsType<MenuMapPayWallUnlocked>(Panel<BaseSubMenu>());
			Assert.False(Data.IsLevelPayWallBlocked(36));
			Do("tap ContinueButton", "wait 2");
			Assert.Equal("Level 36", Text("PreLevelPanel(Clone)/LevelText"));
			NoErrors();
		}

		#endregion
		#region The store

		[Fact]
		public void P16_StoreListsPricedPacksAnswersUnpaidAndOnlyATestsOwnPaymentAddsCoinsAndTheReward()
		{
			Start(12);
			Do("tap PremiumCurrencyButton", "wait 2");
			Assert.Equal("50", Text("Coins2/title"));
			Assert.Equal("$2.99", Text("Coins2/price"));
			Do("tap Coins2", "wait 1");
			Assert.Contains("AVWP8InAppPurchase.RequestPurchase tropicaltrip.coins2", log.Text);
			Assert.Equal(25, Data.PremiumCurrency);
			Assert.IsType<MenuMapBuyPremiumCurrency>(Panel<BaseSubMenu>());

			AVWP8InAppPurchase.Instance.OnInAppPurchaseSuccess("tropicaltrip.coins2");
			Do("wait 2");
			Assert.Equal(75, Data.PremiumCurrency);
			Assert.Single(Data.LocalInboxMessages, m => m.LocalType == UserAidMessage.LocalMessageType.FirstPurchaseReward);
			Assert.Null(Panel<BaseSubMenu>());
			NoErrors();
		}

		[Fact]
		public void P16_SpecialOfferShowsOnTheMapAfterAFailedLevelAndIsNotPaid()
		{
			Start(12);
			Do("tap Level3", "wait 2", "tap PlayButton", "wait 75", "tap DontContinueButton", "wait 2", "tap ContinueButton", "wait 4");
			Assert.Equal("Only $0.99", Text("currentPriceText"));
			Do("tap buyButton", "wait 1");
			Assert.IsType<HudSpecialOffer>(Panel<BaseSubMenu>());
			Assert.Equal(25, Data.PremiumCurrency);
			NoErrors();
		}

		#endregion
		#region Settings, how to play

		[Fact]
		public void P18_SettingsToggleSoundAndNotificationsReportTheLinksAndUnlockAll_P19_HowToPlayPages()
		{
			Start(12);
			Do("tap SettingsButton", "wait 2", "tap MusicToggle", "tap SfxToggle", "tap NotificationsToggle", "tap ContactUsButton", "tap PrivacyPolicyButton", "tap UnlockAllLevels", "wait 1");
			Assert.True(Singleton<SoundController>.Instance.musicIsMuted);
			Assert.True(Singleton<SoundController>.Instance.sfxIsMuted);
			Assert.False(Data.NotificationsEnabled);
			Assert.Equal("Notifications Off", Text("NotificationsText"));
			Assert.StartsWith("mailto:support@studio.example?subject=Tropical%20Trip%20(", urls[0]);
			Assert.Equal("http://studio.example/privacy.php", urls[1]);
			Assert.True(Icon(20).IsEnabled);

			Do("tap MapSettingsPanel(Clone)/CloseButton", "wait 2", "tap InfoButton", "wait 2");
			Assert.Equal("1/3", Text("PageNumber"));
			Do("tap NextPageButton", "tap NextPageButton");
			Assert.Equal("3/3", Text("PageNumber"));
			Assert.StartsWith("Clear sand", Text("Page3"));
			Do("tap LastPageButton");
			Assert.Equal("2/3", Text("PageNumber"));
			NoErrors();
		}

		#endregion
		#region Booster unlocked, adverts, rate us

		[Fact]
		public void P24_WinningLevel14AnnouncesTheLineRemoverAndPreselectsItForLevel15()
		{
			AVPrefs.SetBool("avprefs_hasshownrateme", true);
			Start(14);
			PlayAndWin(14);
			Assert.IsType<MenuBoosterUnlocked>(Panel<BaseSubMenu>());
			Assert.Equal("Striped Shell", Text("bottomText"));
			Do("tap okButton", "wait 5");
			Assert.Equal("Level 15", Text("PreLevelPanel(Clone)/LevelText"));
			Assert.True(Panel<MenuPreLevel>().PreLevelBoosts[1].isSelected);
			NoErrors();
		}

		[Fact]
		public void P25_AdvertsPastLevel15NotOnTheFirstMapShowAtMostEveryTenMinutesThenTheHouseAdvert()
		{
			Start(20);
			Assert.True(Data.nextInterstitialTime < DateTime.Now);
			PlayAndQuit(20);
			Assert.Contains("AVInterstitialManager: ShowInterstitial", log.Text);
			Assert.True(Data.nextInterstitialTime > DateTime.Now.AddMinutes(9));
			PlayAndQuit(20);
			Assert.Single(log.Lines, l => l.Contains("ShowInterstitial"));

			Data.nextInterstitialTime = DateTime.Now;
			PlayAndQuit(20);
			Assert.IsType<HouseAdDisplay>(Panel<BaseSubMenu>());
			Do("tap HouseAdPanel(Clone)/CloseButton", "wait 2");
			Assert.IsType<MenuPreLevel>(Panel<BaseSubMenu>());
			NoErrors();
		}

		[Fact]
		public void P26_RateUsAfterAWinPastLevel7OpensTheStoresReviewPageOnlyOnce()
		{
			Start(8);
			PlayAndWin(8, "tap NextButton", "wait 2");
			Assert.IsType<MenuAreYouEnjoying>(Panel<BaseSubMenu>());
			Assert.True(Data.HasSeenRateMePopup());
			Do("key Escape", "wait 1", "tap YesButton", "wait 2");  // the back key does nothing once the level has ended
			Assert.IsType<MenuRateUs>(Panel<BaseSubMenu>());
			Do("tap MenuRateUs(Clone)/YesButton", "wait 6");
			Assert.Contains("OpenMarketplaceForReview", log.Text);
			Assert.IsType<MenuMap>(MenuManager.Instance.GetCurrentMenu());

			PlayAndWin(8, "tap NextButton", "wait 6");
			Assert.IsType<MenuMap>(MenuManager.Instance.GetCurrentMenu());
			NoErrors();
		}

		#endregion
		#region Back key, leaving and returning, orientation

		[Fact]
		public void P28_BackKeyClosesEachPanelThenAsksToQuit()
		{
			Start(36);
			foreach (string button in new[] { "Level12", "LivesButton", "PremiumCurrencyButton", "MessagesButton", "InfoButton", "SettingsButton", "Level36" })
			{
				Do("tap " + button, "wait 2");
				Assert.NotNull(Panel<BaseSubMenu>());
				Do("key Escape", "wait 2");
				Assert.Null(Panel<BaseSubMenu>());
			}
			Do("tap LivesButton", "wait 2", "tap PermanentlyIncreaseButton", "wait 2", "key Escape", "wait 2");
			Assert.IsType<MenuMapLives>(Panel<BaseSubMenu>());

			// A tap beside the panels closes them all: the back key then closes the next panel, reopening none of them
			Do("tap PermanentlyIncreaseButton", "wait 2", "tap FadeLayer", "wait 2", "tap SettingsButton", "wait 2", "key Escape", "wait 2");
			Assert.Null(Panel<BaseSubMenu>());

			Do("key Escape");
			Assert.Contains("[dialog] Quit: Are you sure you want to quit? [1 YES | 2 NO]", console.ToString());
			Do("send AVMsgBox DialogResponse NO", "wait 1");
			Assert.IsType<MenuMap>(MenuManager.Instance.GetCurrentMenu());
			NoErrors();
		}

		[Fact]
		public void P28_LeavingSavesAndSchedulesNotificationsAndOnReturnTheHostTurnsTheMap()
		{
			Pref("avprefs_lives", 3);
			AVPrefs.SetDateTimeSecure(Guest + "avprefs_nextlifetime", DateTime.Now.AddMinutes(20));
			Start(12);
			Do("pause");
			Assert.Equal(24, log.Lines.Count(l => l.Contains("Notifications.ScheduleLocalNotification")));
			Assert.Contains("default_avprefs_nextlifetime", File.ReadAllText(Path.Combine(folder, "PlayerPrefs.txt")));

			Do("resume", "wait 1", "send OrientationManager OrientationDidChange 3", "wait 1");
			Assert.Equal(OrientationManager.eDeviceOrientation.LandscapeLeft, Singleton<OrientationManager>.Instance.GetOrientation());
			Assert.Equal(90f, Map.mapScrolling.MapCamera.transform.eulerAngles.z, 1);
			NoErrors();
		}

		#endregion
		#region The rules

		[Fact]
		public void Rules_CoinsNeverGoBelowZero()
		{
			Start(12);
			Assert.False(Data.ConsumePremiumCurrency(26));
			Assert.Equal(25, Data.PremiumCurrency);
			Assert.True(Data.ConsumePremiumCurrency(25));
			Assert.False(Data.CanAffordPremiumCurrency(1));
		}

		[Fact]
		public void Rules_BoostersUnlockByProgressAndThePaywallDecidesOnCoinsTimeAndProgress()
		{
			Start(9);
			Assert.DoesNotContain(Enum.GetValues(typeof(ePreLevelBoostType)).Cast<ePreLevelBoostType>(), Data.IsPreLevelBoosterUnlocked);
			Assert.Equal(new[] { 28, 15, 10, 10 }, Enumerable.Range(0, 4).Select(i => Data.GetPreLevelBoosterUnlockLevel((ePreLevelBoostType)i)));
			Assert.Equal(new[] { 7, 12, 23, 37, 45 }, Enumerable.Range(0, 5).Select(i => Data.GetInLevelBoosterUnlockLevel((eInLevelBoostType)i)));
			Assert.True(Data.IsInLevelBoosterUnlocked(eInLevelBoostType.RemoveSingleShell));
			Assert.False(Data.IsInLevelBoosterUnlocked(eInLevelBoostType.RemoveRow));

			Assert.False(Data.IsLevelPayWallBlocked(35));
			Assert.True(Data.IsLevelPayWallBlocked(36));
			Assert.True(Data.IsLevelPayWallBlocked(51));
			Assert.InRange(Data.GetPaywallTime(36), UnixNow() - 5, UnixNow() + 5);
			Data.UnlockPayWall();
			Assert.True(Data.IsLevelPayWallBlocked(36));
			Restart();
			Start(51);
			Assert.Equal(2, Data.GetPayWallTimeMultiplyer());
			Assert.True(Data.IsLatestLevelPayWallBlocked());
			Data.UnlockPayWall();
			Assert.False(Data.IsLatestLevelPayWallBlocked());
			Assert.True(Data.IsLevelPayWallBlocked(36));
		}

		[Fact]
		public void Rules_AFadedMenuChangeAskedForDuringAnotherFadeHappensAfterIt()
		{
			Start(12);
			int done = 0;
			MenuManager.Instance.PushMenu(eMenus.LevelFailedScreen, true, () => done++);
			MenuManager.Instance.PopMenu(true, true, () => done++);
			Do("wait 2");
			Assert.Equal(2, done);
			Assert.IsType<MenuMap>(MenuManager.Instance.GetCurrentMenu());
		}

		#endregion

		// ---- the player ----

		// A returning guest with this progress and coins in the prefs taps "play as guest" and comes to the map
		static void Start(int progress, int coins = 25)
		{
			Pref("avprefs_levelprogress", progress);
			Pref("avprefs_pearls", coins);
			Login();
		}

		static void Login()
		{
			Player.Boot();
			Do("tap FrontGuestLogin", "wait 2", "tap GuestLoginButton", "wait 8");
			Assert.IsType<MenuMap>(MenuManager.Instance.GetCurrentMenu());
		}

		// The player quits the app (the prefs are saved) and starts it again
		static void Restart()
		{
			EngineHost.Quit();
			EngineHost.Reset();
			NewAppRun();
		}

		// Plays the (plain moves) level from its icon to its end with a winning score: the score as matches add it, the
		// moves used up as swaps use them; the game ends the level, shows the level-complete panel, then Next is tapped
		static void PlayAndWin(int level, params string[] next)
		{
			ClosePanel();
			Do("tap Level" + level, "wait 2", "tap PlayButton", "wait 8");
			Singleton<ScoreManager>.Instance.AddFixedValueToScore(50000);
			UnityEngine.Object.FindObjectOfType<LevelCompleteCheck>().AddMoveBonus(-int.Parse(Text("Moves/CounterText")));
			Singleton<GridManager>.Instance.InvokeEndConditions();
			Do("wait 12");
			Assert.IsType<LevelCompletePopup>(Panel<BaseSubMenu>());
			Do(next.Length > 0 ? next : new[] { "tap NextButton", "wait 3" });
		}

		static void PlayAndQuit(int level)
		{
			ClosePanel();
			Do("tap Level" + level, "wait 2", "tap PlayButton", "wait 8", "key Escape", "wait 2", "tap quitButton", "wait 2", "tap HudQuitConfirmPanel(Clone)/quitButton", "wait 6");
		}

		static void ClosePanel()
		{
			if (Panel<BaseSubMenu>() != null)
				Do("key Escape", "wait 1");
		}

		// Each test is a new run of the app: what the game keeps for one run is cleared
		static void NewAppRun()
		{
			BaseMenu.IsInAnimatedTransition = false;
			foreach (string name in new[] { "hasShownSpecialOfferOneOnAppRun", "adCount" })
			{
				FieldInfo field = typeof(MenuMap).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
				field.SetValue(null, Activator.CreateInstance(field.FieldType));
			}
		}

		static void Pref(string key, int value)
		{
			AVPrefs.SetInt(Guest + key, value);
		}

		static double UnixNow()
		{
			return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		static GameData Data { get { return Singleton<GameData>.Instance; } }
		static LivesHandler Lives { get { return Singleton<LivesHandler>.Instance; } }
		static MenuMap Map { get { return MenuManager.Instance.GetCurrentMenu() as MenuMap; } }
		static MapLevelIcon Icon(int level) { return Map.MapIcons.GetMapLevelIconAtIndex(level - 1); }
		static T Panel<T>() where T : BaseSubMenu { return MenuManager.Instance.GetCurrentMenu().GetCurrentSubMenu() as T; }

		static int[] Boosters()
		{
			return Enumerable.Range(0, 4).Select(i => Data.GetPreLevelBooster((ePreLevelBoostType)i)).ToArray();
		}

		// What part 001 and the framework log through System.Diagnostics.Debug
		sealed class DebugLog : TraceListener
		{
			public readonly List<string> Lines = new List<string>();
			public string Text { get { return string.Join("\n", Lines); } }
			public override void Write(string message) { Lines.Add(message); }
			public override void WriteLine(string message) { Lines.Add(message); }
		}
	}
}
