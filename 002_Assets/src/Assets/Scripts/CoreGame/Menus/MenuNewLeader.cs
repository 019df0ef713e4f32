/*
 * Shows a two-panel scene in which a leaderboard crown passes from the former leader on the left
 * to the new leader on the right for one level. The caller must call SetNewHighScoreLeader before
 * the menu is shown, because OnShow reads only the static friend, direction and level it stores.
 * OnShow fills both panels in SetupObjects and then starts the crown animation coroutine. The
 * share button posts a message built from the same static data, and logs in to Facebook first when
 * needed.
 */
using System;
using System.Collections;
using System.Globalization;
using TorriRo;
using UnityEngine;

public class MenuNewLeader : BaseSubMenu
{
	public AVtk2dButton CloseButton;
	public AVtk2dButton ShareButton;

    public tk2dTextMesh TopText;

    public tk2dTextMesh LeftFriendNameText;
    public tk2dTextMesh LeftFriendScoreText;
    public tk2dSprite   LeftFriendSprite;
    public GameObject   LeftRootScaleObject;
    public GameObject   LeftCrownObject;
    public GameObject   LeftCrownTranslator;

    public tk2dTextMesh RightFriendNameText;
    public tk2dTextMesh RightFriendScoreText;
    public tk2dSprite   RightFriendSprite;
    public GameObject   RightRootScaleObject;
    public GameObject   RightCrownObject;
    public GameObject   RightCrownTranslator;

    /// <summary>
    /// The static fields keep one pending leader change shared by every instance, so each call to
    /// SetNewHighScoreLeader replaces the previous one.
    /// </summary>
    static AVFacebookFriend FriendFacebook;
    static bool IsGainingTheLead;
    static int LevelOfLeaderboard;

    /// <summary>
    /// The leading panel uses ScaleUpSize and the other panel uses ScaleDownSize, and the animation
    /// swaps the two sizes between the panels.
    /// </summary>
    Vector3 ScaleUpSize = new Vector3(1.1f, 1.1f, 1f);
    Vector3 ScaleDownSize = new Vector3(0.8f, 0.8f, 1f);

    public static void SetNewHighScoreLeader(bool isLocalUserTakingLead, AVFacebookFriend friend, int forLevel)
    {
        FriendFacebook = friend;
        IsGainingTheLead = isLocalUserTakingLead;
        LevelOfLeaderboard = forLevel;
    }

	public override void OnInitialize ()
	{
		// Pops only this sub menu and leaves the parent menu open.
		CloseButton.UIItem.OnClick += () => 
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);

