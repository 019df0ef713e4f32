using UnityEngine;
using TorriRo;
using System;

/// <summary>
/// Popup offering the SpecialOffer1 purchase for a fixed coin reward.
/// </summary>
public class HudSpecialOffer : BaseSubMenu 
{
    [SerializeField]
    private AVtk2dButton closeButton;

    [SerializeField]
    private AVtk2dButton buyButton;
	
	[SerializeField]
	private tk2dTextMesh currentPriceText;
	
	[SerializeField]
	private tk2dTextMesh previousPriceText;

    /// <summary>
    /// One-shot: it runs on hide and is then cleared, so it must be set again before each showing.
    /// </summary>
    public static Action OnCloseAction;

	// this is hard coded because of the level aid story contingency
	private int reward = 50; 

    public override void OnInitialize()
    {
		UpdateLocalizedPrices();

        closeButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);

            CloseSubMenu();
        };
        
        buyButton.UIItem.OnClick += () =>
        {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			
			InAppID specialOffer1 = AppConstants.IAP.GetIAP(AppConstants.IAPIndex.SpecialOffer1);
			// The IAP entry's name, display text and OnBought are overwritten before each purchase
			// request.
			specialOffer1.Name = reward + " " + Language.Translate("Economy.GoldCoins"); 
			specialOffer1.Display = reward + " " + Language.Translate("Economy.GoldCoins"); 
			specialOffer1.OnBought = () => {
				Singleton<GameData>.Instance.AddPremiumCurrency(reward);
				
				// check if has received first purchase reward to address some server data inconsistency
				IAPTile.CheckForFirstPurchaseReward();

                CloseSubMenu();
            };

            // Authentication info is refreshed before the request so redemption uses the current
            // user.
            IAPTile.UpdateIapAuthenticationData();
            InAppUnity.Instance.RequestPurchase(specialOffer1);
        };
    }
	
	private void UpdateLocalizedPrices()
	{
		// should take care of splitting the original template
		currentPriceText.text = "Only $0.99";
		previousPriceText.text = "Was $2.99";

		// these splits will not work on all languages - different locales order and format price differently (e.g. Brazil)
		InAppID iap = AppConstants.IAP.GetIAP( AppConstants.IAPIndex.Coins2 );
		// Each label keeps its English default when the store reports no price for its entry.
		if (!string.IsNullOrEmpty(iap.Price))
		{
			// The "was" price comes from the Coins2 entry.
			previousPriceText.text = string.Format(Language.Translate("Menus.WasPrice"), iap.Price);
		}
		
		iap = AppConstants.IAP.GetIAP(AppConstants.IAPIndex.SpecialOffer1);
		if (!string.IsNullOrEmpty( iap.Price ))
		{
			currentPriceText.text = string.Format(Language.Translate("Menus.OnlyPrice"), iap.Price);
		}
	}

    public override void OnHide(bool quickHide = false, bool animateAway = false)
    {
		if (OnCloseAction != null)
		{
			OnCloseAction();
			OnCloseAction = null;
		}
		
		base.OnHide(quickHide, animateAway);
    }
}
