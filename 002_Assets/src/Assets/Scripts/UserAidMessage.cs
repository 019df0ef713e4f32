using SimpleJSON;
using TorriRo;

// A message of the map's inbox: either one the game server sends (a friend sent or asked for a life)
// or a local one the game leaves for the player (rewards, help from friends); GameData keeps and saves the local ones.
public class UserAidMessage
{
	public enum AidType
	{
		AidSent,
		AidRequest
	}

	// Saved as a number in the local messages: add new values at the end
	public enum LocalMessageType
	{
		FacebookReward,
		FirstPurchaseReward,
		TreasureChestReward,
		HelpReceived,
		HelpRequested,
		HelpUnlockedPaywall,
		LevelUnlockReward
	}

	// Server inbox message keys (the same short keys ServerInterface sends: "mId" message id, "fId" user id, "c" category)
	const string ServerMessageIdKey = "mId";
	const string ServerFromUserKey = "fId";
	const string ServerCategoryKey = "c";
	const string ServerCategoryAidRequest = "hr";

	public string MessageId { get; private set; }
	public string FromUserId { get; private set; }
	public AidType Type { get; private set; }
	public LocalMessageType LocalType { get; private set; }
	public string messageData { get; private set; }

	public UserAidMessage(JSONNode json)
	{
		MessageId = json[ServerMessageIdKey];
		FromUserId = json[ServerFromUserKey];
		Type = (string)json[ServerCategoryKey] == ServerCategoryAidRequest ? AidType.AidRequest : AidType.AidSent;
	}

	public UserAidMessage(LocalMessageType type) : this(type, null)
	{
	}

	public UserAidMessage(LocalMessageType type, string data) : this(type, NextLocalMessageId(), data)
	{
	}

	public UserAidMessage(LocalMessageType type, string messageId, string data)
	{
		LocalType = type;
		MessageId = messageId;
		messageData = data;
	}

	// Local messages get ids 1, 2, 3...; the counter is saved with the rest of the prefs
	static string NextLocalMessageId()
	{
		int id = AVPrefs.GetInt(GameConstants.PrefKeys.LocalMessageNextId, 0) + 1;
		AVPrefs.SetInt(GameConstants.PrefKeys.LocalMessageNextId, id);
		return id.ToString();
	}
}
