/*
 * Lets the player pick friends from a grid and send them a help request. OnInitialize wires the
 * buttons and, when logged in, marks a server request as started and asks for invitable friends.
 * ShowPanelWithFriends merges the player's full friends list, minus the player and past helpers,
 * with that reply and hands it to ShowFriendsList, which builds rows of tiles once any show
 * animation ends. Two coroutines then put the scroll content and tile rotation back a frame later
 * and download profile pictures for rows near the visible band. The send handler, select-all and
 * ID helpers all read the shared friendTiles list, and CheckServerDecrement ends the started
 * request at most once.
 */
using System;
using System.Linq;
using System.Text;
 
 
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using TorriRo;
 
/// <summary>
/// Virtual members ShowPanelWithFriends, ShowRequestConfirmation and GetSuccessMessageText let
/// derived menus change the list, the result handling and the success text while keeping the grid.
/// </summary>
public class MenuMapRequestAid : BaseSubMenu
{
    
    // submenu bulk
    public AVtk2dButton CloseButton;
    public AVtk2dButton SelectAllButton;
    public AVtk2dButton SendToSelectedButton;
    public tk2dUIScrollableArea MessageScrollArea;
    public GameObject SelectAllTick;
    public GameObject FriendRowTile;
    public GameObject RotatingParent;
    public GameObject LoadingIndicator;
    public tk2dTextMesh LoadingIndicatorText;    
    /// <summary>
    /// Number of tiles per row; the row prefab's friendTiles must hold at least this many, since
    /// the layout, rotation and picture loops all index friendTiles from 0 to tilesInRow - 1.
    /// </summary>
    public int tilesInRow = 4;
    protected List<FriendPickerRow> rowsOfFriends = new List<FriendPickerRow>();
    /// <summary>
    /// Every tile that was given a friend, in display order; select-all, the send handlers and the
    /// ID helpers read this list rather than the rows.
    /// </summary>
    protected List<HelpFriendTile> friendTiles = new List<HelpFriendTile>();
    /// <summary>
    /// Starts true so a freshly built grid is fully selected; CompleteShowFriendsList brings each
    /// tile into line with this flag.
    /// </summary>
    protected bool allIsSelected = true;
    /// <summary>
    /// Set only when OnInitialize tells the server indicator a request has started, so the matching
    /// end call in CheckServerDecrement is made just once.
    /// </summary>
    protected bool serverIndicatorRequiresDecrement = false;
 
    // decrement is in the friendinfo completion handler and the destructor

    float minHeightToLoad = -6.5f;
    /// <summary>
    /// minHeightToLoad and this value bound the world-space Y band a row must be inside for its
    /// pictures to be downloaded; rows scrolled outside it are passed over until they move back in.
    /// </summary>
    float maxHeightToLoad = 6.5f;

    public override void OnInitialize()
    {
        CloseButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            parentMenu.PopSubMenu();
        };

        SelectAllButton.UIItem.OnClick += ToggleSelectAll;
        allIsSelected = true;

        SendToSelectedButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            // Only selected tiles with an ID longer than one character become recipients; if none
            // qualify, nothing is sent and no confirmation appears.
            string[] recipentIDs = GetArrayOfFriends(false);
            if (recipentIDs.Length > 0)
            {
                // The send result goes to ShowRequestConfirmation, so a derived menu's override
                // decides what the player sees.
                AVFacebook.Instance.SendCustomInviteToFriends(recipentIDs, Language.Translate("Facebook.NotificationTitle"),

                                                              Language.Translate("Facebook.RequestHelpText"), "HELP_REQ", (s) =>
                {
                    ShowRequestConfirmation(s);
                });
            }
        };


        // When not logged in no friends are requested, so the grid is never built and the select
        // and send buttons stay hidden.
        if (AVFacebook.Instance.IsLoggedIn())
        {
            // Flag is raised before the request so CheckServerDecrement, reached from
            // ShowPanelWithFriends or OnDestroy, ends this started request.
            serverIndicatorRequiresDecrement = true;
            Singleton<ServerInterface>.Instance.indicator.HasStartedServerRequest();
            AVFacebook.Instance.GetInvitableFriends(ShowPanelWithFriends);
        }

        SelectAllButton.gameObject.SetActive(false);
        SendToSelectedButton.gameObject.SetActive(false);
    }
    /// <summary>
    /// ToggleIsSelected flips rather than sets, so only tiles whose state differs from the new flag
    /// are toggled; e.g. when the flag turns false, a selected tile is flipped off and an already
    /// deselected one is left alone.
    /// </summary>
    protected void ToggleSelectAll()
    {
        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
        allIsSelected = !allIsSelected;
        SelectAllTick.SetActive(allIsSelected);
        
        for (int i = 0; i < friendTiles.Count; i++)
        {
            if (allIsSelected != friendTiles[i].isSelected)
            {
                friendTiles[i].ToggleIsSelected();
            }
        }
    }

    /// <summary>
    /// Callback for the invitable-friends request. The shown list is the full friends list without
    /// the current player or any recorded pay-wall helper, sorted by name, followed by the
    /// invitable friends sorted by name.
    /// </summary>
    protected virtual void ShowPanelWithFriends(List<AVFacebookInvitableFriend> invitableFriends)
    {
        // Ends the indicator request and clears the completion handler before any list work is
        // done.
        CheckServerDecrement();

        // A null reply becomes an empty list so the sort and AddRange below still work.
        if (invitableFriends == null)
            invitableFriends = new List<AVFacebookInvitableFriend>();
        else
            invitableFriends = new List<AVFacebookInvitableFriend>(invitableFriends);

        List<AVFacebookFriend> fullFriendsList = AVFacebook.Instance.GetFacebookFriendsList();
        List<string> itemsToIgnore = new List<string>();

        itemsToIgnore.Add(AVFacebook.Instance.GetCurrentUserId());
        // Helper IDs are read by index from 0 up to the help-received count minus one; empty or
        // null entries are not added.
        for (int i = 0; i < Singleton<GameData>.Instance.GetPayWallHelpReceived(); i++)
        {
            string friendId = Singleton<GameData>.Instance.GetPayWallHelperFacebookId(i);

            if (!string.IsNullOrEmpty(friendId))
                itemsToIgnore.Add(friendId);
        }

        List<AVFacebookInvitableFriend> friendsToShow = new List<AVFacebookInvitableFriend>();

        // Each friend is compared against every ignore ID, so the cost is friends times ignored
        // IDs; a match on any one of them hides the friend.
        for (int f = 0; f < fullFriendsList.Count; f++)
        {
             bool ignore = false;
             for (int t = 0; t < itemsToIgnore.Count; t++)
             {
                 if (fullFriendsList[f].ID == itemsToIgnore[t])
                 {
                    ignore = true;
                 }
             }


             if (!ignore)
             {
                 friendsToShow.Add(new AVFacebookInvitableFriend(fullFriendsList[f]));
              }
        }

        // The two parts are sorted separately, so full friends always come before invitable ones;
        // e.g. full [Zoe, Al] and invitable [Bo] give [Al, Zoe, Bo].
        friendsToShow = friendsToShow.OrderBy(friend => friend.Name).ToList();
        invitableFriends = invitableFriends.OrderBy(friend => friend.Name).ToList();

        friendsToShow.AddRange(invitableFriends);
        ShowFriendsList(friendsToShow);        
    }

    /// <summary>
    /// While the show animation runs, building is deferred to OnDidShow so tiles are laid out
    /// against the settled menu; otherwise the grid is built at once.
    /// </summary>
    protected void ShowFriendsList(List<AVFacebookInvitableFriend> invitableFriends)
    {
        if (IsSubMenuCurrentlyAnimating())
        {
            OnDidShow += () =>
            {
                CompleteShowFriendsList(invitableFriends);
            };
        }
        else
        {
             CompleteShowFriendsList(invitableFriends);
        }    
    }

    /// <summary>
    /// Lays friends out in rows of tilesInRow: with 10 friends and 4 per row, rows start at indices
    /// 0, 4 and 8, and the last row shows two tiles with the other two hidden.
    /// </summary>
    private void CompleteShowFriendsList(List<AVFacebookInvitableFriend> invitableFriends)
    {
        rowsOfFriends = new List<FriendPickerRow>();

        // The content is parked far to the side while rows are added;
        // ResetPositionAndRotationOnTiles moves it back to x 0 at the end of the frame.
        MessageScrollArea.contentContainer.transform.localPosition = new Vector3(-1000, 0, -0.1f);

        int rowIndex = 0;
        // temporarily not rotated so things don't get shifted
        Vector3 rot = RotatingParent.transform.rotation.eulerAngles; //save it for later
        RotatingParent.transform.rotation = Quaternion.identity;
        for (int i = 0; i < invitableFriends.Count; i += tilesInRow)
        {
            GameObject rowTile = Instantiate(FriendRowTile);
            rowTile.transform.parent = MessageScrollArea.contentContainer.transform;
            rowTile.transform.localPosition = new Vector3(0, 0, -0.01f);

            FriendPickerRow thisRow = rowTile.GetComponent<FriendPickerRow>();
            // Each row is inserted at the next layout index, so rows keep the order of the sorted
            // list.
            MessageScrollArea.ContentLayoutContainer.AddLayoutAtIndex(thisRow.uiLayout, tk2dUILayoutItem.FixedSizeLayoutItem(), rowIndex++);

            // The first tile of a row always gets a friend, because a row is only started while i
            // is still inside the list.
            thisRow.friendTiles[0].SetFriend(invitableFriends[i]);
            rowsOfFriends.Add(thisRow);
            friendTiles.Add(thisRow.friendTiles[0]);

            for (int j = 1; j < tilesInRow; j++)
            {
                if (i + j < invitableFriends.Count)
                {
                    thisRow.friendTiles[j].SetFriend(invitableFriends[i + j]);
                    friendTiles.Add(thisRow.friendTiles[j]);
                }
                else
                {
                    thisRow.friendTiles[j].gameObject.SetActive(false);
                }
            }
        }

        // Aligns every tile with allIsSelected, so a built grid follows the current select-all
        // state rather than each tile's own default.
        for (int i = 0; i < friendTiles.Count; i++)
        {
            if (allIsSelected != friendTiles[i].isSelected)
            {
                friendTiles[i].ToggleIsSelected();
            }
        }

        RotatingParent.transform.Rotate(rot); //restore before doing measurement
        // Content length is measured only when at least one row exists; with no friends the
        // earlier length is kept.
        if (rowsOfFriends.Count > 0)
        {
            MessageScrollArea.ContentLength = MessageScrollArea.MeasureContentLength();
        }

        SelectAllButton.gameObject.SetActive(true);
        SendToSelectedButton.gameObject.SetActive(true);
        LoadingIndicator.SetActive(false);

        // start the coroutine to load the tiles. 
        StartLoadProfilePics();
        // Runs after this frame's layout, restoring the content position and giving each tile the
        // current orientation.
        StartCoroutine(ResetPositionAndRotationOnTiles());

        // With an empty list the loading indicator, just hidden above, is shown again and reused
        // for a no-friends message.
        if (LoadingIndicator != null && invitableFriends.Count == 0)
        {
            LoadingIndicator.SetActive(true);

            tk2dTextMesh loadText = LoadingIndicator.GetComponent<tk2dTextMesh>();
            if (loadText != null)
            {
                //change text
                loadText.maxChars = 99;
                loadText.text = "No Invitable Friends!";
                loadText.Commit();
            }
        }
    }

    /// <summary>
    /// Waits for the end of the frame, then moves the content back into view and sets every tile,
    /// hidden ones included, to the orientation manager's Z angle; resetting to identity first
    /// keeps repeated runs from adding rotations together.
    /// </summary>
    IEnumerator ResetPositionAndRotationOnTiles()
    {
        yield return new WaitForEndOfFrame();
        MessageScrollArea.contentContainer.transform.localPosition = new Vector3(0, 0, -0.1f);

        float rotation = TorriRo.Singleton<OrientationManager>.Instance.GetTransformRotationForOrientation();

        for (int i = 0; i < rowsOfFriends.Count; i++)
        {
            for (int j = 0; j < tilesInRow; j++)
            {
                 rowsOfFriends[i].friendTiles[j].transform.rotation = Quaternion.identity;
                 rowsOfFriends[i].friendTiles[j].transform.Rotate(0, 0, rotation);
            }
        }
    }

    public void StartLoadProfilePics()
    {
        StartCoroutine(LoadPicturesOneByOne());
    }

    /// <summary>
    /// Runs for the life of the submenu, fetching one picture at a time. Each pass walks rows
    /// inside the Y band and waits on each set tile without a picture; if a pass loads nothing, or
    /// the menu is animating, it sleeps two seconds before looking again.
    /// </summary>
    IEnumerator LoadPicturesOneByOne()
    {
        while (true)
        {
            bool loadedPicOnPass = false;

            if (!IsSubMenuCurrentlyAnimating())
            {
                for (int i = 0; i < rowsOfFriends.Count; i++)
                {
                    FriendPickerRow row = rowsOfFriends[i];

                     float height = row.transform.position.y;

                     if (height > minHeightToLoad && height < maxHeightToLoad)
                     {
       
                         for (int t = 0; t < tilesInRow; t++)
                         {
                             if (row.friendTiles[t].HasBeenSet && !row.friendTiles[t].HasLoadedProfilePic)
                             {
                                 loadedPicOnPass = true;
                                 // yield return on the nested coroutine waits for this download to
                                 // finish before the next tile starts.
                                 yield return StartCoroutine(row.friendTiles[t].DownloadPic());

                                 // After each download the row's height is read again, since
                                 // scrolling may have moved it out of the band; setting t to
                                 // tilesInRow ends the tile loop for that row. The last tile skips
                                 // the check because the loop ends anyway.
                                 if (t + 1 < tilesInRow)
                                 {
                                     height = row.transform.position.y;

                                     if (height < minHeightToLoad || height > maxHeightToLoad)
                                     {
                                         t = tilesInRow;
                                     }
                                 }
                             }
                         }
                     }
                }
            }

            // A pass that downloaded something starts the next pass at once, so pictures in view
            // load back to back.
            if (!loadedPicOnPass)
            {
                yield return new WaitForSeconds(2);
            }
        }
    }


    /// <summary>
    /// Joins the IDs of chosen tiles with commas, skipping IDs of length 0 or 1; e.g. IDs "12" and
    /// "34" give "12,34".
    /// </summary>
    protected string GetCsvListOfFriends(bool includeNonSelected)
    {
        StringBuilder csvFriendList = new StringBuilder();
        for (int i = 0; i < friendTiles.Count; i++)
        {
            if (includeNonSelected || friendTiles[i].isSelected)
            {
                if (friendTiles[i].friendInfo.Id.Length > 1)
                {
                    if (csvFriendList.Length > 1)
                        csvFriendList.Append(",");
                    csvFriendList.Append(string.Format("{0}", friendTiles[i].friendInfo.Id));
                }
            }
        }
        return csvFriendList.ToString();
    }

    /// <summary>
    /// Same rule as the overload above, applied to a given tile list such as one returned by
    /// GetLimitedListOfFriends.
    /// </summary>
    protected string GetCsvListOfFriends(List<HelpFriendTile> tiles, bool includeNonSelected)
    {
        StringBuilder csvFriendList = new StringBuilder();
        for (int i = 0; i < tiles.Count; i++)
        {
            if (includeNonSelected || tiles[i].isSelected)
            {
                if (tiles[i].friendInfo.Id.Length > 1)
                {
                    if (csvFriendList.Length > 1)
                        csvFriendList.Append(",");
                    csvFriendList.Append(string.Format("{0}", tiles[i].friendInfo.Id));
                }
            }
        }
        return csvFriendList.ToString();
    }

    /// <summary>
    /// Array form of the same selection rule, in friendTiles order, with the same skip for IDs
    /// shorter than two characters.
    /// </summary>
    protected string[] GetArrayOfFriends(bool includeNonSelected)
    {
        List<string> arrayFriendList = new List<string>();
        for (int i = 0; i < friendTiles.Count; i++)
        {
            if (includeNonSelected || friendTiles[i].isSelected)
            {
                if (friendTiles[i].friendInfo.Id.Length > 1)
                    arrayFriendList.Add(friendTiles[i].friendInfo.Id);
            }
        }
        return arrayFriendList.ToArray();
    }

    /// <summary>
    /// Array form over a given tile list; the derived menus pair it with the CSV overload on the
    /// same list so both name the same friends.
    /// </summary>
    protected string[] GetArrayOfFriends(List<HelpFriendTile> tiles, bool includeNonSelected)
    {
        List<string> arrayFriendList = new List<string>();
        for (int i = 0; i < tiles.Count; i++)
        {
            if (includeNonSelected || tiles[i].isSelected)
            {
                if (tiles[i].friendInfo.Id.Length > 1)
                    arrayFriendList.Add(tiles[i].friendInfo.Id);
            }
        }
        return arrayFriendList.ToArray();
    }
     
    /// <summary>
    /// Returns up to maxFriends tiles in random order. With prioritisePlayers a first pass takes
    /// tiles whose friend is playing and a second fills the rest with non-players; e.g. maxFriends
    /// 3 with 2 players and 5 non-players gives both players then one random non-player.
    /// </summary>
    protected List<HelpFriendTile> GetLimitedListOfFriends(bool includeNonSelected, int maxFriends, bool prioritisePlayers)
    {
        List<HelpFriendTile> limited = new List<HelpFriendTile>();
        System.Random rnd = new System.Random();

        // Ordering by a random key shuffles a copy, so friendTiles keeps its display order.
        List<HelpFriendTile> randomFriendList = friendTiles.OrderBy(x => rnd.Next()).ToList();


        if (prioritisePlayers)
        {
            for (int i = 0; i < randomFriendList.Count && limited.Count < maxFriends; i++)
            {
                if (includeNonSelected || randomFriendList[i].isSelected)
                {
                    if (randomFriendList[i].friendInfo.userIsPlaying && randomFriendList[i].friendInfo.Id.Length > 1)
                    {
                        limited.Add(randomFriendList[i]);
                    }
                }
            }
            for (int i = 0; i < randomFriendList.Count && limited.Count < maxFriends; i++)
            {
                if (includeNonSelected || randomFriendList[i].isSelected)
                {
                    if (!randomFriendList[i].friendInfo.userIsPlaying && randomFriendList[i].friendInfo.Id.Length > 1)
                    {
                        limited.Add(randomFriendList[i]);
                    }
                }
            }
        }

        else
        {
            for (int i = 0; i < randomFriendList.Count && limited.Count < maxFriends; i++)
            {
                if (includeNonSelected || randomFriendList[i].isSelected)
                {
                    if (randomFriendList[i].friendInfo.Id.Length > 1)
                        limited.Add(randomFriendList[i]);
                }
            }
        }

        return limited;
    }

    /// <summary>
    /// On success a message box closes the submenu once dismissed, and every tile is deselected so
    /// pressing send again finds no recipients; on failure only an error box appears. Any other
    /// response shows nothing.
    /// </summary>
    protected virtual void ShowRequestConfirmation(AVFacebook.RequestResponse response)
    {
        if (response == AVFacebook.RequestResponse.Success)
        {
            AVMsgBox.Show( Language.Translate("Network.Success"),
						   GetSuccessMessageText(),
						   AVMsgBoxType.OK,
                           success =>
                           {
                               parentMenu.PopSubMenu();
                           });

            for (int i = 0; i < friendTiles.Count; i++)
            {
                if (friendTiles[i].isSelected)
                    friendTiles[i].ToggleIsSelected();
            }
        }
        else if (response == AVFacebook.RequestResponse.Failed)
        {
            AVMsgBox.Show( Language.Translate("Network.Error"),
						   Language.Translate("Network.SomethingWentWrong"));
        }
    }

    /// <summary>
    /// Derived menus override this to change only the success text.
    /// </summary>
    protected virtual string GetSuccessMessageText()
    {
        return Language.Translate("Network.AidRequestSent");
    }

    /// <summary>
    /// Ends the indicator request and clears the stored completion handler, then drops the flag so
    /// a later call, such as from OnDestroy after friends arrived, does nothing.
    /// </summary>
    protected void CheckServerDecrement()
    {
        if (serverIndicatorRequiresDecrement)
        {
            Singleton<ServerInterface>.Instance.indicator.HasEndedServerRequest(false, "Request Aid");
            serverIndicatorRequiresDecrement = false;
            AVFacebook.Instance.InvitableFriendsCompletionHandler = null;
        }
    }

    /// <summary>
    /// Covers a menu destroyed before friends arrive: the indicator request is still ended and the
    /// stored completion handler cleared.
    /// </summary>
    void OnDestroy()
    {
        CheckServerDecrement();
    }
}
