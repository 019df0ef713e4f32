/*
 * Sells a pack of 3 of one pre-level booster for premium currency. SetPurchaseBoostType stores the
 * booster type statically and must be called before OnInitialize. SetupPanel then uses it to
 * choose the text, icon and price. Buying with too little currency pushes the buy-currency
 * submenu; otherwise it records the purchase, adds the boosters, deducts the cost and pops this
 * menu.
 */
using UnityEngine;
using TorriRo;

public class MenuGetPreBoosters : BaseSubMenu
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
	
	/// <summary>
	/// Static so it can be set before this menu exists; shared by all instances.
	/// </summary>
	private static ePreLevelBoostType boostType;
	/// <summary>
	/// Set only by SetupPanel; stays 0 for a booster type with no branch there.
	/// </summary>
	private int cost;
	
	public override void OnInitialize ()
	{
		closeButton.UIItem.OnClick += () => 
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			parentMenu.PopSubMenu();
		};
		
		buyButton.UIItem.OnClick += () => 
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			// A balance equal to the cost is enough to buy.
			if(Singleton<GameData>.Instance.PremiumCurrency < cost)
			{
				parentMenu.PushSubMenu(eSubMenus.MapBuyPremiumCurrencyMenu);
			}
			else
			{
				// Records the purchase before the inventory and balance change.
				Singleton<Analytics>.Instance.RecordPreLevelBoosterPurchased(boostType, MenuPreLevel.LevelDisplayed());
				
				Singleton<GameData>.Instance.AddPreLevelBooster(boostType, 3);
				Singleton<GameData>.Instance.ConsumePremiumCurrency(cost);
				
				parentMenu.PopSubMenu();
			}
		};
		
		SetupPanel();
	}
	
	public override void OnShow (BaseMenu parent, float delay = 0, System.Action onShowAction = null)
	{
		base.OnShow (parent, delay, onShowAction);
		
		coinsText.text = Singleton<GameData>.Instance.PremiumCurrency.ToString();
	}
	
	public static void SetPurchaseBoostType(ePreLevelBoostType boost)
	{
		boostType = boost;
	}
	
	/// <summary>
	/// Prices: the colour remover, extra moves and extra time cost 9, and the line remover costs 8.
	/// </summary>
	private void SetupPanel()
	{		
		if(boostType == ePreLevelBoostType.ColourRemover)
		{
			title.text = Language.Translate("Boosters.ColourRemoverPurchaseTitle");
			bodyText.text = Language.Translate("Boosters.ColourRemoverPurchaseDescription");
			cost = 9;
			icon.SetSprite("prelevel-booster-rainbow-large");
		}
		else if(boostType == ePreLevelBoostType.LineRemover)
		{
			title.text = Language.Translate("Boosters.LineRemoverPurchaseTitle");
			bodyText.text = Language.Translate("Boosters.LineRemoverPurchaseDescription");
			cost = 8;
			icon.SetSprite("prelevel-booster-special-large");
		}
		else if(boostType == ePreLevelBoostType.ExtraMoves)
		{
			title.text = Language.Translate("Boosters.ExtraMovesPurchaseTitle");
			bodyText.text = Language.Translate("Boosters.ExtraMovesPurchaseDescription");
			cost = 9;
			icon.SetSprite("prelevel-booster-plusfive-large");
		}
		else if(boostType == ePreLevelBoostType.ExtraTime)
		{
			title.text = Language.Translate("Boosters.ExtraTimePurchaseTitle");
			bodyText.text = Language.Translate("Boosters.ExtraTimePurchaseDescription");
			cost = 9;
			icon.SetSprite("prelevel-booster-timer-large");
		}
		
		// Shows the cost chosen above, or 0 if no branch matched.
		price.text = cost.ToString();
	}
}
