using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using TorriRo;
using SimpleJSON;
using SmartLocalization;

public class ServerInterface : Singleton<ServerInterface>
{
	#region Vars

	public ServerActivityIndicator indicator;

	const bool ServerDebug = false;
	const bool ServerDebugErrors = true;

	// helper class to pass json data through handler callbacks 
	public class pJSON
	{
		/// <summary>
		/// Wraps a JSONNode so that handlers take a single class-typed argument. The whole wrapper
		/// may be null, see ParseGetFriendProgress.
		/// </summary>
		public JSONNode json;
		
		public pJSON ()
		{}
		
		public pJSON (JSONNode node)
		{
			json = node;
		}
	}
	
	static bool m_HasSuccessfullyLoggedIn = false;
	
	// The game server's address is a setting: the environment variable GAME_SERVER_URL, the maker's server by default
	static readonly string apiURL = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "https://game-server.example/api";
	const float ConnectionTimeoutTime = 10;

	// LoginToServer
	public System.Action<bool> OnLoginHandler;

	// CreateNewUser
	public System.Action OnNewUserLoginHandler;

	// ReloadUserData & LoginToServer
	public System.Action<string, string> LoadUserDataHandler;

	// GetScoresForLevel
	public System.Action<int, System.Collections.Generic.List<JSONNode>> GetScoresForLevelHandler;

	// GetScoresForAllUsers
	public System.Action<pJSON> GetScoresForAllUsersHandler;

	// PostScores
	public System.Action<pJSON> PostScoresSuccessHandler;

	// GetFriendProgress
	public System.Action<pJSON> GetFriendProgressHandler;

	// LoginToServer & GetMessageInbox
	public System.Action<pJSON> GetUserInboxHandler;

	// SaveUserData OnLoad user data merge for first time user
	public System.Action<string, string> OnSaveDataMergeResponse;

	// called when a server request attempt has failed (attempts may be retried automatically)
	public System.Action RequestAttemptFailed;

	int failedLoginAttempts = 0;


	Dictionary<string, int> functionFailCount = new Dictionary<string, int>();
	const int failureLimit = 3;

	static bool errorOnFirstAttempt = false;

	private static string m_FacebookUserId = string.Empty;
	private static string m_FacebookAccessToken = string.Empty;
	static Action<bool, string> cachedRequestHandler = null;

	// destroyed flag for clients to check so they don't attempt to contact the server
	public static bool HasDestroyed = false;

	/// <summary>
	/// Only Failed, ParsingError and Success are returned by the parsers. Failed means the server
	/// answered with "o" false, and ParsingError means no readable result.
	/// </summary>
	enum ResponseType
	{
		ConnectionError = 1,
		ParsingError = 2,
		Failed = 3,
		Success = 4
	}

	#endregion
	
	#region LoginToServer

	/// <summary>
	/// Starts the Login process to determine if exisiting user or new user.
	/// </summary>
	/// <param name="handler"> called after login has been approved/declined </param>
	public void LoginToServer (System.Action<int> getTimeHandler)
	{
		if (UserDataIsSet())
		{
			JSONArray jsonArray = new JSONArray ();
			
			JSONClass loadData = new JSONClass ();
			loadData["_f"] 		  = "user/recover";
			loadData["fId"] 		  = m_FacebookUserId;
			loadData["fA"] = m_FacebookAccessToken;
			jsonArray.Add (loadData);
			
			JSONClass inboxData = new JSONClass ();
			inboxData["_f"] 		  = "message/inbox";
			inboxData["fId"] 		  = m_FacebookUserId;
			inboxData["fA"] = m_FacebookAccessToken;
			jsonArray.Add (inboxData);
			
			JSONClass chestCheckData = new JSONClass ();
			chestCheckData["_f"] 		   = "chest/check";
			chestCheckData["fId"] 	    = m_FacebookUserId;
			chestCheckData["fA"] = m_FacebookAccessToken;
			jsonArray.Add (chestCheckData);

			// canRetry is false here because login counts its own failures in failedLoginAttempts.
			MakeServerRequest (jsonArray, (bool success, string response) =>
			                          {
				if (success)
				{
					// The counter is reset on any reply that arrived, even one that later fails to
					// parse.
					failedLoginAttempts = 0;
					ResponseType status = ParseLoadUserData (response);
					// Failed means the server answered with "o" false, meaning no save exists, so
					// an account is created. Before that, LoadUserDataHandler has already received
					// an empty save string.
					if (status == ResponseType.Failed)    // no saved user
					{
						// new user
						CreateNewUserWithFacebookInfo ();
					}	
					else if (status == ResponseType.Success) // existing user & load is successfull
					{
						m_HasSuccessfullyLoggedIn = true;
						// One reply carries the results of all three batched calls. Each parser
						// picks its own entry by function name.
						ParseGetInboxData (response);
						ParseCheckChestTime (response, getTimeHandler);
						
						// callback handler for game linking 
						if (OnLoginHandler != null)
						{
							OnLoginHandler (true);
							// Each handler is cleared after firing, so it fires once per
							// assignment. Callers must set it again before the next login.
							OnLoginHandler = null;
						}
					}
					else if (OnLoginHandler != null) // the reply could not be read
					{
						OnLoginHandler (false);
						OnLoginHandler = null;
					}
				}
				else
				{
					failedLoginAttempts++;
					// failedLoginAttempts is shared with CreateNewUser. Up to three automatic
					// attempts are made before the player is asked.
					if (failedLoginAttempts < 3)
					{
						AVDebug.LogError ("Failed to Log In to server. Error: " + response + ". (Attempt " + failedLoginAttempts + ") Attempting again.");
						// Retries pass MenuTimedReward.ReceivedCanOpenUpdate as the chest-time
						// handler, whatever the first call was given.
						LoginToServer (MenuTimedReward.ReceivedCanOpenUpdate);
					}
					else
					{
						AVDebug.LogError ("Failed to Log In to server. (Attempt " + failedLoginAttempts + ") Not attempting again.");
						failedLoginAttempts = 0;
						AVMsgBox.ShowCustomTwoButton (Language.Translate ("Network.UnableToConnect"), Language.Translate ("Network.UnableToUseCloudRetry"),
						                              Language.Translate ("PopupBox.Continue"), Language.Translate ("PopupBox.Retry"),
						                              (AVMsgBoxResponse msgBoxResp) =>
						{
							// CUSTOM_BUTTON_ONE is the first button, labelled Continue. It gives
							// up and reports failure, and the other button retries.
							if (msgBoxResp == AVMsgBoxResponse.CUSTOM_BUTTON_ONE)
							{
								if (OnLoginHandler != null)
								{
									OnLoginHandler (false);
									OnLoginHandler = null;
								}
							}
							else
							{
								LoginToServer (MenuTimedReward.ReceivedCanOpenUpdate);
							}
						});
					}
				}
			}, false);
		}
	}
	
