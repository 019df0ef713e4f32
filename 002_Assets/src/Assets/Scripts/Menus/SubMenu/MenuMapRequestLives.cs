/*
 * Reuses the friend grid to ask friends for lives. Pressing send picks up to 200 selected tiles at
 * random, players first, turns them into an ID array and a comma-separated string, and sends a
 * life request through Facebook; the same string goes to the game server with SendAidRequests only
 * after a successful send.
 */
using UnityEngine;
using System.Collections.Generic;
using TorriRo;

public class MenuMapRequestLives : MenuMapRequestAid
{
   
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
			// A game-server login is needed as well as Facebook; without it an error box is shown
			// and nothing is sent.
			if (ServerInterface.IsLoggedIn())
			{
				// Both ID formats come from this one limited list, so the Facebook request and the
				// server call name the same friends.
				List<HelpFriendTile> friendsToRequestFrom = GetLimitedListOfFriends(false, 200, true);
                string[] arrayFormatted = GetArrayOfFriends(friendsToRequestFrom, false);

                if (arrayFormatted.Length > 0)
				{
					string csvFormatted = GetCsvListOfFriends(friendsToRequestFrom, false);

					if (csvFormatted.Length > 0)
					{
						AVFacebook.Instance.SendInviteToFriends(arrayFormatted, Language.Translate("Facebook.NotificationTitle"), 
						                                        Language.Translate("Facebook.LifeRequestText"), (s) =>
						{
							// The confirmation appears for any response, but the server is told
							// only after success.
							ShowRequestConfirmation(s);
							if (s == AVFacebook.RequestResponse.Success)
							{
                                Singleton<ServerInterface>.Instance.SendAidRequests(csvFormatted);
							}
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
			serverIndicatorRequiresDecrement = true;
			Singleton<ServerInterface>.Instance.indicator.HasStartedServerRequest();
			AVFacebook.Instance.GetInvitableFriends(ShowPanelWithFriends);
		}
		SelectAllButton.gameObject.SetActive(false);
		SendToSelectedButton.gameObject.SetActive(false);
	}

	protected override string GetSuccessMessageText()
	{
		return Language.Translate("Network.LivesRequestSent");
	}
}
