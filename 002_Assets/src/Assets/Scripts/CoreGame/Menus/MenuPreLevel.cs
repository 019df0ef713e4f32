/*
 * Shows the pre-level panel for the level held in the static CurrentLevelIcon. The panel shows the
 * stars earned from the saved high score, the next score target or a rival's score, and the boost
 * buttons that apply to the level's end condition and game mode. Play starts the level when lives
 * remain; otherwise it opens the lives menu and sets SaveBoosters, so the next instance restores
 * the boosts chosen here. Static fields carry booster choices and any pending auto-activated boost
 * between instances of this menu. The leaderboard panel can trigger a rebuild of the panel through
 * LeaderboardHasUpdated while the menu is open.
 */
using System.Collections.Generic;
using UnityEngine;
using TorriRo;
using System.Globalization;

public class MenuPreLevel : BaseSubMenu
{
    /// <summary>
    /// Must be set before OnInitialize, which reads the level number, star boundaries, end
    /// condition and game mode from this icon.
    /// </summary>
    public static MapLevelIcon CurrentLevelIcon = null;

    public AVtk2dButton         PlayButton;
    public AVtk2dButton         CloseButton;
	public tk2dTextMesh         LevelText;
    public tk2dTextMesh         TargetText;
    public List<PreLevelBoostButton> PreLevelBoosts;
    public GameObject[]         StarsLit;

	public tk2dSprite			TargetIcon;
	public GameObject			ProfileFrame;

    public FriendLeaderboardPanel leaderboardPanel;

    private int numberOfStars;
    private bool needToRemoveHandler = false;

    /// <summary>
    /// This is static so that LevelDisplayed can report the level without an instance.
    /// </summary>
    static int levelNumber;

    /// <summary>
    /// These flags remember, per boost slot 0 to 3, whether the boost was on. ActivateBoost sets
    /// them, and SetupPanelForLevel reapplies them only when SaveBoosters is set.
    /// </summary>
    static bool lastBooster1Enabled = false;
    static bool lastBooster2Enabled = false;
    static bool lastBooster3Enabled = false;
    static bool lastBooster4Enabled = false;
    //for use in circumstances when level reset after IAP lives purchase or insufficient lives, memory needs to pass to next instance
    static bool[] boosterSelected = new bool[4];

    public static bool SaveBoosters { protected get; set; }

    /// <summary>
    /// A pending request to preselect one boost the next time this menu opens for
    /// autoActivateLevel. Pressing Play clears it, and so does hiding or playing with that boost
    /// deselected.
    /// </summary>
    static bool autoActiveBoost = false;
    static ePreLevelBoostType autoActiveBoostType;
    static int autoActivateLevel;

	/// <summary>
	/// Only one auto-activation is held at a time, so a later call overwrites the earlier level and
	/// boost.
	/// </summary>
	public static void AutoActivateBoostForLevel(int level, ePreLevelBoostType boost)
	{
		autoActiveBoost = true;
		autoActiveBoostType = boost;
		autoActivateLevel = level;
	}

	/// <summary>
	/// Button identity is matched against the first four entries of PreLevelBoosts, so slot order
	/// in that list decides which flag is set.
	/// </summary>
	public void ActivateBoost(PreLevelBoostButton button, bool active)
	{
		if (button == PreLevelBoosts[0])
		{
			lastBooster1Enabled = active;
		}
		else if (button == PreLevelBoosts[1])
		{
			lastBooster2Enabled = active;
		}
        else if (button == PreLevelBoosts[2])
        {
            lastBooster3Enabled = active;
        }
        else if (button == PreLevelBoosts[3])
        {
            lastBooster4Enabled = active;
        }
    }

