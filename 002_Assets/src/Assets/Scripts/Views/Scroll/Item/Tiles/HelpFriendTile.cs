/*
 * Shows one friend in a picker. SetFriend stores the invitable-friend record and a name cut to ten
 * characters. Later, the DownloadPic coroutine fills the profile picture, either from the cached
 * Facebook friend when that user plays or by downloading ImageUrl. HasLoadedProfilePic marks the
 * tile as finished even when no picture exists. ToggleIsSelected either shows and hides the
 * selection sprite or swaps its frame, depending on selectionIsSwitch.
 */
using UnityEngine;
using TorriRo;
using System.Collections;

public class HelpFriendTile : MonoBehaviour
{

    //Required References
    public tk2dSprite ProfilePicture = null;
    public TextMesh UserText = null;
    public tk2dTextMesh UserNameText = null;
    public tk2dSprite SelectedSprite = null;

    //Data Info
    public bool selectionIsSwitch = false;
    public bool isSelected = false;

    public bool HasBeenSet = false; // have we called SetFriend

    /// <summary>
    /// Set once a picture is applied, or when no picture can be obtained (no record or no URL). A
    /// failed download, or a playing friend whose cached picture is null, leaves it false.
    /// </summary>
    public bool HasLoadedProfilePic = false;


    public AVFacebookInvitableFriend friendInfo = null;

    // there are 2 types of friends. those who are in the facebook DB and those who are to be invited who are not in the DB


    public void SetFriend(AVFacebookInvitableFriend friend)
    {
        friendInfo = friend;

        HasBeenSet = true;


        // Names longer than ten characters keep only their first ten; for example, a 14-character
        // name loses its last four.
        if (friend.Name.Length > 10)
        {
            UserNameText.text = friend.Name.Remove(10);
        }
        else
        {
            UserNameText.text = friend.Name;
        }
    }


    public void SetProfilePicture(AVFacebookFriend friend)
    {

        if (friend.ProfilePicture != null)
        {
            SetProfilePicture(friend.ProfilePicture);
        }
    }

    /// <summary>
    /// Must run after SetFriend. Otherwise it logs an error and marks the tile loaded without a
    /// picture; a second run after loading only logs.
    /// </summary>
    public IEnumerator DownloadPic()
    {

        if (friendInfo == null)
        {
            AVDebug.LogError("FriendInfo is null! has set friend: " + HasBeenSet);
            HasLoadedProfilePic = true;
            yield break;
        }


        if (HasLoadedProfilePic)
        {
            AVDebug.LogError("HelpFriendTile: Already loaded profile pic. Why load another?");
            yield break;
        }


        // A playing friend's picture comes from the cached friend record. If that picture is null,
        // nothing is set and the loaded flag stays false.
        if (friendInfo.userIsPlaying)
        {
            Texture2D pic = AVFacebook.Instance.GetFacebookFriend(friendInfo.Id).ProfilePicture;
            if (pic != null)
            {
                SetProfilePicture(pic);
                yield break;
            }
        }
        else if (!string.IsNullOrEmpty(friendInfo.ImageUrl))
        {
            // dl the pic from the URL
            var www = new WWW(friendInfo.ImageUrl);
            // Yields until the request finishes. An error is only logged, so HasLoadedProfilePic
            // stays false.
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                AVDebug.LogError("Failed to download Profile Picture for user " + friendInfo.Name + " with error: " + www.error + "\nURL: " + friendInfo.ImageUrl);
            }
            else
            {
                SetProfilePicture(www.texture);
            }

        }
        else
        {
            HasLoadedProfilePic = true;
            yield break;
        }

    }


    private void SetProfilePicture(Texture2D texture)
    {

        tk2dSprite image = AVtk2dSprite.CreateTk2dSprite(texture);
        // Swaps the new sprite into ProfilePicture by reference and marks the picture as loaded.
        AVtk2dSprite.ReplaceSpriteWithSprite(ref ProfilePicture, image, true);
        HasLoadedProfilePic = true;

    }


    public void ToggleIsSelected()
    {
        isSelected = !isSelected;

        if (selectionIsSwitch == false)
        {
            SelectedSprite.gameObject.SetActive(isSelected);
        }
        else
        {
            string spriteName = (isSelected) ? "life-send-select" : "life-send";

            SelectedSprite.SetSprite(spriteName);
        }
    }
}
