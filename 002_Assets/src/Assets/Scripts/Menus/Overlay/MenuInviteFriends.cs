/*
 * Lists Facebook friends who can be invited, sorted by name, reusing the friend list and selection
 * logic of MenuMapRequestAid. Initialization wires the buttons and, if the player is logged in,
 * starts the server activity indicator and asks for invitable friends. The reply goes to
 * ShowPanelWithFriends, which first calls CheckServerDecrement and then shows the sorted list. The
 * send button invites every ID returned by GetArrayOfFriends(false) and passes the response to the
 * inherited ShowRequestConfirmation.
 */
using UnityEngine;
using System.Collections.Generic;
using TorriRo;
using System.Linq;

public class MenuInviteFriends : MenuMapRequestAid
{
	public override void OnInitialize()
	{
		CloseButton.UIItem.OnClick += delegate()
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			
			if(parentMenu != null)
			{
				parentMenu.PopSubMenu();
			}
		};
		
		SelectAllButton.UIItem.OnClick += ToggleSelectAll;
		
		allIsSelected = true;
		
		SendToSelectedButton.UIItem.OnClick += () =>
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			
			string[] selectedFriendsIDArray = GetArrayOfFriends(false);
				
			// With nothing selected no request is made and nothing is shown.
			if(selectedFriendsIDArray.Length > 0)
			{
				AVFacebook.Instance.SendInviteToFriends(selectedFriendsIDArray, Language.Translate("Facebook.NotificationTitle"), Language.Translate("Facebook.InviteText"), response =>
				{
					ShowRequestConfirmation(response);
				});
			}
		};
		
		if(AVFacebook.Instance.IsLoggedIn())
		{
			// The flag is set alongside the indicator start so that CheckServerDecrement can act
			// on it when the friend list arrives.
			serverIndicatorRequiresDecrement = true;
			Singleton<ServerInterface>.Instance.indicator.HasStartedServerRequest();
			
			AVFacebook.Instance.GetInvitableFriends(ShowPanelWithFriends);
		}
		
		// Both buttons start hidden whether or not the player is logged in.
		SelectAllButton.gameObject.SetActive(false);
		SendToSelectedButton.gameObject.SetActive(false);
	}
	
	protected override string GetSuccessMessageText()
	{
		return Language.Translate("Network.InvitesSent");
	}
	
	protected override void ShowPanelWithFriends(List<AVFacebookInvitableFriend> invitableFriends)
	{
		CheckServerDecrement();
		
		if(invitableFriends == null)
		{
			// A null list shows nothing, but the server check above has already run.
			return;
		}
		
		// order the friends list
		invitableFriends = invitableFriends.OrderBy(friend => friend.Name).ToList<AVFacebookInvitableFriend>();
		
		ShowFriendsList(invitableFriends);
	}    
}
