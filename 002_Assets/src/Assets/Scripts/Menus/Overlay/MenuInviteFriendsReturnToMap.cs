/*
 * Works like the plain invite-friends panel, except that closing it leaves the level. Close, and
 * OK on the success message, replace all menus with the map screen and clear the level. After a
 * successful send, every friend tile that is still selected is deselected.
 */
using UnityEngine;
using System.Collections.Generic;
using TorriRo;
using System.Linq;

public class MenuInviteFriendsReturnToMap : MenuMapRequestAid
{
	public override void OnInitialize()
	{
		// Unlike the plain invite panel, close plays no button sound and does not just pop this
		// submenu.
		CloseButton.UIItem.OnClick += delegate()
		{
			// Close all the submenus
			MenuManager.Instance.ReplaceMenu(eMenus.MapScreen, true, () => 
			{
				// clean up the level
				Singleton<GridManager>.Instance.ClearLevel();
			});
		};
		
		// Initialization otherwise matches MenuInviteFriends: the same send path, login check and
		// server indicator handling, with both buttons starting hidden.
		SelectAllButton.UIItem.OnClick += ToggleSelectAll;
		
		allIsSelected = true;
		
		SendToSelectedButton.UIItem.OnClick += () =>
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			
			string[] selectedFriendsIDArray = GetArrayOfFriends(false);
				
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
			serverIndicatorRequiresDecrement = true;
			Singleton<ServerInterface>.Instance.indicator.HasStartedServerRequest();
			
			AVFacebook.Instance.GetInvitableFriends(ShowPanelWithFriends);
		}
		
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
			return;
		}
		
		// order the friends list
		invitableFriends = invitableFriends.OrderBy(friend => friend.Name).ToList<AVFacebookInvitableFriend>();
		
		ShowFriendsList(invitableFriends);
	}
	
	/// <summary>
	/// Success shows a message box whose OK returns to the map; Failed shows an error box; any
	/// other response does nothing.
	/// </summary>
	protected override void ShowRequestConfirmation(AVFacebook.RequestResponse response)
	{
		if(response == AVFacebook.RequestResponse.Success)
		{
			AVMsgBox.Show(Language.Translate("Network.Success"), GetSuccessMessageText(), AVMsgBoxType.OK, (AVMsgBoxResponse success) =>
			{
				// Close all the submenus
				MenuManager.Instance.ReplaceMenu(eMenus.MapScreen, true, () => 
				{
					// clean up the level
					Singleton<GridManager>.Instance.ClearLevel();
				});
			});
			
			// Are any friends still selected
			for(int i = 0; i < friendTiles.Count; ++i)
			{
				if(friendTiles[i].isSelected)
				{
					friendTiles[i].ToggleIsSelected();
				}
			}
		}
		else if(response == AVFacebook.RequestResponse.Failed)
		{
			AVMsgBox.Show(Language.Translate("Network.Error"), Language.Translate("Network.SomethingWentWrong"));
		}
	}
}
