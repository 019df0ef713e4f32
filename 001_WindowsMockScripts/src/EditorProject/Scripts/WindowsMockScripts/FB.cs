/*
 * Answers social sign-in, feed, request and graph calls from a local JSON account file. Login
 * parses the file into shared static state. Later calls check loggedIn and reply through Answer,
 * which turns a null answer into a Failed callback. Feed and AppRequest share one id counter, and
 * DELETE calls record paths that List then hides from the app requests. Callbacks run before each
 * method returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace TorriRo.WindowsPlugin
{
	// Sign-in stand-in: Login signs in as the account in one JSON file (environment variable FB_ACCOUNT_FILE, or else
	// "stubs/facebook-account.json" found walking up from the current folder or the program's folder):
	// { "player": {"id", "name", ...}, "friends": [{"id", "name"}], "invitableFriends": [{"id", "name"}],
	//   "appRequests": [{"id", "from", "data", "message"}] }.
	// Callbacks get a RequestResponse value and the answer as JSON text. API methods: 0 GET, 1 POST, 2 DELETE.
	public class FB
	{
		public FB ()
		{
		}
		
		public static DialogType dialogType = DialogType.RequestDialog;

		static JsonNode account;
		static bool loggedIn;
		/// <summary>
		/// Shared by Feed and AppRequest and incremented before use, so a Feed followed by an
		/// AppRequest gives _post_1 and request_2.
		/// </summary>
		static int lastId;
		static readonly List<string> deletedRequests = new List<string>();
		
		public static void Init(Action completeAction) 
		{
			Utility.DispatchAction(completeAction);
		}
		
		public static void Login(string permissions, Action<int> completedLoginAction)
		{
			string file = AccountFile();
			// Cleared first, so a bad or missing file signs the user out even after an earlier
			// successful login.
			loggedIn = false;
			if (file != null)
			{
				// A file holding the JSON literal null parses to null and fails the login;
				// exception types outside the filter propagate to the caller.
				try { account = JsonNode.Parse(File.ReadAllText(file)); loggedIn = account != null; }
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Text.Json.JsonException) { Utility.DebugLog("EditorLib", "FB.Login: cannot read " + file + ": " + e.Message); }
			}
			else
				Utility.DebugLog("EditorLib", "FB.Login: no account file (set FB_ACCOUNT_FILE)");
			if (completedLoginAction != null)
				completedLoginAction((int)(loggedIn ? RequestResponse.Success : RequestResponse.Failed));
		}
		
		public static bool IsLoggedIn()
		{
			return loggedIn;	
		}
		
		public static void Logout()
		{
			loggedIn = false;
		}
		
		public static string GetCurrentUserId()
		{
			// A missing player object or a non-string id throws rather than returning an empty
			// string.
			return loggedIn ? (string)account["player"]["id"] : string.Empty;
		}
		
		public static string GetCachedMeResponse()
		{
			return loggedIn ? account["player"].ToJsonString() : string.Empty;
		}
		
		public static string GetAccessToken()
		{
			return loggedIn ? "standin-token-" + GetCurrentUserId() : string.Empty;
		}
		
		public static void Feed(string toId="", string link="", string linkName="", string linkCaption="", string linkDescription="", string picture="", Action<int, object> callback = null)
		{
			Utility.DebugLog("EditorLib", "FB.Feed " + linkName + ": " + linkDescription + " " + link);
			// The counter only advances while signed in; otherwise Answer reports Failed.
			Answer(callback, loggedIn ? "{\"id\":\"" + GetCurrentUserId() + "_post_" + (++lastId) + "\"}" : null);
		}
		
		public static void AppRequest(string message, 
									   string[] toId = null, 
									   List<object> filters = null,
									   string[] excludeIds = null,
									   int? maxRecipients = null,
									   string data = "", 
									   string title = "", 
									   Action<int, object> callback = null)
		{
			Utility.DebugLog("EditorLib", "FB.AppRequest " + title + ": " + message + " to " + (toId == null ? "" : string.Join(",", toId)));
			Answer(callback, loggedIn ? "{\"request\":\"request_" + (++lastId) + "\"}" : null);
		}
		
		public static void API(string query, int method, Action<int, object> callback = null, Dictionary<string, string> formData = null) 
		{
			// Drops the query string and trailing slashes, so "/me/friends/?limit=5" becomes
			// "/me/friends".
			string path = query.Split('?')[0].TrimEnd('/');
			string answer = null;
			// Any DELETE succeeds while signed in, whatever the path, and it is tested before the
			// read paths.
			if (loggedIn && method == 2)
			{
				deletedRequests.Add(path.TrimStart('/'));
				answer = "true";
			}
			else if (loggedIn && path == "/me")
				answer = GetCachedMeResponse();
			else if (loggedIn && path == "/me/friends")
				answer = List(account["friends"], false);
			else if (loggedIn && path == "/me/invitable_friends")
				answer = List(account["invitableFriends"], false);
			else if (loggedIn && path == "/me/apprequests")
				answer = List(account["appRequests"], true);
			// POST, unknown paths or a signed-out user leave answer null, so the callback gets
			// Failed.
			Answer(callback, answer);
		}

		// Success with the answer, or Failed with an error when there is none.
		static void Answer(Action<int, object> callback, string answer)
		{
			if (callback == null)
				return;
			if (answer == null)
				callback((int)RequestResponse.Failed, "{\"error\":\"not signed in or unknown query\"}");
			else
				callback((int)RequestResponse.Success, answer);
		}

		// {"data": [...]} from a list in the account file, without the deleted requests.
		static string List(JsonNode items, bool skipDeleted)
		{
			// Items are deep-cloned because a JsonNode that already has a parent cannot be added
			// to another array.
			JsonArray data = new JsonArray();
			if (items != null)
				foreach (JsonNode item in items.AsArray())
					if (!skipDeleted || !deletedRequests.Contains((string)item["id"]))
						data.Add(item.DeepClone());
			return new JsonObject { ["data"] = data }.ToJsonString();
		}

		static string AccountFile()
		{
			// A set variable wins outright: if its file is missing, null is returned without
			// searching any folders.
			string path = Environment.GetEnvironmentVariable("FB_ACCOUNT_FILE");
			if (!string.IsNullOrEmpty(path))
				return File.Exists(path) ? path : null;
			// Each start folder is walked up to its root, the current folder first, so from /a/b
			// the folder /a/b/stubs is checked before /a/stubs.
			foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					if (File.Exists(Path.Combine(dir.FullName, "stubs", "facebook-account.json")))
						return Path.Combine(dir.FullName, "stubs", "facebook-account.json");
			return null;
		}
	}
}
