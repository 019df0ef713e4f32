/*
 * Reuses the friend grid to give lives to selected friends. Send takes up to 200 selected tiles,
 * players first, posts a Facebook notice and, only on success, tells the game server and records
 * the IDs as sent to today before the confirmation box appears. The close button hides rather than
 * pops the submenu, and no server indicator is started, so the inherited CheckServerDecrement does
 * nothing here.
 */
using UnityEngine;
using System.Collections.Generic;
using TorriRo;

public class MenuMapSendLives : MenuMapRequestAid
{
	public override void OnInitialize()
	{
		CloseButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			parentMenu.HideSubMenu();
		};

		SelectAllButton.UIItem.OnClick += ToggleSelectAll;
		allIsSelected = true;

		SendToSelectedButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			if (ServerInterface.IsLoggedIn())
			{
				// An empty grid skips the send; a grid with nothing selected gives an empty CSV
				// and also sends nothing.
				if (friendTiles.Count > 0)
				{
					List<HelpFriendTile> friendsToSendTo = GetLimitedListOfFriends(false, 200, true);
					string csvFormatted = GetCsvListOfFriends(friendsToSendTo, false);

                    if (csvFormatted.Length > 0)
					{
                        string[] selectedIds = GetArrayOfFriends(friendsToSendTo, false);

						AVFacebook.Instance.SendInviteToFriends(selectedIds, Language.Translate("Facebook.NotificationTitle"), 
						                                        Language.Translate("Facebook.LifeSentText"), (s) =>
						{
							// Server and local records are updated before ShowRequestConfirmation,
							// which then deselects the tiles.
							if (s == AVFacebook.RequestResponse.Success)
							{
								Singleton<ServerInterface>.Instance.SendAidToUsers(csvFormatted);
                                Singleton<GameData>.Instance.AddFriendsLivesSentToday(selectedIds);
							}
							ShowRequestConfirmation(s);
						});
					}
				}
			}
			else
			{
				AVMsgBox.Show( Language.Translate("Network.Failed"),
							   Language.Translate("Network.SomethingWentWrong"));
			}
		};

		if (AVFacebook.Instance.IsLoggedIn())
		{
			AVFacebook.Instance.GetInvitableFriends(ShowPanelWithFriends);
		}
	}

    protected override string GetSuccessMessageText()
    {
        return Language.Translate("Network.LivesSent");
    }
}
