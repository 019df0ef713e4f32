/*
 * Shows the map inbox, which lists local reward and notification messages first and then server
 * aid messages, each as a MessageInboxTile in a scroll area. The list is rebuilt from GameData
 * each time the menu is shown, and again through InboxMessagesUpdatedHandler while it stays open;
 * that handler is removed on hide. Accepting takes either every tile or only the selected ones.
 * Server aid messages are counted into lives and their ids sent as one comma list to
 * AcceptAidRequests. Local messages are then applied one by one by type and removed from GameData.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using TorriRo;

public class MenuMapMessages : BaseSubMenu{

	public AVtk2dButton CloseButton;
	public AVtk2dButton AcceptAllButton;
	public AVtk2dButton SendButton;
	
	public tk2dUIScrollableArea MessageScrollArea;
	public GameObject NoMessagesObject;
	public GameObject SoftClippingObject;
	
	public GameObject MessageTilePrefab;
	
	/// <summary>
	/// Set by the first click on either accept button and never cleared in this class, so every
	/// later click on both buttons is ignored.
	/// </summary>
	private bool acceptButtonClicked = false;

	/// <summary>
	/// Tiles in display order, local first and then user messages; the accept methods read this
	/// list, so it must match what is on screen.
	/// </summary>
	private List<MessageInboxTile> MessageTiles = new List<MessageInboxTile>();

	public override void OnInitialize(){

		CloseButton.UIItem.OnClick += () => {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			this.parentMenu.HideSubMenu();
		};

		AcceptAllButton.UIItem.OnClick += () => {
			if(acceptButtonClicked) return;
			acceptButtonClicked = true;
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			AcceptMessages(true);
		};
		
		SendButton.UIItem.OnClick += () => {
			if(acceptButtonClicked) return;
			acceptButtonClicked = true;
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			AcceptMessages(false);
		};
	}
	
	public override void OnShow(BaseMenu parent, float delay, System.Action onShowAction = null){
		base.OnShow(parent, delay, onShowAction);
		
		ShowInboxMessages();
		
		Singleton<GameData>.Instance.InboxMessagesUpdatedHandler += ShowInboxMessages;
	}
	
	public override void OnHide(bool quickHide = false, bool animateAway = false){
		base.OnHide(quickHide, animateAway);
		
		Singleton<GameData>.Instance.InboxMessagesUpdatedHandler -= ShowInboxMessages;
	}

	/// <summary>
	/// Hides the submenu first and then processes the tiles. Server aid is awarded and accepted
	/// only when logged in and at least one server message is included; local messages are handled
	/// either way.
	/// </summary>
	void AcceptMessages(bool includeNonSelected){
		this.parentMenu.HideSubMenu();
		
		if(ServerInterface.IsLoggedIn() && MessageTiles.Count > 0){
			string messageIds = this.GetCsvListMessages(includeNonSelected);
			if(messageIds.Length > 0){
				AwardAidFromMessages(includeNonSelected);
				Singleton<ServerInterface>.Instance.AcceptAidRequests(messageIds);
			}
		}
		
		AcceptLocalMessages(includeNonSelected);
	}
	
	/// <summary>
	/// Starts by assuming there are messages and switches to the empty view at the end if none were
	/// added.
	/// </summary>
	void ShowInboxMessages(){	
		NoMessagesObject.SetActive(false);
		SoftClippingObject.SetActive(true);
		
		AcceptAllButton.gameObject.SetActive(true);
		SendButton.gameObject.SetActive(true);
		
		MessageScrollArea.transform.eulerAngles = Vector3.zero;
		
		//clean up old messages
		foreach(Transform t in MessageScrollArea.contentContainer.GetComponentsInChildren<Transform>()) {
			// GetComponentsInChildren also returns the container's own transform, so it is
			// skipped; every other descendant has its layout removed from the layout container and
			// is destroyed.
			if (t != MessageScrollArea.contentContainer.transform){
				tk2dUILayout layout = t.gameObject.GetComponent<tk2dUILayout>();
				MessageScrollArea.ContentLayoutContainer.RemoveLayout(layout);
				GameObject.Destroy(t.gameObject);
			}
		}
		// Cleared after the old objects are destroyed, so no stale tile reference survives a
		// rebuild.
		MessageTiles.Clear();
		
		for(int i = 0; i < Singleton<GameData>.Instance.LocalInboxMessages.Count; i++){ //show local messages first
			GameObject tile = GameObject.Instantiate(MessageTilePrefab);
			tile.transform.parent = MessageScrollArea.contentContainer.transform;
			tile.transform.localPosition = new Vector3(0f, 0f, -0.01f);
			
			// Inserting at MessageTiles.Count appends each tile after those already added, keeping
			// layout order the same as list order.
			MessageScrollArea.ContentLayoutContainer.AddLayoutAtIndex(tile.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), MessageTiles.Count);
			
			MessageInboxTile inboxTile = tile.GetComponent<MessageInboxTile>();
			inboxTile.SetLocalMessage(Singleton<GameData>.Instance.LocalInboxMessages[i]);
			MessageTiles.Add(inboxTile);
		}
	
		for(int i = 0; i < Singleton<GameData>.Instance.UserInboxMessages.Count; i++){ //then show user messages
			GameObject tile = GameObject.Instantiate(MessageTilePrefab);
			tile.transform.parent = MessageScrollArea.contentContainer.transform;
			tile.transform.localPosition = new Vector3(0f, 0f, -0.01f);
			
			MessageScrollArea.ContentLayoutContainer.AddLayoutAtIndex(tile.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), MessageTiles.Count);
			
			MessageInboxTile inboxTile = tile.GetComponent<MessageInboxTile>();
			inboxTile.SetAidMessage(Singleton<GameData>.Instance.UserInboxMessages[i]);
			MessageTiles.Add(inboxTile);
		}

		// Alternating backgrounds begin at index 1: index 1 and 3 are marked odd, index 2 even,
		// and index 0 is left as instantiated.
		if(MessageTiles.Count > 0){ //setup position and odd/even bg
			MessageScrollArea.ContentLength = MessageScrollArea.MeasureContentLength();
			MessageScrollArea.transform.localEulerAngles = Vector3.zero;
			for(int i = 1; i < MessageTiles.Count; i++){
				MessageTiles[i].SetCellIsOddIndex(i % 2 == 1);
			}
		}
		
		else{ //show "no messages" text
			NoMessagesObject.SetActive(true);
			SoftClippingObject.SetActive(false);
			
			AcceptAllButton.gameObject.SetActive(false);
			SendButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Counts one life for each included server message that is neither local nor an aid request;
	/// for example, accepting all with three gifts and one request adds 3 lives.
	/// </summary>
	void AwardAidFromMessages(bool includeNonSelected){
		int aidToAward = 0;
		
		for(int i = 0; i < MessageTiles.Count; i++)
			if(!MessageTiles[i].isLocalMessage && !MessageTiles[i].isAidRequest)
				if(includeNonSelected || MessageTiles[i].isSelected)
					aidToAward++;
		
		Singleton<LivesHandler>.Instance.AddLives(aidToAward);
	}

	/// <summary>
	/// Applies each included local message according to its type and collects the ids to remove.
	/// Only a help request can stay behind: it is kept when not logged in to Facebook, so it can be
	/// answered later.
	/// </summary>
	void AcceptLocalMessages(bool includeNonSelected){
		List<string> idsToRemove = new List<string>();
		List<string> friendsOfForFriend = new List<string>();
		
		bool isLoggedIn = AVFacebook.Instance.IsLoggedIn();
		
		for(int i = 0; i < MessageTiles.Count; i++){
			if(MessageTiles[i].isLocalMessage){
				if(includeNonSelected || MessageTiles[i].isSelected){
					bool removeOnceComplete = true;
					
					switch(MessageTiles[i].LocalType){
					
					case UserAidMessage.LocalMessageType.FacebookReward:
						Singleton<GameData>.Instance.AddPremiumCurrency(GameConstants.GameDefaults.FacebookLoginBonus);
						break;
					case UserAidMessage.LocalMessageType.FirstPurchaseReward:
						int firstPurchaseReward = Singleton<GameData>.Instance.GetFirstPurchaseRewardAmount();
						Singleton<GameData>.Instance.AddPremiumCurrency(firstPurchaseReward);
						break;
					case UserAidMessage.LocalMessageType.TreasureChestReward:
						// messageData holds the chest count, and int.Parse throws if it is not an
						// integer; the icon and amount outputs are not used here.
						int numberOfChests = int.Parse(MessageTiles[i].messageData);
						string iconName = string.Empty;
						string amount = string.Empty;
						MenuTimedReward.ProcessReward(numberOfChests, ref iconName, ref amount, true);
						break;
					case UserAidMessage.LocalMessageType.HelpReceived:
						//Don't need to do anything here, the user just saw the messages about helpful people
						break;
					case UserAidMessage.LocalMessageType.HelpRequested:
							//Then send message to help out their friend
							string[] idsAndProfilePicPath = MessageTiles[i].messageData.Split(new string[]{":"}, StringSplitOptions.None);
							string fIdToAidComma = idsAndProfilePicPath[0];
							friendsOfForFriend.Add(fIdToAidComma);
							
							removeOnceComplete = isLoggedIn;
							if(removeOnceComplete)
								AVFacebook.Instance.DeleteAppRequest(idsAndProfilePicPath[2]);

						
						break;
					case UserAidMessage.LocalMessageType.HelpUnlockedPaywall:
		
						break;
					case UserAidMessage.LocalMessageType.LevelUnlockReward:
						int reward = int.Parse(MessageTiles[i].messageData);
						Singleton<GameData>.Instance.AddPremiumCurrency(reward);
						
						break;
					default:
						AVDebug.LogError("Unhandled local message type! (" + MessageTiles[i].LocalType + ")");
						break;
					}
					
				
					Debug.Log("Can remove message: " + removeOnceComplete);
					if(removeOnceComplete){
						idsToRemove.Add(MessageTiles[i].messageId);
					}
				}
			}
		}
		
		// Help is sent as one invite to all collected friends. When not logged in, a message box
		// is shown instead and those messages stay in the inbox. Only a Failed response shows an
		// error.
		if(friendsOfForFriend.Count > 0){
			if(!isLoggedIn){
				AVMsgBox.Show(Language.Translate("Network.NotLoggedIn"), Language.Translate("Network.ThisActionRequiresFB"));
			}
			else{
				AVFacebook.Instance.SendCustomInviteToFriends(friendsOfForFriend.ToArray(), Language.Translate("Facebook.NotificationTitle"), Language.Translate("Facebook.HelpSentText"), "HELP_RCVD", (AVFacebook.RequestResponse response) => {
					
					if(response == AVFacebook.RequestResponse.Success){
					}
					else if(response == AVFacebook.RequestResponse.Failed){
						AVMsgBox.Show(Language.Translate("Network.Error"), Language.Translate("Network.SomethingWentWrong"));
					}
				});
			}
		}
		
		//Remove local messages
		Singleton<GameData>.Instance.RemoveLocalInboxMessage(idsToRemove);
	}
	
	/// <summary>
	/// Builds the ids of the included server messages as a comma list with no trailing comma; for
	/// example ids 5 and 8 give "5,8". With none it returns an empty string, which AcceptMessages
	/// treats as nothing to accept.
	/// </summary>
	private string GetCsvListMessages(bool includeNonSelected){
		StringBuilder idsToAccept = new StringBuilder();
		
		for(int i = 0; i < MessageTiles.Count; i++){
			if(!MessageTiles[i].isLocalMessage){
				if(includeNonSelected || MessageTiles[i].isSelected){
					if(idsToAccept.Length > 0) idsToAccept.Append(",");
					idsToAccept.Append(string.Format("{0}", MessageTiles[i].messageId.ToString()));
				}
			}
		}
		return idsToAccept.ToString();
	}
}
