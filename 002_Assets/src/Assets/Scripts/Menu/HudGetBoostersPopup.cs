/*
 * Offers a pack of in-level boosters in exchange for premium currency. SetPanelInfo stores the
 * text, icon, price, booster type, button and callback in static fields, and OnShow copies them
 * into the instance. SetPanelInfo must therefore run before the popup is shown, and each show uses
 * the latest values. The buy handler then spends the stored cost, or sends the player to the
 * currency menu when they have too little.
 */
using UnityEngine;
using TorriRo;
using System;

public class HudGetBoostersPopup : BaseSubMenu
{
    [SerializeField]
    private tk2dTextMesh title;
    [SerializeField]
    private tk2dTextMesh bodyText;
    [SerializeField]
    private tk2dTextMesh coinsText;
    [SerializeField]
    private tk2dSprite icon;
    [SerializeField]
    private tk2dTextMesh price;
    
    [SerializeField]
    private AVtk2dButton closeButton;
    [SerializeField]
    private AVtk2dButton buyButton;

    private eInLevelBoostType boostType;

    private Action callback;

    private InLevelBoostButton boostButton;
    
    private int cost;

    public override void OnInitialize()
    {
		closeButton.UIItem.OnClick += () =>
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			CloseSubMenu();
		};
        
        buyButton.UIItem.OnClick += () =>
        {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);

            // Equal is enough: with a price of 40 and exactly 40 currency, the purchase goes
            // through and leaves 0.
            if ( cost <= Singleton<GameData>.Instance.PremiumCurrency)
            {
				Singleton<Analytics>.Instance.RecordBoosterPurchased(boostType, Singleton<GridManager>.Instance.CurrentLevel);
                
                // Each purchase adds 3 boosters of the stored type, whatever the price; the button
                // is then refreshed to show them.
                Singleton<GameData>.Instance.AddInLevelBooster(boostType, 3);
                Singleton<GameData>.Instance.ConsumePremiumCurrency(cost);
                
                boostButton.UpdateAvailability();

                if (callback != null )
                    callback();

                CloseSubMenu();
            }
            else
            {
                // CloseSubMenu is not called on this path, unlike after a purchase.
                parentMenu.PushSubMenu(eSubMenus.MapBuyPremiumCurrencyMenu, null);
            }
        };
    }
    
	static string _title;
	static string _body;
	
    static string _iconName;
    static int _price;
    static eInLevelBoostType _boostType;
    static InLevelBoostButton _boostButton;

    static Action _callback;

    public override void OnShow(BaseMenu parent, float delay = 0, Action onShowAction = null)
    {
        base.OnShow(parent, delay, onShowAction);

        coinsText.text = Singleton<GameData>.Instance.PremiumCurrency.ToString();

		title.text = _title;
		// maxChars is set to the text length so the whole title and body are drawn; both must be
		// non-null when OnShow runs.
		title.maxChars = _title.Length;

		bodyText.text = _body;
		bodyText.maxChars = _body.Length;
        
        icon.SetSprite(_iconName);

        cost = _price;
        price.text = _price.ToString();
        
        boostType = _boostType;

        callback = _callback;

        boostButton = _boostButton;
    }

	public static void SetPanelInfo(string sTitle, string sBody, string sIconName, int sPrice, eInLevelBoostType sBoost, InLevelBoostButton sButton, Action sCallback)
    {
		_title = sTitle;
		_body = sBody;
		_iconName = sIconName;
		_price = sPrice;
		_boostType = sBoost;
		_boostButton = sButton;
		_callback = sCallback;
    }
}