    public override void OnInitialize()
	{
		foreach (PreLevelBoostButton button in PreLevelBoosts)
		{
			button.SetMenu(this);
		}

		PlayButton.UIItem.OnClick += () =>
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			autoActiveBoost = false;
		    // The remembered selections are cleared before playing so that a later fresh panel
		    // does not preselect them. If lives are out, the current state is carried through
		    // lastBoosterNEnabled and SaveBoosters instead.
		    for (int i = 0; i < boosterSelected.Length; i++)
		    {
		        boosterSelected[i] = false;
		    }

        if (Singleton<LivesHandler>.Instance.Lives > 0)
            {
				//Save the transforms of the menu map icons for restoring post boosters/purchases (progressBar animates to update on new HighScore)
				MenuMap menuMap = parentMenu as MenuMap;
				if (menuMap != null)
				{
					menuMap.SaveNextLevelTransforms(levelNumber);
				}

				Singleton<GameData>.Instance.AutoShowLevelOnMap = levelNumber;
				// This must run before the menu is replaced, while the boost buttons still report
				// their selected state.
				CheckDisabledAutoSelect();

					//lets get rid of the menu, as we'll want it away throughout the level
                MenuManager.Instance.ReplaceMenu(eMenus.LevelHudScreen, true, () =>
					{
						Singleton<Analytics>.Instance.RecordLevelAttempt(levelNumber);
						
						GameObject levelManager = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/LevelManagers/LevelManager"));
						
						Singleton<GridManager>.Instance.StartWithLevel(levelNumber, PreLevelBoosts);
					});
            }
            else
            {
				MenuMap mapMenu = parentMenu as MenuMap;
				if (mapMenu != null) mapMenu.shouldShowLivesAfterIAPPanel = true;

                // Tells the next panel built by SetupPanelForLevel to restore the boosts that are
                // on now.
                SaveBoosters = true;
                parentMenu.PushSubMenu(eSubMenus.MapLivesMenu, null);
            }
        };

        CloseButton.UIItem.OnClick += () =>
        {
            //for use in circumstances when level reset after IAP lives purchase or insufficient lives, memory needs to pass to next instance
            for (int i = 0; i < boosterSelected.Length; i++)
            {
                boosterSelected[i] = false;
            }

            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            parentMenu.HideSubMenu();
        };

		levelNumber = CurrentLevelIcon.LevelNumber;
        leaderboardPanel.InitializeWithLevel(levelNumber, gameObject);

        if (CurrentLevelIcon != null)
        {
            SetupPanelForLevel();
        }

        // The update handler is attached only when scores need refreshing. needToRemoveHandler
        // records this, so OnHide and OnDestroy detach it exactly once.
        if(Singleton<GameData>.Instance.ShouldRefreshScoresForLevel(levelNumber))
        {
            leaderboardPanel.OnLeaderboardUpdated += LeaderboardHasUpdated;
            needToRemoveHandler = true;
            leaderboardPanel.AddFriendScoresListener();
        }

        OnDidShow += leaderboardPanel.StartSlideIn;

