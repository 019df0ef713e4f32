using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using TorriRo.WindowsPlugin;

namespace TorriRo
{
	// The game's Facebook, on TorriRo.WindowsPlugin.FB: sign-in, the player and the friends who play, friends to invite,
	// app requests, posts, and a cache of everyone's best score per level key (kept in the prefs, one key per user).
	public class AVFacebook : Singleton<AVFacebook>
	{
		// The values of the plugin's results (TorriRo.WindowsPlugin.RequestResponse).
		public enum RequestResponse
		{
			Success = 0,
			Failed = 1,
			Cancelled = 2
		}

		const string Permissions = "public_profile,email,user_friends";
		const int HttpGet = 0;
		const int HttpDelete = 2;
		const string ScoresKey = "avfacebook_scores_";

		public Action OnInitComplete;
		public Action<RequestResponse> OnLoggedIn;
		public Action<string> NewFriendHasBeenFound;
		public Action<List<AVFacebookInvitableFriend>> InvitableFriendsCompletionHandler;

		[NonSerialized] AVFacebookFriend localUser;
		[NonSerialized] readonly List<AVFacebookFriend> friends = new List<AVFacebookFriend>();

		#region Sign-in

		public void Initialize()
		{
			FB.Init(() =>
			{
				Action complete = OnInitComplete;
				if (complete != null)
					complete();
			});
		}

		public void Login()
		{
			FB.Login(Permissions, result =>
			{
				RequestResponse response = (RequestResponse)result;
				if (response == RequestResponse.Success)
					LoadAccount();
				if (OnLoggedIn != null)
					OnLoggedIn(response);
			});
		}

		public void LogOut()
		{
			FB.Logout();
			localUser = null;
			friends.Clear();
		}

		public bool IsLoggedIn()
		{
			return FB.IsLoggedIn();
		}

		public string GetCurrentUserId()
		{
			return FB.GetCurrentUserId();
		}

		public string GetAccessToken()
		{
			return FB.GetAccessToken();
		}

		public void GetMeApiResponse(Action<bool, string> callback)
		{
			FB.API("/me", HttpGet, (result, answer) => callback(result == (int)RequestResponse.Success, answer as string));
		}

		#endregion

		#region Friends

		public AVFacebookFriend GetLocalUser()
		{
			Refresh();
			return localUser;
		}

		// The player or a friend who plays; null for anyone else.
		public AVFacebookFriend GetFacebookFriend(string userId)
		{
			Refresh();
			if (localUser != null && localUser.ID == userId)
				return localUser;
			return friends.Find(friend => friend.ID == userId);
		}

		public List<AVFacebookFriend> GetFacebookFriendsList()
		{
			Refresh();
			return new List<AVFacebookFriend>(friends);
		}

		public string GetFacebookFriendIdsAsCsv()
		{
			Refresh();
			return string.Join(",", friends.Select(friend => friend.ID).ToArray());
		}

		// Friends who do not play yet; the answer goes to InvitableFriendsCompletionHandler (null when it failed), unless that was cleared meanwhile.
		public void GetInvitableFriends(Action<List<AVFacebookInvitableFriend>> callback)
		{
			InvitableFriendsCompletionHandler = callback;
			FB.API("/me/invitable_friends", HttpGet, (result, answer) =>
			{
				List<AVFacebookInvitableFriend> invitable = null;
				if (result == (int)RequestResponse.Success)
				{
					invitable = new List<AVFacebookInvitableFriend>();
					JSONNode data = JSON.Parse((string)answer)["data"];
					for (int i = 0; i < data.Count; i++)
						invitable.Add(new AVFacebookInvitableFriend(data[i]["id"], data[i]["name"], data[i]["picture"]));
				}
				Action<List<AVFacebookInvitableFriend>> handler = InvitableFriendsCompletionHandler;
				InvitableFriendsCompletionHandler = null;
				if (handler != null)
					handler(invitable);
			});
		}

		// Follows FB's sign-in (this object may be made again while FB stays signed in).
		void Refresh()
		{
			if (!FB.IsLoggedIn())
			{
				localUser = null;
				friends.Clear();
			}
			else if (localUser == null || localUser.ID != FB.GetCurrentUserId())
			{
				LoadAccount();
			}
		}

