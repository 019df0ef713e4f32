using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using TorriRo;
using TorriRo.WindowsPlugin;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The online jobs, played from the title screen as the Player plays them, against the stand-in game server
	// (stubs/GameServer) started by each test on a free local port and the stand-in Facebook account.
	[Collection("Engine")]
	public class OnlineTests : GameTest
	{
		const string Me = "100000000000001";
		static readonly string[] Friends = { "100000000000002", "100000000000003", "100000000000004" };

		readonly string oldAccountFile = Environment.GetEnvironmentVariable("FB_ACCOUNT_FILE");
		readonly TextWriter oldOut = Console.Out;
		readonly TextWriter oldError = Console.Error;
		readonly StringWriter console = new StringWriter();
		readonly string requestTag = Guid.NewGuid().ToString("N").Substring(0, 8);
		StandInServer server;

		public OnlineTests()
		{
			Console.SetOut(console);
			Console.SetError(console);
			EngineHost.Verbose = true;
			Environment.SetEnvironmentVariable("FB_ACCOUNT_FILE", WriteAccount());
			FreshDevice("device1");
		}

		public override void Dispose()
		{
			SignOut();
			ResetEngine();
			if (server != null)
				server.Dispose();
			EngineHost.Verbose = false;
			Console.SetOut(oldOut);
			Console.SetError(oldError);
			Environment.SetEnvironmentVariable("FB_ACCOUNT_FILE", oldAccountFile);
			base.Dispose();
		}

		#region Facebook login from the title screen

		[Fact]
		public void P2_FirstFacebookLoginCreatesTheUserShowsLoadingThenLevelOneAndAddsTheFacebookReward()
		{
			StartServer();
			Boot();

			Tap("FrontFacebookLogin");
			Assert.Equal("Logging into Facebook...", LoadingText());
			Run(3f);

			Assert.True(server.Call("user/recover", Me)["o"].GetValue<bool>());
			Assert.IsType<MenuLevelHud>(MenuManager.Instance.GetCurrentMenu());
			Assert.Equal(1, Singleton<GridManager>.Instance.CurrentLevel);
			Assert.Single(GameData.Instance.LocalInboxMessages, m => m.LocalType == UserAidMessage.LocalMessageType.FacebookReward);
			Assert.True(GameData.Instance.HasReceivedFacebookReward());
			NoErrorsNorFailedReplies();
		}

		[Fact]
		public void P2_ReturningFacebookUserIsRecoveredOnANewDeviceAndGoesToTheMap()
		{
			StartServer();
			server.CreateUser(Me);
			server.Call("user/save", Me, "l", "5", "s", SaveJson(5, 40, new[] { 900, 800, 700, 600 }));
			server.ClearLog();
			Boot();

			Tap("FrontFacebookLogin");
			Run(3f);

			Assert.Contains("user/recover,message/inbox,chest/check", server.Log());
			Assert.DoesNotContain("user/create", server.Log());
			OnMenu<MenuMap>();
			Assert.Equal(5, GameData.Instance.LevelProgress);
			Assert.Equal(40, GameData.Instance.PremiumCurrency);
			Assert.Equal(800, GameData.Instance.GetHighScore(2));
			Assert.DoesNotContain(GameData.Instance.LocalInboxMessages, m => m.LocalType == UserAidMessage.LocalMessageType.FacebookReward);
			Assert.True(GameData.Instance.IsOnline && Math.Abs(GameData.Instance.TimeOffset) < 60);  // the server's time was read
			NoErrorsNorFailedReplies();
		}

		[Fact]
		public void P2_WithoutTheServerTheLoginEndsOnTheRetryDialog()
		{
			Boot();

			Tap("FrontFacebookLogin");
			Run(3f);

			Answer("Unable to Connect: Unable to reach the cloud save. Would you like to retry?", "CUSTOM_BUTTON_ONE");
			Run(2f);
			OnMenu<MenuTitle>();
			Assert.Null(SubMenu());
			Assert.False(AVFacebook.Instance.IsLoggedIn());

			// Retry, with the server back, logs in
			Tap("FrontFacebookLogin");
			Run(3f);
			StartServer();
			Answer("Unable to Connect", "CUSTOM_BUTTON_TWO");
			Run(3f);
			Assert.True(ServerInterface.IsLoggedIn());
			Assert.True(server.Call("user/recover", Me)["o"].GetValue<bool>());
			NoErrorsNorFailedReplies();
		}

		[Fact]
		public void P2_AServerReplyThatCannotBeReadEndsTheLoginOnTheTitle()
		{
			using (HttpListener notTheServer = new HttpListener())
			{
				notTheServer.Prefixes.Add("http://127.0.0.1:" + OnlineTestSetting.Port + "/");
				notTheServer.Start();
				notTheServer.BeginGetContext(Reply, notTheServer);
				Boot();
				Tap("FrontFacebookLogin");
				Run(3f);
			}
			OnMenu<MenuTitle>();
			Assert.Null(SubMenu());  // not left loading
			Assert.False(AVFacebook.Instance.IsLoggedIn());
		}

		// Every request gets a page that is not the server's reply
		static void Reply(IAsyncResult request)
		{
			HttpListener listener = (HttpListener)request.AsyncState;
			if (!listener.IsListening)
				return;
			HttpListenerContext context = listener.EndGetContext(request);
			listener.BeginGetContext(Reply, listener);
			byte[] page = System.Text.Encoding.UTF8.GetBytes("<html>Please sign in to the network</html>");
			context.Response.OutputStream.Write(page, 0, page.Length);
			context.Response.Close();
		}

		#endregion

		#region Cloud save

		[Fact]
		public void P3_ProgressScoresCoinsAndBoostersAreSavedAfterALevelAndASecondDeviceGetsThem()
		{
			StartServer();
			Boot();
			Tap("FrontFacebookLogin");
			Run(3f);
			GameData.Instance.ConsumePremiumCurrency(9);
			GameData.Instance.ConsumePreLevelBooster(ePreLevelBoostType.ExtraMoves);
			FinishLevel(1, 3, 5000);

			JsonObject stored = server.Users()[Me].AsObject();
			JsonNode save = JsonNode.Parse((string)stored["Save"]);
			Assert.Equal(2, (int)stored["LevelProgress"]);
			Assert.Equal("5000", (string)save["Scores"][0]);
			Assert.Equal("16", (string)save["PremiumCurrency"]);
			Assert.Equal("2", (string)save["PreLevelBoosters"][(int)ePreLevelBoostType.ExtraMoves]);
			Assert.Equal(5000, (int)stored["Scores"]["1"]);

			FreshDevice("device2");
			Boot();
			Tap("FrontFacebookLogin");
			Run(3f);
			OnMenu<MenuMap>();
			Assert.Equal(2, GameData.Instance.LevelProgress);
			Assert.Equal(5000, GameData.Instance.GetHighScore(1));
			Assert.Equal(16, GameData.Instance.PremiumCurrency);
			Assert.Equal(2, GameData.Instance.GetPreLevelBooster(ePreLevelBoostType.ExtraMoves));
			NoErrorsNorFailedReplies();
		}

		[Fact]
		public void P3_MergeKeepsTheHigherScoreAndTakesProgressAndCoinsOnlyFromAServerSaveThatIsNotBehind()
		{
			StartServer();
			server.CreateUser(Me);

			// The server is behind this device: only its higher score is taken
			server.Call("user/save", Me, "l", "4", "s", SaveJson(4, 99, new[] { 3000, 100, 100 }, 1));
			LocalProfile(6, 50, new[] { 1000, 9000, 500, 500, 500 }, 7);
			Boot();
			Tap("FrontFacebookLogin");
			Run(3f);
			Assert.Equal(3000, GameData.Instance.GetHighScore(1));
			Assert.Equal(9000, GameData.Instance.GetHighScore(2));
			Assert.Equal(6, GameData.Instance.LevelProgress);
			Assert.Equal(50, GameData.Instance.PremiumCurrency);
			Assert.Equal(7, GameData.Instance.GetPreLevelBooster(ePreLevelBoostType.ColourRemover));

			// The server is ahead (another device played on): progress, coins and boosters come from it, scores still by the higher
			server.Call("user/save", Me, "l", "40", "s", SaveJson(40, 99, Enumerable.Range(1, 39).Select(l => l == 2 ? 100 : 2000).ToArray(), 1));
			FreshDevice("device1");
			Boot();
			Tap("FrontFacebookLogin");
			Run(3f);
			Assert.Equal(40, GameData.Instance.LevelProgress);
			Assert.Equal(99, GameData.Instance.PremiumCurrency);
			Assert.Equal(1, GameData.Instance.GetPreLevelBooster(ePreLevelBoostType.ColourRemover));
			Assert.Equal(2000, GameData.Instance.GetHighScore(1));
			Assert.Equal(9000, GameData.Instance.GetHighScore(2));
			Assert.False(GameData.Instance.IsLevelPayWallBlocked(36));

			// This device's higher score goes to the board at login
			Assert.Equal(9000, (int)server.Users()[Me]["Scores"]["2"]);
			NoErrorsNorFailedReplies();
		}

		[Fact]
		public void P3_AFirstFacebookLoginOnADeviceKeptForAnotherPlayerStartsANewProfileFromNothing()
		{
			StartServer();
			const string Other = "100000000000009";
			AVPrefs.SetString("avprefs_dpaid", Other);
			AVPrefs.SetBool(Other + "avprefs_profileused", true);
			AVPrefs.SetInt(Other + "avprefs_levelprogress", 40);
			AVPrefs.SetInt(Other + "avprefs_levelstars1", 3);
			AVPrefs.SetBool(Other + "avprefs_paywalllevels0", true);
			PlayAsGuest(40);
			Assert.Equal(3, GameData.Instance.TotalNumberOfStars);

			Tap("SettingsButton");
			Run(1f);
			Tap("FacebookConnectToggle");
			Run(3f);
			Assert.True(ServerInterface.IsLoggedIn());
			Assert.Equal(1, GameData.Instance.LevelProgress);
			Assert.Equal(0, GameData.Instance.TotalNumberOfStars);
			Assert.Equal(0, AVPrefs.GetInt(Me + "avprefs_levelstars1", -1));
			Assert.False(AVPrefs.GetBool(Me + "avprefs_paywalllevels0", true));
			NoErrorsNorFailedReplies();
		}

		#endregion

		#region Lives from friends

		[Fact]
		public void P14_AskFriendsForLivesSendsARequestToEachFriend()
		{
			StartServer();
			LoginToMap(5);

			Tap("LivesButton");
			Run(1f);
			Tap("AskFriendsButton");
			Run(2f);
			Assert.Equal(5, FriendTiles().Count(t => t.isSelected));
			Tap("SendToSelectedButton");
			Run(1f);

			Answer("Success: Your request for lives has been sent.", "OK");
			Run(1f);
			foreach (string friend in Friends)
				Assert.Contains(Inbox(friend), m => (string)m["fId"] == Me && (string)m["c"] == "hr");
			NoErrorsNorFailedReplies();
		}

		[Fact]
		public void P14_SendLivesGivesEachSelectedFriendALife()
		{
			StartServer();
			AVPrefs.SetInt("avprefs_allusersessions", 1);
			AVPrefs.Save();
			LoginToMap(5);

			// On the second session the send-lives panel opens by itself
			Assert.IsType<MenuMapSendLives>(SubMenu());
			Run(1f);
			Tap("SendToSelectedButton");
			Run(1f);
			Answer("Success: Your lives have been sent.", "OK");
			Run(1f);
			foreach (string friend in Friends)
			{
				Assert.Single(Inbox(friend), m => (string)m["fId"] == Me && (string)m["c"] == "hs");
				Assert.True(GameData.Instance.HasSentLifeToUserToday(friend));
			}
			NoErrorsNorFailedReplies();
		}

		#endregion

		#region Inbox

		[Fact]
		public void P17_InboxMessagesAreAcceptedOneByOneOrAllAndGrantWhatTheySay()
		{
			StartServer();
			SeedFriendsOnServer();
			server.Call("aid/sendAid", Friends[0], "rId", Me, "c", "hs");
			server.Call("aid/sendRequest", Friends[1], "rId", Me, "c", "hr", "l", "1");
			AddAppRequest(Friends[2], "HELP_REQ");
			AVPrefs.SetBool("avprefs_purchasereward", true);
			AVPrefs.SetInt("avprefs_purchaserewardamount", 25);
			LocalProfile(5, 40, new[] { 1000, 1000, 1000, 1000 }, 3, 2, "0||901||", "6||902||10", "1||903||");
			server.CreateUser(Me);
			Boot();
			Tap("FrontFacebookLogin");
			Run(3f);
			Assert.Equal("6", OnMenu<MenuMap>().MessagesButton.label.text);

			// Local messages first (the Facebook bonus, a level's coins, the first purchase bonus, a friend's Facebook
			// request for help), then the server's (a life sent, a life asked for)
			Tap("MessagesButton");
			Run(1f);
			List<MessageInboxTile> tiles = Tiles();
			Assert.Equal(new[] { "Facebook Bonus", "Level Unlock Bonus", "Dan Reef", "Ben Coral", "Cleo Lagoon" },
				tiles.Where((t, i) => i != 2).Select(t => t.TileTitle.text));
			Assert.Equal("Bonus Reward", tiles[2].TileTitle.text);
			Assert.Equal("Thanks for connecting to Facebook! Here are 25 free coins.", tiles[0].messageBody.text);
			Assert.Equal("needs your help to unlock the next island.", tiles[3].messageBody.text);
			Assert.Equal("has sent you a life.", tiles[4].messageBody.text);
			Assert.Equal("has asked you for a life.", tiles[5].messageBody.text);

			// One: the Facebook bonus only
			Tap("SelectButton", tiles[0]);
			Tap("SendButton");
			Run(1f);
			Assert.Equal(65, GameData.Instance.PremiumCurrency);
			Assert.Equal(5, GameData.Instance.LocalInboxMessages.Count + GameData.Instance.UserInboxMessages.Count);

			// All the rest: 10 + 25 coins, a life; a life goes back to Cleo; Dan's request is answered on Facebook
			Tap("MessagesButton");
			Run(1f);
			Assert.Equal(5, Tiles().Count);
			Tap("AcceptAllButton");
			Run(2f);
			Assert.Equal(100, GameData.Instance.PremiumCurrency);
			Assert.Equal(3, Singleton<LivesHandler>.Instance.Lives);
			Assert.Empty(GameData.Instance.LocalInboxMessages);
			Assert.Empty(GameData.Instance.UserInboxMessages);
			Assert.Empty(Inbox(Me));
			Assert.Contains(Inbox(Friends[1]), m => (string)m["fId"] == Me && (string)m["c"] == "hs");
			List<AVFacebookRequestItem> requests = null;
			AVFacebook.Instance.GetAppRequests(list => requests = list);
			Assert.DoesNotContain(requests, r => r.data == "HELP_REQ");
			NoErrorsNorFailedReplies();
		}

		#endregion

		#region Paywall

		[Fact]
		public void P15_ThreeFriendsHelpOpensThePaywall()
		{
			StartServer();
			AddAppRequest(Friends[0], "HELP_RCVD");
			AddAppRequest(Friends[0], "HELP_RCVD");
			AddAppRequest(Friends[1], "HELP_RCVD");
			LoginToMap(36);

			// Two friends have helped (Ben's second help counts for nothing): still closed, the panel names them and asks friends for the third
			Assert.True(GameData.Instance.IsLatestLevelPayWallBlocked());
			Assert.Equal(2, GameData.Instance.GetPayWallHelpReceived());
			TapLevel(36);
			Run(1f);
			MenuMapPayWall paywall = Assert.IsType<MenuMapPayWall>(SubMenu());
			Assert.Equal(new[] { "Ben Coral", "Cleo Lagoon", "" }, paywall.HelperNames.Select(n => n.text));
			Tap("AskFriendsButton");
			Run(2f);
			Assert.IsType<MenuMapRequestAid>(SubMenu());
			Tap("SendToSelectedButton");
			Run(1f);
			Answer("Success: Your request for help has been sent.", "OK");
			Run(1f);

			// The third friend answers (the stand-in reads the account's requests again at sign-in): the island opens and the inbox says why
			AddAppRequest(Friends[2], "HELP_RCVD");
			FB.Login("", null);
			GameData.Instance.CheckForUserFacebookRequests();
			Run(1f);
			Assert.False(GameData.Instance.IsLatestLevelPayWallBlocked());
			Assert.Contains(GameData.Instance.LocalInboxMessages, m => m.LocalType == UserAidMessage.LocalMessageType.HelpUnlockedPaywall);
			HideSubMenus();
			TapLevel(36);
			Run(1f);
			Assert.IsType<MenuPreLevel>(SubMenu());
			NoErrorsNorFailedReplies();
		}

		#endregion

		#region Timed chest

		[Fact]
		public void P20_TheChestIsLockedWithoutFacebookThenOpensOneOfSixForABoosterThenCountsDown()
		{
			StartServer();
			PlayAsGuest(20);

			Tap("SkullTimedRewardButton");
			Run(1f);
			MenuTimedReward chest = Assert.IsType<MenuTimedReward>(SubMenu());
			Assert.Contains("Connect to Facebook to dig up a treasure chest every day!", Texts(chest));
			Tap("LoginButton");
			Run(3f);
			Assert.True(Texts(chest).Contains("Choose a chest!"), Said());

			int boostersBefore = Boosters();
			Tap("Chest4");
			Run(3f);
			Assert.Equal(boostersBefore + 1, Boosters());
			Assert.Contains(Texts(chest), t => t.StartsWith("You received a "));
			Assert.Contains("chest/open", server.Log());

			Tap("claimButton");
			Run(1f);
			Tap("SkullTimedRewardButton");
			Run(2f);
			Assert.Contains(Texts((MenuTimedReward)SubMenu()), t => t.StartsWith("Come back in 23:59:") || t.StartsWith("Come back in 24:00:"));
			NoErrorsNorFailedReplies();
		}

		#endregion

		#region Leaderboards

		[Fact]
		public void P21_FriendsScoresShowOnThePreLevelBoardTheCrownAndTheNewLeaderPanel()
		{
			StartServer();
			SeedFriendsOnServer();
			server.Call("score/post", Friends[0], "l", "003", "s", "7000");
			server.Call("score/post", Friends[1], "l", "003", "s", "4000");
			server.Call("score/post", Friends[1], "l", "001", "s", "100");
			LoginToMap(5);

			// Friends' scores came with the login; I lead level 1 (900 against 100): the crown shows there
			Assert.Equal(7000, AVFacebook.Instance.GetHighScoreForUser(Friends[0], "3"));
			MenuMap map = (MenuMap)MenuManager.Instance.GetCurrentMenu();
			Assert.True(map.MapIcons.GetMapLevelIconAtIndex(0).CrownSprite.gameObject.activeSelf);
			Assert.False(map.MapIcons.GetMapLevelIconAtIndex(2).CrownSprite.gameObject.activeSelf);

			TapLevel(3);
			Run(2f);
			List<FriendScoreContainer> rows = ScoreRows();
			Assert.Equal(new[] { "Ben Coral", "Cleo Lagoon", "Alex Palmer" }, rows.Select(r => r.NameTextMesh.text));
			Assert.Equal(new[] { "7,000", "4,000", "700" }, rows.Select(r => r.ScoreMesh.text));

			// The heart on a friend's row sends a life, once a day
			Tap("SendLifeButton", rows[1]);
			Tap("SendLifeButton", rows[1]);
			Run(1f);
			Assert.Single(Inbox(Friends[1]), m => (string)m["c"] == "hs");

			// Play level 3 and pass Cleo: the complete panel's board
			Tap("PlayButton");
			Run(3f);
			FinishLevel(3, 3, 5000);
			Assert.IsType<LevelCompletePopup>(SubMenu());
			Assert.Equal(new[] { "Ben Coral", "Alex Palmer", "Cleo Lagoon" }, ScoreRows().Select(r => r.NameTextMesh.text));
			Tap("NextButton");
			Run(3f);

			// Again, and beat Ben: the new-leader panel
			TapLevel(3);
			Run(2f);
			Tap("PlayButton");
			Run(3f);
			FinishLevel(3, 3, 8000);
			Assert.IsType<MenuNewLeader>(SubMenu());
			Assert.Equal(8000, (int)server.Users()[Me]["Scores"]["3"]);
			NoErrorsNorFailedReplies();
		}

		[Fact]
		public void P21_TheBoardsLoginRowLogsInAndLoadsTheLevelsScores()
		{
			StartServer();
			SeedFriendsOnServer();
			server.Call("score/post", Friends[2], "l", "001", "s", "3000");
			server.CreateUser(Me);
			PlayAsGuest(3);

			TapLevel(1);
			Run(2f);
			Tap("LeaderboardLoginButton");
			Run(3f);
			Assert.Contains("score/board", server.Log());
			Assert.Contains(ScoreRows(), r => r.NameTextMesh.text == "Dan Reef" && r.ScoreMesh.text == "3,000");
			NoErrorsNorFailedReplies();
		}

		#endregion

		#region Friend pins

		[Fact]
		public void P22_FriendsPinsStandOnTheirLevels()
		{
			StartServer();
			SeedFriendsOnServer(3, 7, 7);
			LoginToMap(5);

			Dictionary<string, int> pins = EngineHost.AllObjects.Select(go => go.GetComponent<FriendPin>()).Where(p => p != null)
				.ToDictionary(p => p.PinInfo.FacebookId, p => p.PinInfo.LevelProgress);
			Assert.Equal(3, pins[Friends[0]]);
			Assert.Equal(7, pins[Friends[1]]);
			Assert.Equal(7, pins[Friends[2]]);
			Assert.Equal(5, pins[Me]);

			// A server that no longer knows the player answers "o": false; the pins stay
			server.Dispose();
			server = new StandInServer(Path.Combine(folder, "empty-server.json"));
			ServerInterface.Instance.GetFriendsLevelProgress(AVFacebook.Instance.GetFacebookFriendIdsAsCsv());
			Run(1f);
			Assert.Contains(EngineHost.AllObjects, go => go.GetComponent<FriendPin>() != null && go.GetComponent<FriendPin>().PinInfo.FacebookId == Friends[1]);
			NoErrorsNorFailedReplies();
		}

		#endregion

		#region Invite friends and Facebook connect in settings

		[Fact]
		public void P23_InviteFriendsSendsARequestToTheChosenFriends()
		{
			StartServer();
			LoginToMap(5);

			Tap("FacebookButton");
			Run(2f);
			Assert.IsType<MenuInviteFriends>(SubMenu());
			Assert.Equal(new[] { "Eva Shore", "Finn Tide" }, FriendTiles().Select(t => t.friendInfo.Name));
			Tap("SendToSelectedButton");
			Run(1f);
			Answer("Success: Your invites have been sent.", "OK");
			Run(1f);
			NoErrorsNorFailedReplies();
		}

		[Fact]
		public void P18_SettingsNotificationsOffRemovesThePushTokenThenDisconnectAndConnectFacebook()
		{
			StartServer();
			SeedFriendsOnServer(3, 7, 7);
			LoginToMap(5);
			EngineHost.Pause(true);
			EngineHost.Pause(false);  // coming back sends the device's push token
			Run(1f);
			Assert.Single(server.PushTokens());

			Tap("SettingsButton");
			Run(1f);
			Tap("NotificationsToggle");
			Run(1f);
			Assert.Empty(server.PushTokens());
			Tap("FacebookConnectToggle");
			Run(1f);
			Assert.False(AVFacebook.Instance.IsLoggedIn());
			Assert.False(ServerInterface.IsLoggedIn());
			Assert.Equal("Connect", Texts(SubMenu()).First(t => t == "Connect" || t == "Disconnect"));
			MenuMap map = (MenuMap)MenuManager.Instance.GetCurrentMenu();
			Assert.Equal("0", map.MessagesButton.label.text);
			Assert.DoesNotContain(EngineHost.AllObjects, go => go.GetComponent<FriendPin>() != null && go.GetComponent<FriendPin>().PinInfo.FacebookId != "none");

			Tap("FacebookConnectToggle");
			Run(3f);
			Assert.True(AVFacebook.Instance.IsLoggedIn());
			Assert.True(ServerInterface.IsLoggedIn());
			Assert.Equal("Disconnect", Texts(SubMenu()).First(t => t == "Connect" || t == "Disconnect"));
			NoErrorsNorFailedReplies();
		}

		#endregion

		#region Without the server

		[Fact]
		public void WhenTheServerGoesAwayEachJobEndsOnItsOwnErrorPath()
		{
			StartServer();
			SeedFriendsOnServer(3, 7, 7);
			server.CreateUser(Me);
			server.Call("aid/sendAid", Friends[0], "rId", Me, "c", "hs");
			LoginToMap(36);
			server.Dispose();
			server = null;

			GameData.Instance.ConsumePremiumCurrency(9);       // cloud save: leaving the app saves; the cloud save fails quietly, this device keeps it
			EngineHost.Pause(true);
			EngineHost.Pause(false);
			Run(1f);
			Assert.Equal(31, AVPrefs.GetInt(GameData.Instance.GetProfileKey("avprefs_pearls"), 0));

			Tap("LivesButton");                               // lives: the Facebook request goes, the server's part fails quietly
			Run(1f);
			Tap("AskFriendsButton");
			Run(2f);
			Tap("SendToSelectedButton");
			Run(2f);
			Answer("Success: Your request for lives has been sent.", "OK");
			Run(1f);
			HideSubMenus();

			int lives = Singleton<LivesHandler>.Instance.Lives;
			Tap("MessagesButton");                            // inbox: the life is taken; telling the server fails quietly
			Run(1f);
			Tap("AcceptAllButton");
			Run(2f);
			Assert.Equal(lives + 1, Singleton<LivesHandler>.Instance.Lives);

			TapLevel(3);                                      // leaderboard: the board shows the scores it has
			Run(2f);
			Assert.Contains(ScoreRows(), r => r.NameTextMesh.text == "Alex Palmer");
			HideSubMenus();
			Assert.Contains(EngineHost.AllObjects, go => go.GetComponent<FriendPin>() != null && go.GetComponent<FriendPin>().PinInfo.FacebookId == Friends[0]);  // friend pins: they stay

			EngineHost.Focus(true);                           // paywall: offline, it says so
			Run(1f);
			TapLevel(36);
			Run(1f);
			MenuMapPayWall paywall = Assert.IsType<MenuMapPayWall>(SubMenu());
			Assert.True(paywall.noInternetText.activeSelf);
			HideSubMenus();

			Tap("SkullTimedRewardButton");                    // timed chest: it keeps digging
			Run(2f);
			Assert.Contains("Digging up your loot...", Texts(SubMenu()));
			HideSubMenus();

			Tap("FacebookButton");                            // invites: they need Facebook only
			Run(2f);
			Tap("SendToSelectedButton");
			Run(1f);
			Answer("Success: Your invites have been sent.", "OK");
			Run(1f);
			HideSubMenus();

			Tap("SettingsButton");                            // settings: disconnect, then connecting ends on the retry dialog
			Run(1f);
			Tap("FacebookConnectToggle");
			Run(1f);
			Tap("FacebookConnectToggle");
			Run(3f);
			Answer("Unable to Connect", "CUSTOM_BUTTON_ONE");
			Run(1f);
			Assert.False(AVFacebook.Instance.IsLoggedIn());
			NoErrorsNorFailedReplies();
		}

		#endregion

		#region Harness

		// A new device: its own data folder, a fresh engine, and no one signed in.
		void FreshDevice(string name)
		{
			SignOut();
			ResetEngine();
			Application.persistentDataPath = Path.Combine(folder, name);
			Directory.CreateDirectory(Application.persistentDataPath);
			BaseMenu.IsInAnimatedTransition = false;
		}

		// A panel destroyed by the reset may ask for ServerInterface.Instance in its OnDestroy, making one the reset keeps.
		static void ResetEngine()
		{
			EngineHost.Reset();
			if (ServerInterface.HasInstance())
				UnityEngine.Object.DestroyImmediate(ServerInterface.Instance.gameObject);
		}

		// Facebook and the game's server link forget the player, and the chest forgets the server's time (all kept for the run).
		static void SignOut()
		{
			FB.Logout();
			foreach (string field in new[] { "m_FacebookUserId", "m_FacebookAccessToken" })
				typeof(ServerInterface).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
			typeof(ServerInterface).GetField("m_HasSuccessfullyLoggedIn", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			typeof(MenuTimedReward).GetField("hasReceivedCachedTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}

		// Boots as the Player does: scene 0 starts the services and loads scene 1, whose title screen animates in.
		static void Boot()
		{
			Player.Boot();
			Assert.IsType<MenuTitle>(MenuManager.Instance.GetCurrentMenu());
		}

		void StartServer()
		{
			server = new StandInServer(Path.Combine(folder, "server.json"));
		}

		static void Run(float seconds)
		{
			EngineHost.RunSeconds(seconds);
		}

		// The Player's "tap NAME": the first button on the screen of that name (or path ending).
		void Tap(string name)
		{
			int said = console.GetStringBuilder().Length;
			Player.Command("tap " + name);
			Assert.DoesNotContain("no " + name + " to tap", console.ToString().Substring(said));
		}

		// A tap on a button inside one of several look-alike rows (the Player taps it by its number on the screen).
		static void Tap(string name, Component within)
		{
			GameObject target = EngineHost.AllObjects.FirstOrDefault(go => go.activeInHierarchy && PathOf(go).EndsWith("/" + name) && Inside(go.transform, within.transform));
			Assert.True(target != null, "no button " + name + " in " + within.name);
			tk2dUIItem item = target.GetComponent<tk2dUIItem>();
			item.Press();
			EngineHost.Frame();
			item.Release();
			EngineHost.Frame();
		}

		static bool Inside(Transform t, Transform root)
		{
			for (; t != null; t = t.parent)
				if (t == root)
					return true;
			return false;
		}

		// Finishes the level being played as the game does when the player wins it: the complete panel records and saves.
		static void FinishLevel(int level, int stars, int score)
		{
			LevelCompletePopup.SetLevelFinishedInfo(level, stars, score);
			MenuManager.Instance.GetCurrentMenu().PushSubMenu(eSubMenus.LevelCompleteScreen);
			Run(3f);
		}

		void TapLevel(int level)
		{
			OnMenu<MenuMap>();
			Tap("LevelsContainer/Level" + level);
		}

		static void HideSubMenus()
		{
			while (SubMenu() != null)
			{
				MenuManager.Instance.GetCurrentMenu().HideSubMenu();
				Run(1f);
			}
		}

		// A guest who has played up to this level on this device: the title offers Facebook once a day, the guest declines.
		void PlayAsGuest(int progress)
		{
			AVPrefs.SetInt("default_avprefs_levelprogress", progress);
			AVPrefs.Save();
			Boot();
			Tap("FrontGuestLogin");
			Run(1f);
			Assert.IsType<MenuTitleGuestLogin>(SubMenu());
			Tap("GuestLoginButton");
			Run(3f);
			OnMenu<MenuMap>();
		}

		// The players on the server: me with a cloud save at this level, and my friends.
		void LoginToMap(int progress)
		{
			SeedFriendsOnServer();
			server.CreateUser(Me);
			int[] scores = Enumerable.Range(1, progress - 1).Select(level => 100 * (10 - level % 10)).ToArray();
			bool paywall = progress >= 36 && progress % 15 == 6;
			server.Call("user/save", Me, "l", progress.ToString(), "s", SaveJson(progress, 40, scores, 3, paywall ? "True" : "False"));
			Boot();
			Tap("FrontFacebookLogin");
			Run(3f);
			OnMenu<MenuMap>();
		}

		void SeedFriendsOnServer(params int[] progress)
		{
			for (int i = 0; i < Friends.Length; i++)
			{
				if (server.Users().ContainsKey(Friends[i]))
					continue;
				server.CreateUser(Friends[i]);
				if (i < progress.Length)
					server.Call("user/save", Friends[i], "l", progress[i].ToString(), "s", SaveJson(progress[i], 25, new int[0]));
			}
		}

		// This device's saved profile for the Facebook player: progress, coins, scores, boosters, lives and local messages.
		static void LocalProfile(int progress, int coins, int[] scores, int booster, int lives = 5, params string[] messages)
		{
			AVPrefs.SetString("avprefs_dpaid", Me);
			AVPrefs.SetBool(Me + "avprefs_profileused", true);
			AVPrefs.SetInt(Me + "avprefs_levelprogress", progress);
			AVPrefs.SetInt(Me + "avprefs_pearls", coins);
			AVPrefs.SetInt(Me + "avprefs_lives", lives);
			for (int i = 0; i < scores.Length; i++)
				AVPrefs.SetInt(Me + "avprefs_levelscore" + (i + 1), scores[i]);
			for (int i = 0; i < 4; i++)
				AVPrefs.SetInt(Me + "avprefs_prelevelboosters" + i, booster);
			AVPrefs.SetInt(Me + "avprefs_localmessageskey", messages.Length);
			for (int i = 0; i < messages.Length; i++)
				AVPrefs.SetString(Me + "avprefs_localmessageskey" + i, messages[i]);
			AVPrefs.Save();
		}

		// A Facebook request waiting for the player in the stand-in account.
		void AddAppRequest(string from, string data)
		{
			string file = Environment.GetEnvironmentVariable("FB_ACCOUNT_FILE");
			JsonNode account = JsonNode.Parse(File.ReadAllText(file));
			JsonArray requests = account["appRequests"].AsArray();
			requests.Add(new JsonObject { ["id"] = requestTag + "-" + requests.Count, ["from"] = from, ["data"] = data, ["message"] = data });
			File.WriteAllText(file, account.ToJsonString());
		}

		JsonArray Inbox(string userId)
		{
			return server.Call("message/inbox", userId)["i"].AsArray();
		}

		void Answer(string dialog, string answer)
		{
			Assert.Contains("[dialog] " + dialog, console.ToString());
			AVMsgBox.Instance.DialogResponse(answer);
		}

		static int Boosters()
		{
			int total = 0;
			foreach (ePreLevelBoostType type in Enum.GetValues(typeof(ePreLevelBoostType)))
				total += GameData.Instance.GetPreLevelBooster(type);
			foreach (eInLevelBoostType type in Enum.GetValues(typeof(eInLevelBoostType)))
				total += GameData.Instance.GetInLevelBooster(type);
			return total;
		}

		static List<string> Texts(Component root)
		{
			return root.GetComponentsInChildren<tk2dTextMesh>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.text).ToList();
		}

		static List<HelpFriendTile> FriendTiles()
		{
			return SubMenu().GetComponentsInChildren<HelpFriendTile>().Where(t => t.gameObject.activeInHierarchy && t.HasBeenSet).ToList();
		}

		static List<MessageInboxTile> Tiles()
		{
			return SubMenu().GetComponentsInChildren<MessageInboxTile>().ToList();
		}

		static List<FriendScoreContainer> ScoreRows()
		{
			return SubMenu().GetComponentsInChildren<FriendScoreContainer>().OrderBy(r => r.Position).ToList();
		}

		// The current menu is a T; if not, what the game said and threw.
		T OnMenu<T>() where T : BaseMenu
		{
			BaseMenu menu = MenuManager.Instance.GetCurrentMenu();
			Assert.True(menu is T, "on " + menu.GetType().Name + "\n" + Said());
			return (T)menu;
		}

		// What the game printed and threw so far.
		string Said()
		{
			return console + string.Join("\n", EngineHost.Errors.Select(e => e.ToString()));
		}

		static BaseSubMenu SubMenu()
		{
			return MenuManager.Instance.GetCurrentMenu().GetCurrentSubMenu();
		}

		static string LoadingText()
		{
			MenuLoadingPanel loading = SubMenu() as MenuLoadingPanel;
			Assert.NotNull(loading);
			return loading.LoadingText.text;
		}

		// Nothing the game threw, whether the engine caught it or the game's own catch around a server reply did.
		void NoErrorsNorFailedReplies()
		{
			Assert.True(EngineHost.Errors.Count == 0 && !console.ToString().Contains("Failed handling request response"), Said());
		}

		// The stand-in Facebook account: the player, three friends who play, two to invite, and the app requests waiting.
		string WriteAccount()
		{
			JsonObject account = new JsonObject
			{
				["player"] = new JsonObject { ["id"] = Me, ["name"] = "Alex Palmer", ["email"] = "alex@example.com", ["gender"] = "female", ["timezone"] = "0", ["locale"] = "en_GB" },
				["friends"] = new JsonArray(Friends.Select((id, i) => (JsonNode)new JsonObject { ["id"] = id, ["name"] = new[] { "Ben Coral", "Cleo Lagoon", "Dan Reef" }[i] }).ToArray()),
				["invitableFriends"] = new JsonArray(new JsonObject { ["id"] = "invite-1", ["name"] = "Eva Shore" }, new JsonObject { ["id"] = "invite-2", ["name"] = "Finn Tide" }),
				["appRequests"] = new JsonArray()
			};
			string file = Path.Combine(folder, "facebook-account.json");
			File.WriteAllText(file, account.ToJsonString());
			return file;
		}

		// A cloud save as GameData writes it (the keys SyncSerialData reads).
		static string SaveJson(int progress, int coins, int[] scores, int booster = 3, string paywallBlocked = "False")
		{
			JsonObject save = new JsonObject
			{
				["DataFormatVersion"] = "0.1", ["LevelProgress"] = progress.ToString(), ["SeenFinishTutorial"] = "False",
				["PremiumCurrency"] = coins.ToString(), ["TreasureChestLevel"] = "0", ["TreasureChestLastSet"] = "0",
				["HasSeenTimedTreasureTutorial"] = "False", ["FirstPurchaseAmount"] = "0", ["HasReceivedFirstPurchaseReward"] = "False",
				["HasReceivedFacebookReward"] = "True",
				["Scores"] = new JsonArray(scores.Select(s => (JsonNode)s.ToString()).ToArray()),
				["PreLevelBoosters"] = new JsonArray(Enumerable.Repeat(booster, 4).Select(b => (JsonNode)b.ToString()).ToArray()),
				["InLevelBoosters"] = new JsonArray(Enumerable.Repeat(booster, 5).Select(b => (JsonNode)b.ToString()).ToArray()),
				["IsCurrentLevelPaywallBlocked"] = paywallBlocked,
				["CurrentPaywallHelpers"] = new JsonArray()
			};
			return save.ToJsonString();
		}

		#endregion
	}

	// The game reads its server's address (GAME_SERVER_URL) once per run: every test's server listens on this port.
	static class OnlineTestSetting
	{
		public static int Port;

		[ModuleInitializer]
		internal static void PickFreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + Port + "/api");
		}
	}

	// The built stand-in server (GameServer.dll, copied beside the tests by the project reference), run as its own process.
	sealed class StandInServer : IDisposable
	{
		static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false });
		readonly Process process;
		readonly List<string> log = new List<string>();
		readonly string dataFile;

		public StandInServer(string dataFile)
		{
			this.dataFile = dataFile;
			ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false
			};
			foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "GameServer.dll"), "--port", OnlineTestSetting.Port.ToString(), "--data", dataFile })
				start.ArgumentList.Add(arg);
			process = Process.Start(start);
			System.Threading.ManualResetEventSlim listening = new System.Threading.ManualResetEventSlim();
			process.OutputDataReceived += (sender, line) =>
			{
				if (line.Data == null)
					return;
				lock (log)
					log.Add(line.Data);
				if (line.Data.StartsWith("listening on"))
					listening.Set();
			};
			process.BeginOutputReadLine();
			if (!listening.Wait(TimeSpan.FromSeconds(20)))
			{
				if (!process.HasExited)
					process.Kill();
				throw new InvalidOperationException("the stand-in server did not start: " + process.StandardError.ReadToEnd());
			}
		}

		// The calls the server has answered, one line each ("200 POST /api user/recover,message/inbox,chest/check").
		public string Log()
		{
			lock (log)
				return string.Join("\n", log);
		}

		// One call as another device would make it; the answer of that function.
		public JsonNode Call(string function, string userId, params string[] fields)
		{
			JsonObject call = new JsonObject { ["_f"] = function, ["fId"] = userId, ["fA"] = "standin-token-" + userId };
			for (int i = 0; i + 1 < fields.Length; i += 2)
				call[fields[i]] = fields[i + 1];
			FormUrlEncodedContent form = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("_jsonData", new JsonArray(call).ToJsonString()) });
			string reply = http.PostAsync("http://127.0.0.1:" + OnlineTestSetting.Port + "/api", form).Result.Content.ReadAsStringAsync().Result;
			return JsonNode.Parse(reply)["_functions"][function];
		}

		public void ClearLog()
		{
			lock (log)
				log.Clear();
		}

		public void CreateUser(string userId)
		{
			Call("user/create", userId);
		}

		// The server's stored users, as its data file holds them.
		public JsonObject Users()
		{
			return File.Exists(dataFile) ? JsonNode.Parse(File.ReadAllText(dataFile))["Users"].AsObject() : new JsonObject();
		}

		public JsonObject PushTokens()
		{
			return JsonNode.Parse(File.ReadAllText(dataFile))["PushTokens"].AsObject();
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
			process.WaitForExit();
			process.Dispose();
		}
	}
}