		// An auto-activation for this level takes priority over the selections stored by
		// StoreActiveValues. In that case only the requested boost is toggled on.
		if (autoActiveBoost && autoActivateLevel == CurrentLevelIcon.LevelNumber)
		{
			PreLevelBoosts[(int)autoActiveBoostType].ToggleBoost(false);
		}
		else
		{
			//Keep boosters chosen
			for (int index = 0; index < PreLevelBoosts.Count; index++)
			{
			    // Buttons beyond the four stored slots are skipped.
			    if (index < boosterSelected.Length)
			    {
			        if (boosterSelected[index])
			        {
			            PreLevelBoosts[index].ToggleBoost(false);
			        }
			    }
			}
		}
    }

    void SetupPanelForLevel()
    {
        LevelText.text = string.Format(Language.Translate("PreLevel.LevelNumber"), levelNumber.ToString());

		int highScore = Singleton<GameData>.Instance.GetHighScore(levelNumber);
        // Example: with StarBoundries {1000, 2000, 3000}, a high score of 2500 passes the second
        // check and gives 2 stars. A score below 1000 gives 0 stars.
        if (highScore >= CurrentLevelIcon.StarBoundries[2])
        {
            numberOfStars = 3;
        }
        else if (highScore >= CurrentLevelIcon.StarBoundries[1])
        {
            numberOfStars = 2;
        }
        else if (highScore >= CurrentLevelIcon.StarBoundries[0])
        {
            numberOfStars = 1;
        }
        else
        {
            numberOfStars = 0;
        }

        StarsLit[0].SetActive(numberOfStars > 0);
        StarsLit[1].SetActive(numberOfStars > 1);
        StarsLit[2].SetActive(numberOfStars > 2);

        TargetIcon.scale = new Vector3(0.5f, 0.5f, 1f);

        foreach (PreLevelBoostButton button in PreLevelBoosts)
        {
            button.SetMenu(this);
        }

        // Only one of ExtraMoves and ExtraTime is shown, chosen by the end condition. Other end
        // conditions leave both as they were.
        if (CurrentLevelIcon.EndCondition == eGameEndCondition.TotalScore)
        {
            PreLevelBoosts[(int)ePreLevelBoostType.ExtraMoves].gameObject.SetActive(true);
            PreLevelBoosts[(int)ePreLevelBoostType.ExtraTime].gameObject.SetActive(false);
        }
        else if (CurrentLevelIcon.EndCondition == eGameEndCondition.Timed)
        {
            PreLevelBoosts[(int)ePreLevelBoostType.ExtraMoves].gameObject.SetActive(false);
            PreLevelBoosts[(int)ePreLevelBoostType.ExtraTime].gameObject.SetActive(true);
        }

	    if (CurrentLevelIcon.GameMode == eGameModes.TugOWar)
	    {
		    // In TugOWar mode both extra-moves and extra-time boosts are locked whatever the end
		    // condition.
		    PreLevelBoosts[(int)ePreLevelBoostType.ExtraMoves].SetUnlocked(false, true);
		    PreLevelBoosts[(int)ePreLevelBoostType.ExtraTime].SetUnlocked(false, true);
	    }


        if (SaveBoosters)
        {
            // The flags are copied first because they are cleared before the buttons are toggled
            // back on. The restore then depends only on the state saved before the lives menu
            // opened.
            bool booster1WasEnabled = lastBooster1Enabled;
            bool booster2WasEnabled = lastBooster2Enabled;
            bool booster3WasEnabled = lastBooster3Enabled;
            bool booster4WasEnabled = lastBooster4Enabled;
            lastBooster1Enabled = false;
            lastBooster2Enabled = false;
            lastBooster3Enabled = false;
            lastBooster4Enabled = false;

            if (booster1WasEnabled)
            {
                PreLevelBoosts[0].ToggleBoost(false);
            }
            if (booster2WasEnabled)
            {
                PreLevelBoosts[1].ToggleBoost(false);
            }
            if (booster3WasEnabled)
            {
                PreLevelBoosts[2].ToggleBoost(false);
            }
            if (booster4WasEnabled)
            {
                PreLevelBoosts[3].ToggleBoost(false);
            }

            SaveBoosters = false;
        }
        else
        {
            // Without a pending restore, for example on a rebuild from a leaderboard update, the
            // remembered boosts are forgotten.
            lastBooster1Enabled = false;
            lastBooster2Enabled = false;
            lastBooster3Enabled = false;
            lastBooster4Enabled = false;
        }

        UpdateTargetIconAndScore();
    }

    /// <summary>
    /// Events for other levels are ignored. A matching level rebuilds the whole panel, including
    /// stars, boosts and target.
    /// </summary>
    private void LeaderboardHasUpdated(int level)
    {
        if(level == levelNumber)
        {
            SetupPanelForLevel();
        }

    }

    private void UpdateTargetIconAndScore()
    {
		ProfileFrame.SetActive(false);
        // Below three stars the target is the next star boundary. Example: with boundaries {1000,
        // 2000, 3000} and a high score of 1500, the text shows 2,000.
        if (numberOfStars < 3)
        {
			AVtk2dSprite.SetSpriteWithMatchedSize(ref TargetIcon, "pre-level-star");
            int highScore = Singleton<GameData>.Instance.GetHighScore(levelNumber);

            if (highScore >= CurrentLevelIcon.StarBoundries[2])
            {
                TargetText.text = highScore.ToString("#,#", CultureInfo.CurrentCulture.NumberFormat);
            }
            else if (highScore >= CurrentLevelIcon.StarBoundries[1])
            {
                int target = CurrentLevelIcon.StarBoundries[2];
                TargetText.text = target.ToString("#,#", CultureInfo.CurrentCulture.NumberFormat);
            }
            else if (highScore >= CurrentLevelIcon.StarBoundries[0])
            {
                int target = CurrentLevelIcon.StarBoundries[1];
                TargetText.text = target.ToString("#,#", CultureInfo.CurrentCulture.NumberFormat);
            }
            else
            {
                TargetText.text = CurrentLevelIcon.StarBoundries[0].ToString("#,#", CultureInfo.CurrentCulture.NumberFormat);
            }
        }
        else
        {
			// At three stars the target becomes the competitor friend from the leaderboard panel.
			// The friend's score text is copied as shown there, and the profile picture is used
			// only if it has already replaced the default sprite.
			if (AVFacebook.Instance.IsLoggedIn())
	        {
                FriendScoreContainer facebookFriend = leaderboardPanel.GetCompetitorFacebookFriend();
                if (facebookFriend != null)
                {
                    if (facebookFriend.FbProfileSprite != null && facebookFriend.SpriteHasBeenReplaced)
                    {
                        GameObject newIcon = GameObject.Instantiate(facebookFriend.FbProfileSprite.gameObject);
                        tk2dSprite sprite = newIcon.GetComponent<tk2dSprite>();
						AVtk2dSprite.ReplaceSpriteWithSprite(ref TargetIcon, sprite, true);
						TargetIcon.scale = new Vector3(1f, 1f, 1f);
                    }
                    else
                    {
						TargetIcon.SetSprite("facebook-silhouette");
						TargetIcon.scale = new Vector3(0.5f, 0.5f, 1f);
                    }

                    TargetText.text = facebookFriend.ScoreMesh.text;

                    TargetIcon.transform.localScale = Vector3.one;
                    ProfileFrame.SetActive(true);
                }
                else
                {
                    // If there is no competitor friend, the player's own high score is shown as
                    // the target.
                    ShowUserHighScoreTarget();
                }
	        }
			else
			{
				ShowUserHighScoreTarget();
			}
        }
    }

	/// <summary>
	/// Shows the player's own best score as the target. When logged in, the player's profile
	/// picture is used, and if no user or sprite is found the icon is left as it was. When not
	/// logged in, a silhouette is shown instead. Under the "#,#" format a high score of 0 renders
	/// as an empty string.
	/// </summary>
	private void ShowUserHighScoreTarget()
	{
		if (AVFacebook.Instance.IsLoggedIn())
		{
			AVFacebookFriend user = AVFacebook.Instance.GetFacebookFriend(AVFacebook.Instance.GetCurrentUserId());
			
			if (user != null)
			{
				tk2dSprite sprite = AVtk2dSprite.CreateTk2dSprite(user.ProfilePicture);
				
				if (sprite != null)
				{
					AVtk2dSprite.ReplaceSpriteWithSprite(ref TargetIcon, sprite, true);
					TargetIcon.transform.localScale = Vector3.one;
					TargetIcon.scale = new Vector3(1f, 1f, 1f);
					
					ProfileFrame.SetActive(true);
				}
			}
		}
		else
		{
			TargetIcon.scale = new Vector3(0.5f, 0.5f, 1f);
			TargetIcon.SetSprite("facebook-silhouette");
			
			ProfileFrame.SetActive(true);
		}
		
		TargetText.text = Singleton<GameData>.Instance.GetHighScore(levelNumber).ToString("#,#", CultureInfo.CurrentCulture.NumberFormat);
	}

	public override void OnHide(bool quickHide = false, bool animateAway = false)
	{
        if(needToRemoveHandler)
        {
            leaderboardPanel.OnLeaderboardUpdated -= LeaderboardHasUpdated;
            needToRemoveHandler = false;
        }

		// If the auto-activated boost for this level was deselected before closing, the request is
		// dropped and that slot's remembered flag is cleared. The type value 0 to 3 selects which
		// lastBoosterNEnabled flag is cleared.
		if (autoActiveBoost && autoActivateLevel == CurrentLevelIcon.LevelNumber)
		{
			int type = (int)autoActiveBoostType;
			if (!PreLevelBoosts[type].isSelected)
			{
				autoActiveBoost = false;

				if (type == 0)
				{
					lastBooster1Enabled = false;
				}
                else if (type == 1)
                {
                    lastBooster2Enabled = false;
                }
                else if (type == 2)
                {
                    lastBooster3Enabled = false;
                }
                else if (type == 3)
                {
                    lastBooster4Enabled = false;
                }
			}
		}

        base.OnHide(quickHide, animateAway);
    }

	//used for level reset after IAP purchase and before PlayMenuSlectLevel is shown
	public void StoreActiveValues()
	{
		for(int index = 0; index < PreLevelBoosts.Count; index++)
		{
		    if (index < boosterSelected.Length)
		    {
		        boosterSelected[index] = PreLevelBoosts[index].isSelected;
		    }
		}
	}

	public static int LevelDisplayed()
	{
		return levelNumber;
	}

	/// <summary>
	/// Does the same check as OnHide, run at Play time before the level starts. A deselected auto
	/// boost is not re-applied when the player comes back to this level's panel.
	/// </summary>
	private void CheckDisabledAutoSelect()
	{
		if (autoActiveBoost && autoActivateLevel == CurrentLevelIcon.LevelNumber)
		{
			int index = (int)autoActiveBoostType;

			if (!PreLevelBoosts[index].isSelected)
			{
				autoActiveBoost = false;
                if (index == 0)
                {
                    lastBooster1Enabled = false;
                }
                else if (index == 1)
                {
                    lastBooster2Enabled = false;
                }
                else if (index == 2)
                {
                    lastBooster3Enabled = false;
                }
                else if (index == 3)
                {
                    lastBooster4Enabled = false;
                }
            }
		}
	}

    private void OnDestroy()
    {
        if (needToRemoveHandler)
        {
            leaderboardPanel.OnLeaderboardUpdated -= LeaderboardHasUpdated;
            needToRemoveHandler = false;
        }
    }
}
