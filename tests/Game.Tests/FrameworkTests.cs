using System;
using System.IO;
using System.Linq;
using TorriRo;
using TorriRo.WindowsPlugin;
using Xunit;

namespace Game.Tests
{
	// The friends' scores AVFacebook keeps for the leaderboards, with the stand-in Facebook account's friends.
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

		void UseAccountFile()
		{
			string file = Path.Combine(folder, "facebook-account.json");
			File.WriteAllText(file, @"{
				""player"": { ""id"": ""p1"", ""name"": ""Pat"" },
				""friends"": [ { ""id"": ""f1"", ""name"": ""Fay"" }, { ""id"": ""f2"", ""name"": ""Gus"" } ],
				""invitableFriends"": [], ""appRequests"": []
			}");
			Environment.SetEnvironmentVariable("FB_ACCOUNT_FILE", file);
		}
	}
}
