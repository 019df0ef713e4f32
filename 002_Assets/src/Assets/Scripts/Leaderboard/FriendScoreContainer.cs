/*
 * Fills one leaderboard row and sends a life to that friend. SetFriendScore writes the name, rank,
 * score and picture, and works out from today's send record whether a send is still allowed.
 * DidPressSendInviteToFriend sends the life as a Facebook request, then notifies the server and
 * records the send. AddSprite can also be called later to swap in a downloaded picture.
 */
using UnityEngine;
using System.Collections.Generic;
using TorriRo;

using Debug = UnityEngine.Debug;

public class FriendScoreContainer : MonoBehaviour
{
    /////////////////
    /// Variables ///
    /////////////////
   
    public tk2dSprite FbProfileSprite;
    public tk2dTextMesh PositionMesh;
	public tk2dTextMesh ScoreMesh;
	public TextMesh NameMesh;
	public tk2dTextMesh NameTextMesh;
    public tk2dSprite ButtonSprite;
    public tk2dSprite heartSprite;
    public bool SpriteHasBeenReplaced { get; protected set; }   
    public string Id;
    public int Position;
    private bool canSendLive = false;
    private bool isSendingLive = false;

    /////////////////
    /// Callbacks ///
    /////////////////

    public void SetFriendScore(string fbId, string name, int position, int score, tk2dSprite sprite = null)
    {
        // Reset first, so only a non-null sprite passed to AddSprite marks the row as replaced.
        SpriteHasBeenReplaced = false;

        canSendLive = !Singleton<GameData>.Instance.HasSentLifeToUserToday(fbId);
        heartSprite.gameObject.SetActive(!canSendLive);
        // The local user's own row never allows a send and shows a grey heart instead.
        if (canSendLive && fbId == AVFacebook.Instance.GetCurrentUserId())
        {
            canSendLive = false;
            heartSprite.gameObject.SetActive(true);
            heartSprite.color = new Color(0.5f, 0.5f, 0.5f);
        }

        Id = fbId;

        AddSprite(sprite);

        // Names over 13 characters keep only their first 13, so a 20-character name loses 7.
        if (name.Length > 13)
		{
			name = name.Remove(13);
		}
		
		NameMesh.text = name;
		NameTextMesh.text = name;

        Position = position;
        PositionMesh.text = Position.ToString();

        // Digits are grouped by the current culture, so 12345 shows as 12,345 where the separator
        // is a comma.
        ScoreMesh.text = score.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture.NumberFormat);
    }

    public void DidPressSendInviteToFriend()
    {
        // isSendingLive blocks repeat taps while a request is pending; a failure clears it, so the
        // send can be retried.
        if (canSendLive && !isSendingLive)
        {
            isSendingLive = true;

            Singleton<ServerInterface>.Instance.indicator.HasStartedServerRequest();

            AVFacebook.Instance.SendInviteToFriends(new string[] { Id }, Language.Translate("Facebook.NotificationTitle"), Language.Translate("Facebook.LifeSentText"), (response) =>
            {
                // Ends the indicator started above, and flags it as failed for any response other
                // than Success.
                Singleton<ServerInterface>.Instance.indicator.HasEndedServerRequest(response != AVFacebook.RequestResponse.Success, "Facebook SendInviteToFriends");

                if (response == AVFacebook.RequestResponse.Success)
                {
                    Singleton<ServerInterface>.Instance.SendAidToUsers(Id);

                    heartSprite.gameObject.SetActive(true);
                    canSendLive = false;
                    isSendingLive = false;
                    // Later SetFriendScore calls today then start with canSendLive false and the
                    // heart shown.
                    Singleton<GameData>.Instance.AddFriendLifeSentToday(Id);
                }
                else
                {
                    isSendingLive = false;
                }
            });
        }
    }

    public void AddSprite(tk2dSprite sprite)
    {
        // logic to make sure we don't overwrite another sprite set after we connect to facebook
        if (sprite != null)
        {
            SpriteHasBeenReplaced = true;
            AVtk2dSprite.ReplaceSpriteWithSprite(ref FbProfileSprite, sprite, true);
        }
    }

    private void ShowRequestConfirmation(AVFacebook.RequestResponse response)
    {
        if (response == AVFacebook.RequestResponse.Success)
        {
            AVMsgBox.Show(Language.Translate("Network.Success"), Language.Translate("Network.LivesSent"));
        }
        else if (response == AVFacebook.RequestResponse.Failed)
        {
            AVMsgBox.Show(Language.Translate("Network.Error"), Language.Translate("Network.SomethingWentWrong"));
        }
    }
}
