using UnityEngine;

using Debug = UnityEngine.Debug;

using SimpleJSON;

using TorriRo;

/*
 * Class for handling a single tile within an iap menu
 * designed to be dropped in and assigned iap and backing
*/
[ExecuteInEditMode]
public class IAPTile : MonoBehaviour
{
    /// <summary>
    /// Each tile's IAP entry and coin reward are set in the inspector.
    /// </summary>
    [SerializeField] private AppConstants.IAPIndex iap;
	[SerializeField] private tk2dTextMesh title;
    [SerializeField] private int reward;
    
    // Use this for initialization
    void Awake()
    {
		// ExecuteInEditMode makes this also run in the editor, so the title shows the reward
		// there.
		title.text = reward.ToString();
    }
    
    public void DidPressPurchaseButton()
    {
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);

        InAppID iapID = AppConstants.IAP.GetIAP(iap);
        // The IAP entry's name, display text and OnBought are reset on each press to this tile's
        // reward.
        iapID.Name = reward + " " + Language.Translate("Economy.GoldCoins"); 
        iapID.Display = reward + " " + Language.Translate("Economy.GoldCoins"); 
        iapID.OnBought = () =>{
			Singleton<GameData>.Instance.AddPremiumCurrency(reward);
			
			// check if has received first purchase reward to address some server data inconsistency
			CheckForFirstPurchaseReward();
		};
        
        UpdateIapAuthenticationData();
        InAppUnity.Instance.RequestPurchase(iapID);
    }
    
    /// <summary>
    /// Grants the first purchase reward of 25. The inbox check stops a second reward message from
    /// being added.
    /// </summary>
    public static void CheckForFirstPurchaseReward()
    {
		// if the local user hasn't received their reward (e.g. another purchase while the reward is in transit)
		if (!Singleton<GameData>.Instance.HasReceivedFirstPurchaseReward())
		{
			// Don't add an additional message, if one already exists
			bool foundExistingMessage = false;
			
			// first check the local inbox to ensure we don't receive this message twice
			for (int i = 0; i < Singleton<GameData>.Instance.LocalInboxMessages.Count; i++)
			{
				if (Singleton<GameData>.Instance.LocalInboxMessages[i].LocalType == UserAidMessage.LocalMessageType.FirstPurchaseReward)
				{
					foundExistingMessage = true;
					break;
				}
			}
			
			if (!foundExistingMessage)
			{
				int reward = 25;
				Singleton<GameData>.Instance.SetHasReceivedFirstPurchaseReward(reward);

				// add the message that we received a local message
				// this is in addition to the notification - seems safer
				Singleton<GameData>.Instance.LocalInboxMessages.Add(new UserAidMessage(UserAidMessage.LocalMessageType.FirstPurchaseReward, null));
			}
			
			// update menu gift if necessary (e.g. message might have got through while user was on the level map) - can't hurt to be certain
			MenuMap mapMenu = MenuManager.Instance.GetCurrentMenu() as MenuMap;
			// The gift is refreshed only when the map menu is the current menu.
			if (mapMenu != null)
			{
				mapMenu.HasNowMadeFirstPurchase();
			}
		}
    }
    
    public static void UpdateIapAuthenticationData()
    {
        // update in case the user just logged in and needs new auth info to redeem properly
        // facebook user id (or device id hash if not logged into facebook yet)
        string userId = AVFacebook.Instance.GetCurrentUserId();
        string deviceId = AVNotificationManager.GetDeviceToken();
            
        // if not logged into facebook, just send full profile json,
        // then expect receipt validation function to just pass it on to the client
        if (string.IsNullOrEmpty(userId)){
            // Without a Facebook id, the save data string is sent in the user id field.
            userId = Singleton<GameData>.Instance.GetSaveDataAsString();
        }
            
        InAppUnity.Instance.UpdateAuthenticationInfo(userId, deviceId);
    }
}
