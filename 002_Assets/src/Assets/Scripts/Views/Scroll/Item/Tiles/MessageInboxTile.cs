/*
 * Fills one inbox row, adding a message body and message data to the friend tile's title and icon.
 * SetAidMessage handles aid requested from or sent by another user and fills the row only when
 * SetUserId accepts the sender. SetLocalMessage handles locally made rewards and help notices,
 * choosing title, body and icon per LocalMessageType. Both record the message id and whether it is
 * local, and fit each text mesh's character limit to its new text; a null message only writes an
 * error string into the title.
 */
using System;

public class MessageInboxTile : FacebookFriendTile
{
    public tk2dTextMesh messageBody;
    public tk2dSprite messageTile;

    /// <summary>
    /// Id of the shown message, copied from the message by both setters.
    /// </summary>
    public string messageId;

    public bool isAidRequest; //true = has been requested an aid, false = has sent an aid
    public bool isLocalMessage;
    public UserAidMessage.LocalMessageType LocalType;
    /// <summary>
    /// Per-type payload: the amount shown in a reward body, or the raw "id:name" text of a help
    /// message.
    /// </summary>
    public string messageData;

    void UpdateMaxChars()
    {
        // Setting maxChars to the current text length lets each mesh display its whole text.
        TileTitle.maxChars = TileTitle.text.Length;
        messageBody.maxChars = messageBody.text.Length;
    }

    public void SetCellIsOddIndex(bool isOdd)
    {
        // Odd and even rows get different background sprites.
        messageTile.SetSprite(isOdd ? "menu-scroll-item" : "menu-scroll-item-two");
    }

    public void SetAidMessage(UserAidMessage msg)
    {
        if (msg == null)
        {
            TileTitle.text = "UserAidMessage was null";
            return;
        }

        // When SetUserId returns false, the body, id and flags keep their previous values.
        if (SetUserId(msg.FromUserId))
        {
            isAidRequest = msg.Type == UserAidMessage.AidType.AidRequest;

            messageBody.text = isAidRequest
                                    ? Language.Translate("Network.HasRequestedAid")
                                    : Language.Translate("Network.HasSentAid");

            messageId = msg.MessageId;
            isLocalMessage = false;

            UpdateMaxChars();
        }
    }

