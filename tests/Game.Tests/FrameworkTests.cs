using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorriRo;
using TorriRo.WindowsPlugin;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	[Collection("Engine")]
	public class FrameworkTests : GameTest
	{
		readonly string oldAccountFile = Environment.GetEnvironmentVariable("FB_ACCOUNT_FILE");

		public override void Dispose()
		{
			FB.Logout();
			base.Dispose();
			Environment.SetEnvironmentVariable("FB_ACCOUNT_FILE", oldAccountFile);
		}

		[Fact]
		public void SingletonMakesOneInstanceWhenNoneIsLiveAndFindsTheLiveOne()
		{
			Assert.False(GoogleAnalytics.HasInstance());
			GoogleAnalytics made = GoogleAnalytics.Instance;
			Assert.NotNull(made);
			Assert.Same(made, Singleton<GoogleAnalytics>.Instance);
			Assert.True(GoogleAnalytics.HasInstance());
			Assert.Single(EngineHost.AllObjects, go => go.GetComponent<GoogleAnalytics>() != null);

			EngineHost.Reset();
			Analytics placed = new GameObject("Scene analytics").AddComponent<Analytics>();
			Assert.Same(placed, Analytics.Instance);
			Assert.Same(placed, Singleton<Analytics>.Instance);
		}

		[Fact]
		public void PrefsSurviveAFreshLoadAndAnEditedSecureValueIsNotBelieved()
		{
			DateTime stamp = new DateTime(2015, 6, 1, 12, 30, 0);
			AVPrefs.SetInt("avprefs_pearls", 42);
			AVPrefs.SetBool("avprefs_music", true);
			AVPrefs.SetString("avprefs_dpaid", "device-1");
			AVPrefs.SetDouble("avprefs_nextVideoUnlockTime", 1433161800.25);
			AVPrefs.SetDateTimeSecure("avprefs_nextlifetime", stamp);
			AVPrefs.SetBoolSecure("avprefs_notificationsactive", true);
			AVPrefs.Save();

			EngineHost.Reset();
			Assert.Equal(42, AVPrefs.GetInt("avprefs_pearls", 25));
			Assert.True(AVPrefs.GetBool("avprefs_music", false));
			Assert.Equal("device-1", AVPrefs.GetString("avprefs_dpaid", "default_"));
			Assert.Equal(1433161800.25, AVPrefs.GetDouble("avprefs_nextVideoUnlockTime", 0));
			Assert.Equal(stamp, AVPrefs.GetDateTimeSecure("avprefs_nextlifetime", DateTime.MinValue));
			Assert.True(AVPrefs.GetBoolSecure("avprefs_notificationsactive", false));

			// Move the stored time by an hour, as a hand edit of the prefs file would.
			string file = Path.Combine(folder, "PlayerPrefs.txt");
			string[] lines = File.ReadAllLines(file);
			for (int i = 0; i < lines.Length; i++)
			{
				string[] fields = lines[i].Split('\t');
				if (fields[1] == "avprefs_nextlifetime")
					lines[i] = fields[0] + "\t" + fields[1] + "\t" + stamp.AddHours(1).ToBinary();
			}
			File.WriteAllLines(file, lines);

			EngineHost.Reset();
			Assert.Equal(DateTime.MinValue, AVPrefs.GetDateTimeSecure("avprefs_nextlifetime", DateTime.MinValue));
			Assert.Equal(42, AVPrefs.GetInt("avprefs_pearls", 25));
		}

		[Fact]
		public void FacebookLogsInThroughFBAndListsTheAccountFilesFriendsAndRequests()
		{
			UseAccountFile();
			AVFacebook.RequestResponse? loggedIn = null;
			AVFacebook.Instance.Initialize();
			AVFacebook.Instance.OnLoggedIn = response => loggedIn = response;
			AVFacebook.Instance.Login();

			Assert.Equal(AVFacebook.RequestResponse.Success, loggedIn);
			Assert.True(AVFacebook.Instance.IsLoggedIn());
			Assert.Equal("p1", AVFacebook.Instance.GetCurrentUserId());
			Assert.False(string.IsNullOrEmpty(AVFacebook.Instance.GetAccessToken()));
			Assert.Equal("Pat", AVFacebook.Instance.GetLocalUser().Name);
			Assert.Equal(new[] { "Fay", "Gus" }, AVFacebook.Instance.GetFacebookFriendsList().Select(f => f.Name));
			Assert.Equal("f1,f2", AVFacebook.Instance.GetFacebookFriendIdsAsCsv());
			Assert.NotNull(AVFacebook.Instance.GetFacebookFriend("f2").ProfilePicture);

			List<AVFacebookInvitableFriend> invitable = null;
			AVFacebook.Instance.GetInvitableFriends(list => invitable = list);
			Assert.Equal("Ivy", invitable.Single().Name);

			List<AVFacebookRequestItem> requests = null;
			AVFacebook.Instance.GetAppRequests(list => requests = list);
			Assert.Equal("f1", requests.Single().fromUserId);
			Assert.Equal("HELP_REQ", requests.Single().data);
			AVFacebook.Instance.DeleteAppRequest(requests.Single().requestId);
			AVFacebook.Instance.GetAppRequests(list => requests = list);
			Assert.Empty(requests);

			AVFacebook.Instance.LogOut();
			Assert.False(AVFacebook.Instance.IsLoggedIn());
			Assert.Equal("", AVFacebook.Instance.GetFacebookFriendIdsAsCsv());
		}

		[Fact]
		public void FriendScoreCacheGivesALevelsTopScoresInOrder()
		{
			UseAccountFile();
			AVFacebook.Instance.Login();
			AVFacebook.Instance.AddFriendScore("f1", "5", 300);
			AVFacebook.Instance.AddFriendScore("f2", "5", 900);
			AVFacebook.Instance.AddLocalUserScore("5", 500);
			AVFacebook.Instance.AddFriendScore("f1", "5", 100); // a best score never goes down
			AVFacebook.Instance.AddFriendScore("f1", "6", 50);

			Assert.Equal(new[] { "f2", "p1", "f1" }, AVFacebook.Instance.GetTopFriendScoresForLevel("5", 10).Select(f => f.ID));
			Assert.Equal(new[] { "f2", "p1" }, AVFacebook.Instance.GetTopFriendScoresForLevel("5", 2).Select(f => f.ID));
			Assert.Equal("f2", AVFacebook.Instance.GetFriendHighScoreForLevel("5").ID);
			Assert.Equal(300, AVFacebook.Instance.GetHighScoreForUser("f1", "5"));
			Assert.Equal(-1, AVFacebook.Instance.GetHighScoreForUser("p1", "6"));
			Assert.Null(AVFacebook.Instance.GetFriendHighScoreForLevel("7"));
		}

		[Fact]
		public void PurchaseEndsOnTheFailurePathAndOnlyTheStoresSuccessBuys()
		{
			InAppID coins = AppConstants.IAP.GetIAP(AppConstants.IAPIndex.Coins2);
			int bought = 0;
			InAppID succeeded = null;
			coins.OnBought = () => bought++;
			InAppUnity.Instance.OnPurchaseSuccess += iap => succeeded = iap;

			InAppUnity.Instance.RequestPurchase(coins);
			Assert.Equal(0, bought);
			Assert.Null(succeeded);

			AVWP8InAppPurchase.Instance.OnInAppPurchaseSuccess(coins.ProductId);
			Assert.Equal(1, bought);
			Assert.Same(coins, succeeded);
		}

		[Fact]
		public void MessageBoxCallbackGetsTheAnswerSentToIt()
		{
			AVMsgBoxResponse? answer = null;
			AVMsgBox.Show("Quit", "Are you sure?", AVMsgBoxType.YES_NO, response => answer = response);
			Assert.True(AVMsgBox.IsShowingDialog());

			GameObject.Find("AVMsgBox").SendMessage("DialogResponse", "2");
			Assert.Equal(AVMsgBoxResponse.NO, answer);
			Assert.False(AVMsgBox.IsShowingDialog());

			AVMsgBox.ShowCustomTwoButton("Unable to connect", "Retry?", "Continue", "Retry", response => answer = response);
			GameObject.Find("AVMsgBox").SendMessage("DialogResponse", "Continue");
			Assert.Equal(AVMsgBoxResponse.CUSTOM_BUTTON_ONE, answer);
		}

		void UseAccountFile()
		{
			string file = Path.Combine(folder, "facebook-account.json");
			File.WriteAllText(file, @"{
				""player"": { ""id"": ""p1"", ""name"": ""Pat"" },
				""friends"": [ { ""id"": ""f1"", ""name"": ""Fay"" }, { ""id"": ""f2"", ""name"": ""Gus"" } ],
				""invitableFriends"": [ { ""id"": ""i1"", ""name"": ""Ivy"" } ],
				""appRequests"": [ { ""id"": ""r1"", ""from"": ""f1"", ""data"": ""HELP_REQ"", ""message"": ""Help!"" } ]
			}");
			Environment.SetEnvironmentVariable("FB_ACCOUNT_FILE", file);
		}
	}
}
