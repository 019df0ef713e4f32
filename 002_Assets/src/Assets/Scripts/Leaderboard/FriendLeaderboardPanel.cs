using UnityEngine;
using System.Collections.Generic;
using TorriRo;
using SimpleJSON;
using System;
using System.Linq;

/// <summary>
/// Builds the friend leaderboard for one level. It places a board prefab under the given parent and
/// fills its scrollable area with friend score cells, or with a login cell when the user is not
/// signed in to Facebook.
/// </summary>
public class FriendLeaderboardPanel : MonoBehaviour
{
    /////////////////
    /// Variables ///
    /////////////////
    
    tk2dUIScrollableArea FriendsContentPanel;
    public GameObject LeaderboardPrefab;
    public GameObject LeaderboardArrowsPrefab;
    public GameObject friendPrefab;
    public GameObject inviteFriendPrefab;
    public GameObject facebookLoginPrefab;
    public System.Action<int> OnLeaderboardUpdated;
    private System.Action OnDestroyAction;

    private int LevelNumber;
    private List<GameObject> facebookIcons;
    private bool hasAddedFriendScoreListener = false;
    private FriendScoreContainer competitorFriend;

    private MeshRenderer panelRenderer;
    private GameObject arrowsObject;
    private GameObject boardObj;

    public bool doesSlideIn = false;
    public float slideInTime = 1f;
    public iTween.EaseType easeType = iTween.EaseType.easeInBounce;

    //////////////////////
    /// Initialization ///
    //////////////////////

	public void InitializeWithLevel(int level, GameObject parent)
    {
        // create leaderboard board as sibling object
        boardObj = Instantiate(LeaderboardPrefab);
        boardObj.transform.parent = parent.transform;
        // With doesSlideIn the board starts at y -2, and StartSlideIn tweens it to -6.9. Without
        // it, the board is placed at -6.9 directly.
        boardObj.transform.localPosition = doesSlideIn ? new Vector3(0, -2f, 0.1f) : new Vector3(0, -6.9f, 0.1f);

        // create arrows as child of the board
        arrowsObject = Instantiate(LeaderboardArrowsPrefab);
        arrowsObject.transform.parent = boardObj.transform;
        arrowsObject.transform.localPosition = Vector3.zero;
        // The arrows stay hidden until friend scores are shown.
        arrowsObject.SetActive(false);

        // record board ref
        panelRenderer = boardObj.GetComponent<MeshRenderer>();

		// retrieve content panel ref from prefab
		FriendsContentPanel = boardObj.GetComponentInChildren<tk2dUIScrollableArea>();

        // initialization of member variables
        facebookIcons = new List<GameObject>();
        LevelNumber = level;

        // display friend scores if logged into facebook, otherwise display login icons
        if (AVFacebook.Instance.IsLoggedIn())
        {
            ShowFriendScores();
        }
        else
        {
            ShowLogInToFacebookIcons();
        }
    }

	/// <summary>
	/// Moves the board only when doesSlideIn is set. It tweens boardObj, so it must be called after
	/// InitializeWithLevel.
	/// </summary>
	public void StartSlideIn ()
	{
		// start a tween of this game object
		if (doesSlideIn) {
			iTween.MoveTo (boardObj, iTween.Hash("time", slideInTime, "position", new Vector3(0, -6.9f, 0.1f), "easeType", easeType, "looptype", iTween.LoopType.none, "islocal", true));
		}
	}

    /// <summary>
    /// Null until friend scores have been shown. It is also null when the top-friends list for the
    /// level is empty.
    /// </summary>
    public FriendScoreContainer GetCompetitorFacebookFriend()
    {
        return competitorFriend;
    }

    /// <summary>
    /// Handles the server's scores response. The listener is removed on every response, even one
    /// for another level, so a later login attempt must add it again.
    /// </summary>
    public void ReceivedFacebookFriendScores(int level, List<JSONNode> jsonList)
    {
        RemoveFriendScoresListener();

        // Responses for any other level are dropped without rebuilding the board.
        if (level == LevelNumber)
        {
            // Add friend scores to highscores
            string levelKey = level.ToString();
            for (int i = 0; i < jsonList.Count; i++)
            {
                string friendId = jsonList[i]["fId"];
                int score = jsonList[i]["s"].AsInt;
                AVFacebook.Instance.AddFriendScore(friendId, levelKey, score);
            }

            // Record that we've updated the level, so the player doesn't get pinged again unless a certain time has passed
            Singleton<GameData>.Instance.SetScoresRefreshedForLevel(level);
            AVPrefs.Save();

            ShowFriendScores();
        }
    }