			parentMenu.PopSubMenu();
		};
        
        // The share text takes the stored friend's name, the level, and the local user's score for
        // that level. The score is looked up under the level number as a string key, so that key
        // must exist in LeaderboardScores.
        ShareButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            if (AVFacebook.Instance.IsLoggedIn())
            {
				AVFacebook.Instance.OpenPostDialog(Language.Translate("Facebook.ShareTitle"), string.Format(Language.Translate("Facebook.NewLeaderShareText"), FriendFacebook.Name, LevelOfLeaderboard, (AVFacebook.Instance.GetLocalUser().LeaderboardScores[LevelOfLeaderboard.ToString()])), "http://redirect.example/a/redirect/tropicalTrip");
            }
            else
            {
                // If the login fails, nothing is posted and no further feedback is given here.
                GameData.LoginFacebookUser(success =>
                {
                    if (success)
                    {
                        Singleton<Analytics>.Instance.RecordFacebookLogin("LevelComplete/Share");
						AVFacebook.Instance.OpenPostDialog(Language.Translate("Facebook.ShareTitle"), string.Format(Language.Translate("Facebook.NewLeaderShareText"), FriendFacebook.Name, LevelOfLeaderboard, (AVFacebook.Instance.GetLocalUser().LeaderboardScores[LevelOfLeaderboard.ToString()])), "http://redirect.example/a/redirect/tropicalTrip");
                    }
                });
            }
        };
	}

	public override void OnShow (BaseMenu parent, float delay = 0, Action onShowAction = null)
	{
		base.OnShow (parent, delay, onShowAction);

        // The objects must be set up before the coroutine starts, because the animation assumes
        // the left crown is visible and both panels already have their starting scale.
        SetupObjects();

        StartCoroutine(AnimateNewLeadingHighScore());
	}

    void SetupObjects()
    {
        TopText.text = string.Format(Language.Translate("Menus.NewLeaderDescription"), LevelOfLeaderboard);
        // This is the starting state before the swap: the left panel is large with the crown, and
        // the right panel is small without it.
        LeftRootScaleObject.transform.localScale = ScaleUpSize;
        LeftCrownObject.SetActive(true);

        RightRootScaleObject.transform.localScale = ScaleDownSize;
        RightCrownObject.SetActive(false);

        //We need to do a bit of a jiggle with them now
        AVFacebookFriend formerLeader, newLeader;
        AVFacebookFriend player = AVFacebook.Instance.GetLocalUser();

        // When the local user takes the lead, the friend appears on the left as the former leader.
        // Otherwise the roles are reversed, so the local user always fills one of the two panels.
        if (IsGainingTheLead)
        {
            formerLeader = FriendFacebook;
            newLeader = player;
        }
        else
        {
            formerLeader = player;
            newLeader = FriendFacebook;
        }

        LeftFriendNameText.text = formerLeader.Name;
		// The "#,0" format shows a zero score as "0" and adds culture-specific group separators,
		// for example 12345 becomes "12,345" in an English culture.
		LeftFriendScoreText.text = formerLeader.LeaderboardScores[LevelOfLeaderboard.ToString()].ToString("#,0", CultureInfo.CurrentCulture.NumberFormat);
        if (formerLeader.ProfilePicture != null)
        {
            // The profile picture replaces the placeholder sprite and copies its parent and
            // transform. The field is then pointed at the new sprite, so a later setup places the
            // next picture relative to this one.
            tk2dSprite sprite = AVtk2dSprite.CreateTk2dSprite(formerLeader.ProfilePicture);

            sprite.transform.parent = LeftFriendSprite.transform.parent;
            sprite.transform.position = LeftFriendSprite.transform.position;
            sprite.transform.rotation = LeftFriendSprite.transform.rotation;
            sprite.transform.localScale = LeftFriendSprite.transform.localScale;

            Destroy(LeftFriendSprite.gameObject);
            LeftFriendSprite = sprite;
        }

        RightFriendNameText.text = newLeader.Name;
		RightFriendScoreText.text = newLeader.LeaderboardScores[LevelOfLeaderboard.ToString()].ToString("#,0", CultureInfo.CurrentCulture.NumberFormat);
        if (newLeader.ProfilePicture != null)
        {
            tk2dSprite sprite = AVtk2dSprite.CreateTk2dSprite(newLeader.ProfilePicture);

            sprite.transform.parent = RightFriendSprite.transform.parent;
            sprite.transform.position = RightFriendSprite.transform.position;
            sprite.transform.rotation = RightFriendSprite.transform.rotation;
            sprite.transform.localScale = RightFriendSprite.transform.localScale;

            Destroy(RightFriendSprite.gameObject);
            RightFriendSprite = sprite;
        }
    }

    IEnumerator AnimateNewLeadingHighScore()
    {
        // Timeline from show: at 1s the left crown tilts, drifts and fades over 1s; at 1.5s the
        // left panel shrinks; at 2.5s the right panel grows; at 3s the right crown fades in.
        yield return new WaitForSeconds(1f);

        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.CrownOff);
        iTween.RotateBy(LeftCrownObject, iTween.Hash("time", 1f, "amount", new Vector3(0f,0f,-3f), "easetype", iTween.EaseType.linear));
        iTween.MoveBy(LeftCrownTranslator, iTween.Hash("time", 1f, "amount", new Vector3(-5f, 5f, 0f), "easetype", iTween.EaseType.linear));
        // The fade's completion callback disables the crown, so it stays hidden after the fade
        // ends.
        AViTween.FadeTo(LeftCrownObject, 0f, 1f, 0f, () => { LeftCrownObject.SetActive(false); }, iTween.LoopType.none, iTween.EaseType.easeOutExpo);

        yield return new WaitForSeconds(0.5f);

        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.MenuSlideOut);
        iTween.ScaleTo(LeftRootScaleObject, iTween.Hash("time", 1f, "scale", ScaleDownSize));

        yield return new WaitForSeconds(1f);

        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.MenuSlideIn);
        iTween.ScaleTo(RightRootScaleObject, iTween.Hash("time", 1f, "scale", ScaleUpSize));

        yield return new WaitForSeconds(0.5f);

        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.CrownOn);
        AViTween.FadeFrom(RightCrownObject, 0f, 1f, 0.25f, 0f, null, iTween.LoopType.none);
        RightCrownObject.SetActive(true);
    }
}