    public void SetLocalMessage(UserAidMessage msg)
    {
        if (msg == null)
        {
            TileTitle.text = "UserAidMessage was null";
            return;
        }

        switch (msg.LocalType)
        {
            case UserAidMessage.LocalMessageType.FacebookReward:
                // The bonus amount is kept as text and inserted into the translated format string.
                messageData = GameConstants.GameDefaults.FacebookLoginBonus.ToString();
                TileTitle.text = Language.Translate("Economy.FacebookLoginBonusTitle");
                messageBody.text = string.Format(Language.Translate("Economy.FacebookLoginBonus"), messageData);
                TorriRo.AVtk2dSprite.SetSpriteWithMatchedSize(ref Icon, "map-hud-sign-in-bonus");
                break;
            case UserAidMessage.LocalMessageType.FirstPurchaseReward:
                messageData = 25.ToString();
                TileTitle.text = Language.Translate("Economy.FirstPurchaseBonusTitle");
                messageBody.text = string.Format(Language.Translate("Economy.FirstPurchaseBonus"), messageData);
                TorriRo.AVtk2dSprite.SetSpriteWithMatchedSize(ref Icon, "map-hud-pearl-reward");
                break;
            case UserAidMessage.LocalMessageType.TreasureChestReward:
                messageData = 1.ToString();
                // The message data must be an integer chest type; int.Parse throws on anything
                // else.
                int chestType = int.Parse(msg.messageData);
                string smallSpriteName = string.Empty;
                string rewardType = string.Empty;

                // Fills the small sprite name and reward type for the chest type through the ref
                // arguments.
                MenuTimedReward.GetSmallSpriteNameForType(chestType, ref smallSpriteName, ref rewardType);

                var currentYSize = Icon.renderer.bounds.size.y;
                Icon.SetSprite(smallSpriteName);
                var newYSize = Icon.renderer.bounds.size.y;

                // Scales the new sprite so its height matches the old icon's, e.g. an old height
                // of 2 and a new height of 4 give a scale of 0.5.
                var percent = currentYSize / (newYSize);
                Icon.transform.localScale = new UnityEngine.Vector3(percent, percent, 1f);

                TileTitle.text = Language.Translate("Economy.FirstPurchaseBonusTitle"); //Reusing the string cause the translation is the same
                messageBody.text = string.Format(Language.Translate("Economy.TreasureChestBonus"), messageData, rewardType);
                break;
            case UserAidMessage.LocalMessageType.HelpReceived:
                messageData = msg.messageData;
                // Help messages carry "id:name": index 0 is the friend id and index 1 the first
                // name; text without a colon makes index 1 throw IndexOutOfRangeException.
                string[] recvSplitString = messageData.Split(new string[] { ":" }, StringSplitOptions.None);
                string recvFbId = recvSplitString[0];
                string recvFirstName = recvSplitString[1];

                TileTitle.text = recvFirstName;
                messageBody.text = Language.Translate("Network.HelpReceivedFromMessage");

                TorriRo.AVFacebookFriend recvFbFriend = TorriRo.AVFacebook.Instance.GetFacebookFriend(recvFbId);
                // The profile picture replaces the icon only when the friend is known and has a
                // picture; otherwise the previous icon stays.
                if (recvFbFriend != null)
                {
                    if (recvFbFriend.ProfilePicture != null)
                    {
                        TorriRo.AVtk2dSprite.ReplaceSpriteWithSprite(ref Icon, TorriRo.AVtk2dSprite.CreateTk2dSprite(recvFbFriend.ProfilePicture), true);
                    }
                }
                break;
            case UserAidMessage.LocalMessageType.HelpRequested:
                messageData = msg.messageData;
                // Same "id:name" layout as HelpReceived.
                string[] twoMHelpRequestSplitString = messageData.Split(new string[] { ":" }, StringSplitOptions.None);
                string twoMHelpRequestFBId = twoMHelpRequestSplitString[0];
                string twoMHelpRequestFirstName = twoMHelpRequestSplitString[1];

                TileTitle.text = twoMHelpRequestFirstName;
                messageBody.text = Language.Translate("Network.HelpRequestFromMessage");

                TorriRo.AVFacebookFriend twoMHelpRequestFBFriend = TorriRo.AVFacebook.Instance.GetFacebookFriend(twoMHelpRequestFBId);
                if (twoMHelpRequestFBFriend != null)
                {
                    if (twoMHelpRequestFBFriend.ProfilePicture != null)
                    {
                        TorriRo.AVtk2dSprite.ReplaceSpriteWithSprite(ref Icon, TorriRo.AVtk2dSprite.CreateTk2dSprite(twoMHelpRequestFBFriend.ProfilePicture), true);
                    }
                }
                break;
			case UserAidMessage.LocalMessageType.HelpUnlockedPaywall:
				TileTitle.text = Language.Translate("Game.IslandUnlockedTitle");
				messageBody.text = Language.Translate("Game.IslandUnlockedFriendHelpDescription");
	                TorriRo.AVtk2dSprite.SetSpriteWithMatchedSize(ref Icon, "map-hud-paywall-parrot");
				break;
            case UserAidMessage.LocalMessageType.LevelUnlockReward:
                messageData = msg.messageData;
                TileTitle.text = Language.Translate("Menus.LevelUnlockBonus");
                messageBody.text = string.Format(Language.Translate("Economy.LevelUnlockBonusReward"), messageData);
                TorriRo.AVtk2dSprite.SetSpriteWithMatchedSize(ref Icon, "IAP02");
                break;
            default:
                TileTitle.text = "Unhandled message type";
                break;
        }

        UpdateMaxChars();
        // Every local message starts unselected, and its id and local type are stored for later
        // handling.
        isSelected = false;
        isLocalMessage = true;
        messageId = msg.MessageId;
        LocalType = msg.LocalType;
    }
}