    /// <summary>
    /// Destroys every cell under the content container, along with the login cells. The container
    /// itself is kept.
    /// </summary>
    private void RemoveExistingCells()
    {
		// get all children attached to content panel, except for the content panel itself
        Transform[] existingLayouts = FriendsContentPanel.contentContainer.GetComponentsInChildren<Transform>();
        foreach (Transform t in existingLayouts)
        {
            // GetComponentsInChildren includes the container's own transform, so it is skipped
            // here.
            if (t != FriendsContentPanel.contentContainer.transform)
            {
                // remove the layout item in the scrollable content area, then destroy the child object
                tk2dUILayout layout = t.gameObject.GetComponent<tk2dUILayout>();
                FriendsContentPanel.ContentLayoutContainer.RemoveLayout(layout);
                Destroy(t.gameObject);
            }
        }

        // clean up login icons if they are being displayed
        foreach (GameObject g in facebookIcons)
        {
            Destroy(g);
        }
    }

    /////////////////
    /// Callbacks ///
    /////////////////

    private void ShowFriendScores()
    {
        RemoveExistingCells();

        // show back arrows
        arrowsObject.SetActive(true);

        // check if user has a highscore for relevant level key; if not, initialize user score to 0
        string levelKey = LevelNumber.ToString();
        // -1 means the user has no score for this level. Adding 0 gives the local user a score
        // entry, so they can be ranked with their friends.
        if (AVFacebook.Instance.GetHighScoreForUser(AVFacebook.Instance.GetCurrentUserId(), levelKey) == -1)
        {
            AVFacebook.Instance.AddLocalUserScore(levelKey, 0);
        }

        List<AVFacebookFriend> topFriends = AVFacebook.Instance.GetTopFriendScoresForLevel(levelKey, 10); // 9 friends + local user
        List<FriendScoreContainer> friendScoreContainers = new List<FriendScoreContainer>();

        // create a leaderboard cell with the appropriate text & picture for each friend
        for (int i = 0; i < topFriends.Count; i++)
        {
            GameObject scoreObj = Instantiate(friendPrefab);
            scoreObj.transform.parent = FriendsContentPanel.contentContainer.transform;
            scoreObj.transform.localPosition = new Vector3(0, 0, -0.05f); // slightly in front of background

            // add to list of content panel
            FriendsContentPanel.ContentLayoutContainer.AddLayoutAtIndex(scoreObj.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), i);

            // all friends should have scores for relevant level, unless they have not played this level before
            FriendScoreContainer fsc = scoreObj.GetComponent<FriendScoreContainer>();

            if (topFriends[i].ProfilePicture != null)
            {
                tk2dSprite profilePicSprite = AVtk2dSprite.CreateTk2dSprite(topFriends[i].ProfilePicture);
                profilePicSprite.gameObject.name = topFriends[i].Name + " pic";
                // The rank shown is the 1-based position in topFriends. LeaderboardScores is
                // indexed directly, so every returned friend needs an entry for levelKey.
                fsc.SetFriendScore(topFriends[i].ID, topFriends[i].Name, i + 1, topFriends[i].LeaderboardScores[levelKey], profilePicSprite);
            }
            else
            {
                // if this friend doesn't have a pic, set up the cell to listen for when a pic becomes available
                fsc.SetFriendScore(topFriends[i].ID, topFriends[i].Name, i + 1, topFriends[i].LeaderboardScores[levelKey], null);
                // A for-loop variable is shared by all iterations. Without this copy, every
                // callback would read the final value of i.
                int friendIndex = i; // closure alert

                Action<Texture2D> callback = (texture) =>
                {
                    tk2dSprite spr = AVtk2dSprite.CreateTk2dSprite(texture);
                    spr.gameObject.name = topFriends[friendIndex].Name + " pic";
                    fsc.AddSprite(spr);
                    return;
                };

                topFriends[friendIndex].OnProfilePictureDownloaded += callback;

                // If removed prior to being completed, removed callback, avoiding closure over destroyed object
                OnDestroyAction += () =>
                {
                    topFriends[friendIndex].OnProfilePictureDownloaded -= callback;
                    return;
                };
            }

            friendScoreContainers.Add(fsc);
        }