	public static bool CanLogIn ()
	{
		return UserDataIsSet();
	}

	#endregion
	
	#region LoadUserData

	/// <summary>
	/// Only Loads user data (do not use for login)
	/// </summary>
	public void ReloadUserData ()
	{
		if (UserDataIsSet())
		{
			JSONArray jsonArray = new JSONArray ();
			
			JSONClass loadData = new JSONClass ();
			loadData["_f"] 		  = "user/recover";
			loadData["fId"] 		  = m_FacebookUserId;
			loadData["fA"] = m_FacebookAccessToken;
			jsonArray.Add (loadData);
			
			MakeServerRequest (jsonArray, (bool success, string response) =>
			                   {
				if (success)
				{
					ParseLoadUserData (response, true);
				}	
			});
		}
	}
	
	#endregion
	
	#region New User
	
	/// <summary>
	/// Asks facebook for basic user info and then creates a new user with info required
	/// </summary>
	public void CreateNewUserWithFacebookInfo ()
	{
		if (UserDataIsSet())
		{
			if (AVFacebook.Instance.IsLoggedIn())
			{
				AVFacebook.Instance.GetMeApiResponse ((bool success, string response) =>
				{
					if (success) 
					{
						JSONNode rootNode = JSON.Parse (response);
						
						string email 		= (string)rootNode["email"];
						string gender 		= (string)rootNode["gender"];
						string timezoneConst = (string)rootNode["timezone"];
						string name 		= (string)rootNode["name"];
						string locale 		= (string)rootNode["locale"];
						
						string csvPlayingFacebookFriends = AVFacebook.Instance.GetFacebookFriendIdsAsCsv();
						
						CreateNewUser (email, gender, timezoneConst, name, locale, csvPlayingFacebookFriends);
					}
					else
					{
						// When the profile request fails, the account is still created with empty
						// profile fields. Only the id and token are required.
						CreateNewUser (string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
					}
				});
			}
			else
			{
				Debug.LogError ("Not logged into Facebook! Cannot use server!");
				CreateNewUser (string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
			}
		}
	}
	
	void CreateNewUser (string email, string gender, string timezone, string name, string locale, string csvPlayingFacebookFriends)
	{
		if (UserDataIsSet())
		{
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "user/create";
			jsonData["fId"] = m_FacebookUserId;
			jsonData["e"] = email;
			jsonData["g"] = gender;
			jsonData["t"] = timezone;
			jsonData["n"] = name;
			jsonData["l"] = locale;
			jsonData["fA"] = m_FacebookAccessToken;
			// New accounts start with an empty save.
			jsonData["s"] = string.Empty;
			jsonData["fF"] = csvPlayingFacebookFriends;
			
			MakeServerRequest (jsonData, (bool success, string response) =>
			                               {
				// Both a delivered reply and a true "o" flag are needed. Any other outcome counts
				// as a failed attempt.
				if (success && ValidateResponse ("user/create", response) == ResponseType.Success) 
				{
					failedLoginAttempts = 0;
					m_HasSuccessfullyLoggedIn = true;
					
					// callback to report new user
					if (OnNewUserLoginHandler != null)
					{
						OnNewUserLoginHandler();
						OnNewUserLoginHandler = null;
					}
					if (OnLoginHandler != null)
					{
						OnLoginHandler (true);
						OnLoginHandler = null;
					}
				}
				else
				{
					failedLoginAttempts++;
					// The limit of three and the user prompt mirror LoginToServer.
					if (failedLoginAttempts < 3)
					{
						AVDebug.LogError ("Failed to Create User on server. (Attempt " + failedLoginAttempts + ") Attempting again.");
						// make request again
						CreateNewUser (email, gender, timezone, name, locale, csvPlayingFacebookFriends);
					}
					else
					{
						AVDebug.LogError ("Failed to Create User on server. (Attempt " + failedLoginAttempts + ") Not attempting again.");
						failedLoginAttempts = 0;
						AVMsgBox.Show (Language.Translate ("Network.UnableToConnect"), Language.Translate ("Network.UnableToUseCloudRetry"), AVMsgBoxType.YES_NO,
									   (AVMsgBoxResponse msgBoxResp) =>
						{
							if (msgBoxResp == AVMsgBoxResponse.YES)
							{
								CreateNewUser (email, gender, timezone, name, locale, csvPlayingFacebookFriends);
							}
							else
							{
								if (OnLoginHandler != null)
								{
									OnLoginHandler (false);
									OnLoginHandler = null;
								}
							}
						});
					}
				}
			}, false);
		}
	}
	
	#endregion
	
	#region SaveUserData

	/// <summary>
	/// Saves the user data returning if the data was "outdated".
	/// Outdated data exists if the device was offline or the request timed out without retrieving a response.
	/// Re-loads server user data if "old save" is detected.
	/// </summary>
	/// <param name='serialData'>
	/// Serial data.
	/// </param>
	public void SaveUserData (string serialData, int levelProgress)
	{
		if (IsLoggedIn())
		{
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "user/save";
			jsonData["fId"] = m_FacebookUserId;
			jsonData["fA"] = m_FacebookAccessToken;
			jsonData["s"] = serialData;
			jsonData["l"] = levelProgress.ToString();

			MakeServerRequest (jsonData, (bool success, string response) =>
			                                   {
				if (success)
				{
					ParseSaveUserData (response);
				}
				else
				{
				}
			});
		}
	}

	public void GetServerTime ()
	{
		JSONArray jsonArray = new JSONArray ();
		
		JSONClass taskClass;
		
		taskClass = new JSONClass ();
		taskClass["_f"]	= "static/time";
		jsonArray.Add (taskClass);
		
		MakeServerRequest (jsonArray, (bool success, string response) =>
		                               {
			if (success)
			{
                Debug.Log("response = " + response);
				double serverTime = ParseResponse ("static/time", response).AsDouble;
				// These are seconds since the Unix epoch on the device's UTC clock. TimeOffset is
				// the value to add to device time to get server time. For example, server 1000 and
				// device 990 give +10.
				double deviceUTCTime = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
				GameData.Instance.TimeOffset = serverTime - deviceUTCTime;
				GameData.Instance.IsOnline = true;

                Debug.Log("time = " + deviceUTCTime);
                Debug.Log("time = " + GameData.Instance.TimeOffset);

			}
		}, true);

	}
	#endregion

	#region Add/Remove PushTokens, Message Inbox

	/// <summary>
	/// Requests a server push notification when a schedule ping has been sent to the device
	/// </summary>
	/// <param name="gcmId"> Unique Google Cloud Messaging ID</param>
	public void AddPushToken (string gcmId, System.Action<int> successHandler)
	{
		AddPushToken (gcmId, string.Empty, string.Empty, successHandler);
	}
	public void AddPushToken (string gcmId, string facebookID, string facebookAuth, System.Action<int> successHandler)
	{
		if (string.IsNullOrEmpty (gcmId))
		{
			return;
		}
		JSONClass jsonData = new JSONClass ();
		jsonData["_f"] = "user/pushToken";
		jsonData["t"]  = gcmId;
		if (LanguageManager.Instance.GetSupportedSystemLanguage () != null)    // if printed on iOS 7 simulator will return NULL
		{
			jsonData["l"] = LanguageManager.Instance.GetSupportedSystemLanguage()    // string
					                                                    .languageCode;
		}
		else
		{
			jsonData["l"] = "-1";
		}
		jsonData["p"] 	= "D";    // android
		
		// Truncation is toward zero. UTC+5:30 sends 5 and UTC-3:30 sends -3. The handler receives
		// the same value that was sent.
		TimeSpan localServerDifference = (DateTime.Now - DateTime.UtcNow);
		int hourOffset = (int)(localServerDifference.TotalHours);
		jsonData["c"] = hourOffset.ToString();
		
		// Both strings must be non-null. The Facebook pair is sent only when both are non-empty.
		if (facebookID.Length > 0 && facebookAuth.Length > 0)
		{
			jsonData["fId"] = facebookID;
			jsonData["fA"] = facebookAuth;
		}
		
		MakeServerRequest (jsonData, (bool success, string response) =>
		                               {
			if (success)
			{
				if (ValidateResponse ("user/pushToken", response) == ResponseType.Success)
				{
					if (successHandler != null)
					{
						successHandler (hourOffset);
					}
				}
			}
			else
			{}
		});
	}
	
	/// <summary>
	/// Removes the push token. eg asking to not to receive a particular message from the server
	/// </summary>
	/// <param name="gcmId"> The Google Cloud Messaging ID</param>
	public void RemovePushToken (string gcmId)
	{
		if (IsLoggedIn())
		{
			if (string.IsNullOrEmpty (gcmId))
			{
				return;
			}
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "user/removePushToken";
			jsonData["t"]  = gcmId;
			
			MakeServerRequest (jsonData, (bool success, string response) => {
				if (success) 
				{
					ValidateResponse ("user/removePushToken", response);
				}
				else
				{}
			});
		}
	}
	
	/// <summary>
	/// Gets the user inbox (containing messages like gifts etc). Currently retrieves all aid request messages
	/// </summary>
	public void GetMessageInbox ()
	{
		if (IsLoggedIn())
		{
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "message/inbox";
			jsonData["fId"] = m_FacebookUserId;
			jsonData["fA"] = m_FacebookAccessToken;
			
			MakeServerRequest (jsonData, (bool success, string response) => {
				if (success) 
				{
					ParseGetInboxData (response);
				}
				else
				{
				}
			});
		}
	}
	
	/// <summary>
	/// Sets inbox messages as accepted by server (and should no longer be available in loading)
	/// </summary>
	/// <param name="acceptedAidIds">csv list of messaged Ids accepted</param>
	public void AcceptAidRequests (string acceptedAidIds)
	{
		if (IsLoggedIn())
		{
			if (string.IsNullOrEmpty (acceptedAidIds))
			{
				return;
			}
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "message/accept";
			jsonData["fId"] = m_FacebookUserId;
			jsonData["fA"] = m_FacebookAccessToken;
			jsonData["mId"] = acceptedAidIds;
			
			MakeServerRequest (jsonData, (bool success, string response) =>
			                               {
				if (success)
				{
					if (ValidateResponse ("message/accept", response) == ResponseType.Success)
					{
						// The inbox is fetched again so GetUserInboxHandler sees the list without
						// the accepted messages.
						GetMessageInbox ();
					}
				}
				else
				{}
			});
		}
	}
	
	#endregion
	
	#region Aid: give or request
	
	/// <summary>
	/// Instantly helps users. Good for multirequest when it is also accepted immediately
	/// </summary>
	/// <param name="usersToAid">
	/// The users to aid in CSV format.
	/// </param>
	public void SendAidToUsers (string usersToAid)
	{
		if (IsLoggedIn())
		{
			if (string.IsNullOrEmpty (usersToAid))
			{
				return;
			}
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "aid/sendAid";
			jsonData["fId"] = m_FacebookUserId;
			jsonData["fA"] = m_FacebookAccessToken;
			jsonData["rId"] = usersToAid;
			jsonData["c"] = "hs";
			
			MakeServerRequest (jsonData, (bool success, string response) =>
			                                     {
				if (success)
				{
					ValidateResponse ("aid/sendAid", response);
				}
				else
				{}
			});
		}
	}
	
	/// <summary>
	/// Will send inbox messages to selected users which can then be accepted or declined.
	/// </summary>
	/// <param name="requestFromUsers">Request from users in CSV format</param>
	public void SendAidRequests (string requestFromUsers)
	{
		if (IsLoggedIn())
		{
			if (string.IsNullOrEmpty (requestFromUsers))
			{
				return;
			}
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "aid/sendRequest";
			jsonData["fId"] = m_FacebookUserId;
			jsonData["fA"] = m_FacebookAccessToken;
			jsonData["rId"] = requestFromUsers;
			jsonData["c"] = "hr";
			jsonData["l"].AsInt = 1;    // message type always 1 currently 1 = bonus gifts message
			
			MakeServerRequest (jsonData, (bool success, string response) =>
			                                     {
				if (success)
				{
					ValidateResponse ("aid/sendRequest", response);
				}
				else
				{}
			});
		}
	}
	
	#endregion
	
	#region Progression Scoring
	
	/// <summary>
	/// Submits a user's score on a level for server in-game ranking(s)
	/// </summary>
	/// <param name="levelNumber">The level achieved</param>
	/// <param name="score">The score achieved</param>
	public void PostScore (int levelNumber, int score)
	{
		PostScores (new int[]{levelNumber}, new int[]{score});
	}

	/// <summary>
	/// Submits a batch of user scores on levels for server in-game ranking(s)
	/// </summary>
	/// <param name="levelNumbers">Array of levels achieved</param>
	/// <param name="scores">Array of scores achieved</param>
	public void PostScores (int[] levelNumbers, int[] scores)
	{
		if (IsLoggedIn())
		{	
			if (levelNumbers.Length > 0 && scores.Length > 0)
			{
				JSONClass jsonData = new JSONClass ();
				jsonData["_f"] = "score/post";
				jsonData["fId"] = m_FacebookUserId;
				jsonData["fA"] = m_FacebookAccessToken;
				
				StringBuilder levelsCsv = new StringBuilder ();
				StringBuilder scoresCsv = new StringBuilder ();
				// Levels are zero-padded to at least three digits: 7 becomes "007" and 1234 stays
				// "1234". If the arrays differ in length, only the pairs up to the shorter length
				// are sent. Both arrays must be non-null.
				levelsCsv.Append (levelNumbers[0].ToString ("000"));
				scoresCsv.Append (scores[0]);
				for (int i = 1; i < levelNumbers.Length && i < scores.Length; i++)
				{
					levelsCsv.Append (",");
					scoresCsv.Append (",");
					levelsCsv.Append (levelNumbers[i].ToString ("000"));
					scoresCsv.Append (scores[i]);
				} 
				
				jsonData["l"] = levelsCsv.ToString();
				jsonData["s"] = scoresCsv.ToString();
								
				MakeServerRequest (jsonData, (bool success, string response) =>
				                                                     {
					if (success)
					{
						ParsePostScoresResponse (response);
					}
					else
					{}
				});
			}
		}
	}
	
	/// <summary>
	/// Gets the friends scores to a particular facebook id's progression
	/// </summary>
	/// <param name="levelNumber">The level to get (with respect to the facebookIds, not for all of the facebook id's progression)</param>
	/// <param name="facebookFriendIds">Friends csv for server ranking (with user id included)</param>
	public void GetScoresForLevel (int levelNumber, string friendFacebookIds)
	{
		if (IsLoggedIn())
		{	
			if (!string.IsNullOrEmpty (friendFacebookIds))
			{
				JSONClass jsonData = new JSONClass ();
				jsonData["_f"] = "score/board";
				jsonData["fId"] = m_FacebookUserId;
				jsonData["fA"] = m_FacebookAccessToken;
				jsonData["f"] = friendFacebookIds;
				// This is the same three-digit format as PostScores, so board requests match
				// posted levels.
				jsonData["l"] = levelNumber.ToString ("000");
				
				MakeServerRequest (jsonData, (bool success, string response) =>
				                                                             {
					if (success)
					{
						ParseGetLevelScores (response);
					}
					else
					{}
				});
			}
		}
	}
	
	/// <summary>
	/// Gets all scores for CSV user list (ACTUALLY a CSV of CSVs!)
	/// ("1,2;2,3;3,4")
	///  ^   ^ ^ ^ ^ ^- Level 4 for user 3
	///  |	 | |  `--- Level 3 for user 2
	///  |	 | `----- Level 2 for user 2
	///  |	 `------- Level 1 for user 1
	///  `------------ it is a CSV of CSVs because it was already parsed into an almost C# readable format.
	/// </summary>
	/// <param name="facebookIdCsv">Facebook id csv.</param>
	public void GetAllScoresForUsers (string facebookIdCsv)
	{
		// At least two characters are required. A null string throws here.
		if (IsLoggedIn() && facebookIdCsv.Length > 1)
		{	
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "score/userBoard";
			jsonData["fId"] = m_FacebookUserId;
			jsonData["fA"] = m_FacebookAccessToken;
			jsonData["f"] = facebookIdCsv;
			
			MakeServerRequest (jsonData, (bool success, string response) =>
			                   {
				if (success)
				{
					ParseAllScoresForUsers (response);
				}
				else
				{}
			});
		}
	}
	#endregion

	#region Facebook Friends Progress
	/// <summary>
	/// Gets the last completed level from a list (csv) of friends by id
	/// </summary>
	/// <param name="friendFacebookIds">Friend facebook ids.</param>
	public void GetFriendsLevelProgress (string friendFacebookIds)
	{
		if (IsLoggedIn())
		{
			if (string.IsNullOrEmpty (friendFacebookIds))
			{
				return;
			}
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "friend/level";
			jsonData["fId"] = m_FacebookUserId;
			jsonData["fA"] = m_FacebookAccessToken;
			jsonData["f"] = friendFacebookIds;
			
			MakeServerRequest (jsonData, (bool success, string response) => {
				if (success) 
				{
					ParseGetFriendProgress (response);
				}
				else
				{}
			});
		}
	}

	#endregion
	
	#region Treasure Chests
	/// <summary>
	/// Requests a time from the server until the treasure chest can be opened
	/// Does timing from initial server response, so time count starts behind depending on server request
	/// </summary>
	/// <param name="handler">Handler with time count as paramater</param>
	public void CheckCanOpenTreasureChest (System.Action<int> handler)
	{
		if (IsLoggedIn())
		{	
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "chest/check";
			jsonData["fId"] = m_FacebookUserId;
			jsonData["fA"] = m_FacebookAccessToken;
			
			MakeServerRequest (jsonData, (bool success, string response) =>
			                                     {
				if (success)
				{
					ParseCheckChestTime (response, handler);
				}
				else
				{}
			});
		}
	}
	
	/// <summary>
	/// Tells the server the chest has been opened (resetting the timer)
	/// </summary>
	public void OpenTreasureChest ()
	{
		if (IsLoggedIn())
		{	
			JSONClass jsonData = new JSONClass ();
			jsonData["_f"] = "chest/open";
			jsonData["fId"] = m_FacebookUserId;
			jsonData["fA"] = m_FacebookAccessToken;
			
			MakeServerRequest (jsonData, (bool success, string response) =>
			                                    {
				if (success)
				{
					ValidateResponse ("chest/open", response);
				}
				else
				{}
			});
		}
	}
	
	#endregion
	
	#region Response Parsers
	
	void ParseGetLevelScores (string response)
	{
		JSONNode jsonNode = ParseResponse ("score/board", response);
		if (jsonNode != null)
		{
			if (jsonNode["o"].AsBool)
			{
				// The level comes back as a padded string. int.Parse("007") gives 7.
				int levelSentBack = int.Parse ((string)jsonNode["l"]);
				JSONArray users = (JSONArray)jsonNode["b"];
				
				List<JSONNode> scoreList = new List<JSONNode> ();
				
				for (int s = 0; s < users.Count; s++)
				{
					scoreList.Add (users[s]);
				}
				
				if (GetScoresForLevelHandler != null)
				{
					GetScoresForLevelHandler (levelSentBack, scoreList);
				}
			}
		}
	}
	
	void ParseAllScoresForUsers (string response)
	{
		JSONNode jsonNode = ParseResponse ("score/userBoard", response);
		if (jsonNode != null)
		{
			if (jsonNode["o"].AsBool)
			{
				JSONNode usersList = jsonNode["b"];
				
				pJSON pusersList = new pJSON (usersList);
				
				if (GetScoresForAllUsersHandler != null)
				{
					GetScoresForAllUsersHandler (pusersList);
				}
			}
		}
	}
	
	void ParsePostScoresResponse (string response)
	{
		JSONNode jsonNode = ParseResponse ("score/post", response);
		if (jsonNode != null)
		{
			if (jsonNode["o"].AsBool)
			{
				pJSON pjson = new pJSON (jsonNode["l"]);
				if (PostScoresSuccessHandler != null)
				{
					PostScoresSuccessHandler (pjson);
				}
			}
		}
	}
	
	/// <summary>
	/// Parses the load user data.
	/// </summary>
	/// <returns>
	/// The load user data.
	/// </returns>
	/// <param name='response'>
	/// Response.
	/// </param>
	ResponseType ParseLoadUserData (string response, bool isPostLoginMerge = false)
	{
		JSONNode jsonNode = ParseResponse ("user/recover", response);
		if (jsonNode != null)
		{
			bool saveDataWasFound = jsonNode["o"].AsBool;
			
			if (saveDataWasFound)
			{
				string saveData = (string)jsonNode["s"];
				
				// A reload delivers the save through OnSaveDataMergeResponse and leaves the login
				// flag alone. A login delivers it through LoadUserDataHandler and marks the
				// session logged in.
				if (isPostLoginMerge)
				{
					if (OnSaveDataMergeResponse != null)
					{
						OnSaveDataMergeResponse (m_FacebookUserId, saveData);
					}
				}
				else if (LoadUserDataHandler != null)
				{
					m_HasSuccessfullyLoggedIn = true;
					LoadUserDataHandler (m_FacebookUserId, saveData);
				}
				return ResponseType.Success;
			}
			else
			{
				// If a reload finds no save, no handler is called. The Failed return is the only
				// sign.
				if (!isPostLoginMerge)
				{
					if (LoadUserDataHandler != null)
					{
						LoadUserDataHandler (m_FacebookUserId, string.Empty);
					}
				}
				return ResponseType.Failed;
			}
		}
		else
		{
			AVDebug.LogError ("Server Interface: [user/recover error] :" + response);
			return ResponseType.ParsingError;
		}
	}
	
	ResponseType ParseSaveUserData (string response)
	{
		JSONNode jsonNode = ParseResponse ("user/save", response);
		if (jsonNode != null)
		{
			// success
			bool outcome = jsonNode["o"].AsBool;
			if (outcome)
			{
				// "p" marks this save as older than the server copy. ReloadUserData then passes
				// the server copy to OnSaveDataMergeResponse.
				bool oldSave = jsonNode["p"].AsBool;
				if (oldSave)
				{
					// reload data if server reports this data is old
					ReloadUserData ();
				}
				
				return ResponseType.Success;
			}
			else
			{
				return ResponseType.Failed;
			}
		}
		else
		{
			return ResponseType.ParsingError;
		}
	}
	
	ResponseType ParseGetFriendProgress (string response)
	{
		JSONNode jsonNode = ParseResponse ("friend/level", response);
		if (jsonNode != null)
		{
			// success
			bool outcome = jsonNode["o"].AsBool;
			if (outcome)
			{
				// friend facebook id, level it's on
				pJSON pjson = new pJSON ();
				pjson.json = jsonNode["b"];
				
				if (GetFriendProgressHandler != null)
				{
					GetFriendProgressHandler (pjson);
				}
				
				return ResponseType.Success;
			}
			else
			{
				if (GetFriendProgressHandler != null)
				{
					// Listeners get a null pJSON when the server reports failure. When the reply
					// cannot be read, they are not called at all.
					GetFriendProgressHandler (null);
				}
				return ResponseType.Failed;
			}
		}
		else
		{
			return ResponseType.ParsingError;
		}
	}
	
	ResponseType ParseGetInboxData (string response)
	{
		JSONNode parseNode = ParseResponse ("message/inbox", response);
		if (parseNode != null)
		{
			bool hasFoundInboxData = parseNode["o"].AsBool;
			if (hasFoundInboxData)
			{
				// Note: JSONArrays require node representation to have actual concrete data
				// structures behind them (ie parsed into memory with a custom node). It is useful
				// for server --> client but not ideal for client -- > server progamming
				JSONArray inboxArray = (JSONArray)parseNode["i"];
				
				if (GetUserInboxHandler != null)
				{
					// pJSON makes output more flexible
					GetUserInboxHandler (new pJSON (inboxArray));
				}
				return ResponseType.Success;
			}
			else
			{
				return ResponseType.Failed;
			}
		}
		else
		{
			return ResponseType.ParsingError;
		}
	}

	ResponseType ParseCheckChestTime (string response, System.Action<int> handler)
	{
		JSONNode parseNode = ParseResponse ("chest/check", response);
		if (parseNode != null)
		{
			bool outcome = parseNode["o"].AsBool;
			if (outcome)
			{
				if (handler != null)
				{
					// On success the handler gets the server's "t" value. Otherwise it gets -1, so
					// handlers must treat -1 as "no time known".
					handler (parseNode["t"].AsInt);
				}
				return ResponseType.Success;
			}
			else
			{
				if (handler != null)
				{
					handler (-1);
				}
				return ResponseType.Failed;
			}
		}
		else
		{
			if (handler != null)
			{
				handler (-1);
			}
			return ResponseType.ParsingError;
		}
	}
	#endregion
	
	#region Communications
	
	// request server
	void MakeServerRequest (JSONClass jsonData, Action<bool, string> handler, bool canRetry = true)
	{
		JSONNode jsonOut = new JSONArray ();
		// In SimpleJSON, assigning to index -1 of a JSONArray appends. A single call is wrapped
		// into a one-element batch so the server always receives an array. FinishServerRequest
		// also reads json[0]["_f"], so the first entry's function name is what names the request.
		jsonOut[-1] = jsonData;
		
		StartCoroutine (IeMakeServerRequest (jsonOut, canRetry, handler));
	}

	void MakeServerRequest (JSONArray jsonData, Action<bool, string> handler, bool canRetry = true)
	{
		StartCoroutine (IeMakeServerRequest (jsonData, canRetry, handler));
	}

	IEnumerator IeMakeServerRequest (JSONNode functionContainer, bool canRetry, Action<bool, string> handler)
	{
		indicator.HasStartedServerRequest ();

		WWWForm form = new WWWForm ();
		// The whole batch travels as one form field. Because a WWWForm is attached, WWW sends it
		// as a POST.
		form.AddField ("_jsonData", functionContainer.ToString ());

		WWW request = new WWW (apiURL, form);

		bool hasDisposed = false;

		// The timeout sets hasDisposed so that the code after the yield skips its own handler
		// call. The handler then gets (false, "Connection timed out") from this closure.
		// FinishServerRequest may then start another attempt with the same handler, so one request
		// can reach its handler several times.
		StartCoroutine (CustomWWWTimeout (request, ConnectionTimeoutTime, () =>
		                                                    {
			hasDisposed = true;
			if (RequestAttemptFailed != null)
			{
				RequestAttemptFailed ();
			}
            handler(false, "Connection timed out");
			FinishServerRequest (functionContainer, false, canRetry, handler);
		}));

		yield return request;

		if (!hasDisposed)
		{
			if (string.IsNullOrEmpty (request.error))
			{
				// If the handler throws, TryCatchRequestHandler has already ended the indicator
				// and returns false. FinishServerRequest is skipped, so there is no retry.
				if (TryCatchRequestHandler (handler, true, request.text))
				{
					// No handler is passed because a success never starts another attempt.
					FinishServerRequest (functionContainer, true, canRetry);
				}
			}
			else
			{
				if (RequestAttemptFailed != null)
				{
					RequestAttemptFailed ();
				}
				if (TryCatchRequestHandler (handler, false, request.error))
				{
					FinishServerRequest (functionContainer, false, canRetry, handler);
				}
			}
		}
	}

	/// <summary>
	/// Ends the activity indicator or starts another attempt, depending on canRetry and the
	/// per-function failure count. A success always resets that count.
	/// </summary>
	void FinishServerRequest (JSONNode json, bool success, bool canRetry, Action<bool, string> handler = null)
	{
		// find function name
		string functionName = (string)json[0]["_f"];

		// Requests made with canRetry false end the indicator after one attempt. LoginToServer and
		// CreateNewUser pass false and run their own retry and prompt logic.
		if (!canRetry)
		{
			indicator.HasEndedServerRequest (!success, functionName);
			return;
		}

		if (string.IsNullOrEmpty (functionName))
		{
			indicator.HasEndedServerRequest (!success, functionName);
			return;
		}

		// Failure counts are kept per function name, not per request. Overlapping requests for the
		// same function share one counter, and a success from any of them resets it.
		if (!functionFailCount.ContainsKey (functionName))
		{
			functionFailCount.Add (functionName, 0);
		}
		
		if (success)
		{
			functionFailCount[functionName] = 0;
			indicator.HasEndedServerRequest (!success, functionName);
		}
		else if (++functionFailCount[functionName] < failureLimit)
		{
			StartCoroutine (IeMakeServerRequest (json, true, handler));
		}
		else
		{
			functionFailCount[functionName] = 0;
			indicator.HasEndedServerRequest (!success, functionName);
		}
	}

	/// <summary>
	/// Try-catches a request handler.
	/// </summary>
	/// <returns>
	/// True if successful.
	/// </returns>
	bool TryCatchRequestHandler (Action<bool, string> handler, bool success, string response)
	{
		// Runs a response handler so that an exception cannot stop the coroutine. Returns false
		// when the handler threw.
		try
		{
			// All response parsing runs inside callers' handlers, so an exception from a parser
			// lands here. An example is int.Parse on a bad level string.
			handler (success, response);
		}
		catch (System.Exception err)
		{
			AVDebug.LogError ("ServerInterface || Failed handling request response with error: " + err);
			// This passes the response text where other calls pass the function name.
			indicator.HasEndedServerRequest (true, response);
			return false;
		}

		return true;
	}

	/// <summary>
	/// A custom implementation of patching WWW to take care of unresponsive requests
	/// </summary>
	IEnumerator CustomWWWTimeout (WWW req, float time, Action OnDispose)
	{
		// WaitForSeconds runs on scaled time, so the timeout stretches with Time.timeScale.
		yield return new WaitForSeconds (time);
		if (!req.isDone)
		{
			if (OnDispose != null)
			{
				OnDispose ();
			}
			req.Dispose ();
		}
	}

	static bool UserDataIsSet ()
	{
		// Both the id and the token must be non-empty. Every request that builds on "fId"/"fA" is
		// gated on this.
		if (string.IsNullOrEmpty (m_FacebookUserId) || string.IsNullOrEmpty (m_FacebookAccessToken))
		{
			
			if (!errorOnFirstAttempt)
			{
				errorOnFirstAttempt = true;
			}
			return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Checks only the "o" flag of the named function's result. The payload is ignored.
	/// </summary>
	ResponseType ValidateResponse (string function, string response)
	{
		JSONNode outputNode = ParseResponse (function, response);
		if (outputNode != null)
		{
			// success
			bool outcome = outputNode["o"].AsBool;
			
			if (outcome)
			{
				return ResponseType.Success;
			}
			else
			{
				return ResponseType.Failed;
			}
		}
		else
		{
			AVDebug.LogError ("Server Interface: [" + function + " response] failed validation");
			return ResponseType.ParsingError;
		}
	}

	/// <summary>
	/// Returns the named function's result node. It returns null for an empty reply, "data" of null
	/// or false, or any parse exception.
	/// </summary>
	JSONNode ParseResponse (string funcName, string response)
	{
		if (string.IsNullOrEmpty (response))
		{
			AVDebug.LogError ("Server Interface: " + funcName + " contained null data");
			return null;
		}

		try
		{
			JSONNode responseNode = JSON.Parse (response);
			JSONNode data = responseNode["data"];
			
			// A "data" value of "null" or "false" means the server returned nothing usable.
			// Returning null makes every caller treat this as a parsing error.
			if (data.Value == "null" || data.Value == "false")
			{
				AVDebug.LogWarning ("Server Interface: " + funcName + " no valid response data");
				return null;
			}
			
			// Each batched call's result sits under "_functions", keyed by its "_f" name. This
			// lets one response serve several parsers.
			return responseNode["_functions"][funcName];
		}
		catch (System.Exception)
		{
			return null;
		}
	}

	#endregion
	
	void OnDestroy ()
	{
		// This is static and never cleared here, so it stays true for the rest of the process.
		HasDestroyed = true;
	}

	void Start ()
	{
		if (indicator == null)
		{
			AVDebug.LogError ("ServerInterface: indicator is null! There is probably a 'ServerInterface' left in the game scene. Delete it.");
		}
	}

	/// <summary>
	/// Both conditions are required. Clearing the credentials on logout makes this false even
	/// though m_HasSuccessfullyLoggedIn is never reset to false here.
	/// </summary>
	public static bool IsLoggedIn ()
	{
		return UserDataIsSet() && m_HasSuccessfullyLoggedIn;
	}

	/// <summary>
	/// Credentials are static, so every instance shares them and they outlive this object.
	/// </summary>
	public void SetFacebookIdAndAccessToken (string fbId, string fbAuth)
	{
		m_FacebookUserId = fbId;
		m_FacebookAccessToken = fbAuth;
		UserDataIsSet ();
	}

	public void UserHasLoggedOutOfFacebook ()
	{
        m_FacebookUserId = string.Empty;
        m_FacebookAccessToken = string.Empty;
		errorOnFirstAttempt = false;
	}
}