		void LoadAccount()
		{
			JSONNode me = JSON.Parse(FB.GetCachedMeResponse());
			localUser = MakeUser(me["id"], me["name"]);
			FB.API("/me/friends", HttpGet, (result, answer) =>
			{
				if (result != (int)RequestResponse.Success)
					return;
				List<AVFacebookFriend> known = new List<AVFacebookFriend>(friends);
				friends.Clear();
				JSONNode data = JSON.Parse((string)answer)["data"];
				for (int i = 0; i < data.Count; i++)
				{
					string id = data[i]["id"];
					AVFacebookFriend friend = known.Find(f => f.ID == id);
					friends.Add(friend ?? MakeUser(id, data[i]["name"]));
					if (friend == null && NewFriendHasBeenFound != null)
						NewFriendHasBeenFound(id);
				}
			});
		}

		#endregion

		#region Requests and posts

		public void SendInviteToFriends(string[] friendIds, string title, string message, Action<RequestResponse> callback)
		{
			SendCustomInviteToFriends(friendIds, title, message, string.Empty, callback);
		}

		public void SendCustomInviteToFriends(string[] friendIds, string title, string message, string data, Action<RequestResponse> callback)
		{
			FB.AppRequest(message, friendIds, null, null, null, data, title, (result, answer) =>
			{
				if (callback != null)
					callback((RequestResponse)result);
			});
		}

		// The requests waiting for the player; null when they could not be read.
		public void GetAppRequests(Action<List<AVFacebookRequestItem>> callback)
		{
			FB.API("/me/apprequests", HttpGet, (result, answer) =>
			{
				List<AVFacebookRequestItem> requests = null;
				if (result == (int)RequestResponse.Success)
				{
					requests = new List<AVFacebookRequestItem>();
					JSONNode data = JSON.Parse((string)answer)["data"];
					for (int i = 0; i < data.Count; i++)
						requests.Add(new AVFacebookRequestItem { requestId = data[i]["id"], fromUserId = data[i]["from"], data = data[i]["data"] });
				}
				callback(requests);
			});
		}

		public void DeleteAppRequest(string requestId)
		{
			FB.API("/" + requestId, HttpDelete);
		}

		public void OpenPostDialog(string title, string message, string link)
		{
			FB.Feed(link: link, linkName: title, linkDescription: message);
		}

		#endregion

		#region Scores

		public void AddFriendScore(string friendId, string levelKey, int score)
		{
			AVFacebookFriend friend = GetFacebookFriend(friendId);
			if (friend != null)
				SetScore(friend, levelKey, score);
		}

		public void AddLocalUserScore(string levelKey, int score)
		{
			Refresh();
			if (localUser != null)
				SetScore(localUser, levelKey, score);
		}

		// The user's best score on the level, -1 when there is none.
		public int GetHighScoreForUser(string userId, string levelKey)
		{
			int score;
			AVFacebookFriend user = GetFacebookFriend(userId);
			return user != null && user.LeaderboardScores.TryGetValue(levelKey, out score) ? score : -1;
		}

		// The friends and the player who have a score on the level, best first; on a tie a friend stays ahead of the player.
		public List<AVFacebookFriend> GetTopFriendScoresForLevel(string levelKey, int count)
		{
			Refresh();
			List<AVFacebookFriend> everyone = new List<AVFacebookFriend>(friends);
			if (localUser != null)
				everyone.Add(localUser);
			return everyone.Where(user => user.LeaderboardScores.ContainsKey(levelKey))
				.OrderByDescending(user => user.LeaderboardScores[levelKey]).Take(count).ToList();
		}

		// Whoever holds the best score on the level, or null.
		public AVFacebookFriend GetFriendHighScoreForLevel(string levelKey)
		{
			return GetTopFriendScoresForLevel(levelKey, 1).FirstOrDefault();
		}

		// A best score never goes down.
		void SetScore(AVFacebookFriend user, string levelKey, int score)
		{
			int best;
			if (user.LeaderboardScores.TryGetValue(levelKey, out best) && best >= score)
				return;
			user.LeaderboardScores[levelKey] = score;
			AVPrefs.SetString(ScoresKey + user.ID, string.Join(";", user.LeaderboardScores.Select(s => s.Key + ":" + s.Value).ToArray()));
		}

		AVFacebookFriend MakeUser(string id, string name)
		{
			AVFacebookFriend user = new AVFacebookFriend(id, name);
			foreach (string entry in AVPrefs.GetString(ScoresKey + id, string.Empty).Split(';'))
			{
				int split = entry.LastIndexOf(':');
				int score;
				if (split > 0 && int.TryParse(entry.Substring(split + 1), out score))
					user.LeaderboardScores[entry.Substring(0, split)] = score;
			}
			return user;
		}

		#endregion
	}
}
