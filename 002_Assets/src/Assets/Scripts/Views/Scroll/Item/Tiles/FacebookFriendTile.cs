/*
 * Fills a friend tile from a Facebook friend: its name, id and a profile picture scaled to the
 * placeholder icon's height. It also provides a toggle that swaps the selection frame.
 */
using UnityEngine;
using TorriRo;

public class FacebookFriendTile : MonoBehaviour
{

    //Required References
    public tk2dSprite Icon = null;
    public tk2dTextMesh TileTitle = null;
    public tk2dSprite SelectedSprite = null;

    //Data Info
    public string userId;
    public bool isSelected = false;


    /// <summary>
    /// For a null friend it returns false and puts the previously stored userId in the title. On
    /// success it clears the selection and loads the picture.
    /// </summary>
    public bool SetFriend(AVFacebookFriend friend)
    {
        if (friend == null)
        {
            TileTitle.text = "Friend id " + userId + " not found";
            return false;
        }

        TileTitle.text = friend.Name;
        isSelected = false;

        this.userId = friend.ID;

        SetProfilePicWithFriend(friend);

        return true;

    }

    /// <summary>
    /// Looks up the friend by id first, so a missing friend shows this id in the not-found title.
    /// </summary>
    protected bool SetUserId(string ident)
    {

        userId = ident;



        AVFacebookFriend friend = AVFacebook.Instance.GetFacebookFriend(userId);

        return SetFriend(friend);
    }


    void SetProfilePicWithFriend(AVFacebookFriend friend)
    {

        if (friend.ProfilePicture != null)
        {
            //Create Public Image
            tk2dSprite image = AVtk2dSprite.CreateTk2dSprite(friend.ProfilePicture);
            image.transform.parent = this.transform;
            image.transform.position = Icon.transform.position;

            // The scale makes the new image as tall as the icon. For example, an icon height of
            // 1.0 and an image height of 4.0 give a factor of 0.25 on both axes.
            float destSize = Icon.renderer.bounds.size.y;
            float imageSize = image.renderer.bounds.size.y;
            float size = destSize / imageSize;


            image.transform.localScale = new Vector3(size, size, 1);
            // The placeholder is destroyed and replaced, so later reads of Icon refer to the
            // picture sprite.
            Destroy(Icon.gameObject);
            Icon = image;
        }
    }


    public void ToggleIsSelected()
    {
        isSelected = !isSelected;


        string spriteName = (isSelected) ? "life-send-select" : "life-send";

        SelectedSprite.SetSprite(spriteName);
    }

}