        // always put invite friend button at end of list
        GameObject inviteObj = Instantiate(inviteFriendPrefab);
        inviteObj.transform.parent = FriendsContentPanel.contentContainer.transform;
        inviteObj.transform.localPosition = new Vector3(0, 0, -0.05f); // slightly in front of background

        // add to list of content panel
        FriendsContentPanel.ContentLayoutContainer.AddLayoutAtIndex(inviteObj.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), topFriends.Count);
        
        // Measured after the invite cell is added, so the scroll length covers every row.
        FriendsContentPanel.ContentLength = FriendsContentPanel.MeasureContentLength();

        // record local user for closest competitor
        if (topFriends.Count > 0)
        {
            int index = -1; // index of competition eligible friend in friendScoreContainers
            string localUserId = AVFacebook.Instance.GetCurrentUserId();

            // Finds the local user's row by id. Without a match, index stays -1.
            for (int i = 0; i < friendScoreContainers.Count; i++)
            {
                if (friendScoreContainers[i].Id == localUserId)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1) // local user not in the list
            {
                competitorFriend = friendScoreContainers[friendScoreContainers.Count - 1];
            }
            else if (index == 0) // local user is top dog, no one to compare to
            {
                competitorFriend = friendScoreContainers[0];
            }
            else // local user is not incredible (YET)
            {
                // The competitor is the row just above the user. For example, a user at index 3
                // (rank 4) gets index 2 (rank 3).
                competitorFriend = friendScoreContainers[index - 1];
            }
        }
        else
        {
            competitorFriend = null;
        }

        if (OnLeaderboardUpdated != null)
        {
            OnLeaderboardUpdated(LevelNumber);
        }
    }

    private void ShowLogInToFacebookIcons()
    {
        RemoveExistingCells();

        // display board
        panelRenderer.enabled = true;
        arrowsObject.SetActive(false);

        // create a board cell with these text elements
        GameObject loginObj = Instantiate(facebookLoginPrefab);
        loginObj.transform.parent = FriendsContentPanel.transform;
        loginObj.transform.localPosition = new Vector3(0, 0, -0.05f); // slightly in front of background

        // add button on press logic
        LeaderboardButtonContainer lbbc = loginObj.GetComponent<LeaderboardButtonContainer>();
        // Clicking starts the login, which refills the board with friend scores once they arrive.
        lbbc.Button.UIItem.OnClick += LogInToFacebook;

        // add the cell to the content panel
        facebookIcons.Clear();
        facebookIcons.Add(loginObj);
    }

    private void LogInToFacebook()
    {
        // The listener is added before the login request so the later scores response is caught.
        // It stays registered when login fails.
        AddFriendScoresListener();
        Singleton<Analytics>.Instance.RecordFacebookLoginAttempt("PreLevel/Leaderboard");
        GameData.LoginFacebookUser((success) =>
        {
            // If we've successfully logged in, record this, and get friend scores
            if (success)
            {
                Singleton<Analytics>.Instance.RecordFacebookLogin("PreLevel/Leaderboard");
                // Scores arrive later through GetScoresForLevelHandler and are handled by
                // ReceivedFacebookFriendScores.
                Singleton<ServerInterface>.Instance.GetScoresForLevel(LevelNumber, AVFacebook.Instance.GetFacebookFriendIdsAsCsv());
            }
        }
        );
    }

    public void AddFriendScoresListener()
    {
        // The flag prevents a second subscription, which would run the handler twice per response.
        if (!hasAddedFriendScoreListener)
        {
            hasAddedFriendScoreListener = true;
            Singleton<ServerInterface>.Instance.GetScoresForLevelHandler += ReceivedFacebookFriendScores;
        }
    }

    public void RemoveFriendScoresListener()
    {
        if (hasAddedFriendScoreListener)
        {
            Singleton<ServerInterface>.Instance.GetScoresForLevelHandler -= ReceivedFacebookFriendScores;
            hasAddedFriendScoreListener = false;
        }
    }

    ////////////////////////
    /// Cleanup Callbacks //
    ////////////////////////

    void OnDestroy()
    {
        // Unsubscribes from the server and from pending profile picture downloads. This keeps
        // their callbacks from reaching this panel or its destroyed cells.
        RemoveFriendScoresListener();

        if (OnDestroyAction != null)
        {
            OnDestroyAction();
        }
    }
}
