/*
 * Offers extra moves during a level in exchange for premium currency at an inspector-set cost. Too
 * little currency pushes the buy-currency submenu on top. Otherwise the purchase is recorded in
 * analytics, the cost is deducted and 5 moves are added. OnMovesPurchased then runs and the menu
 * closes.
 */
using UnityEngine;
using TorriRo;
using System;

public class MenuExtraMoves : BaseSubMenu
{
	[SerializeField]
	[Header("Buttons")]
	private AVtk2dButton closeButton;
	
	[SerializeField]
	private AVtk2dButton purchaseLivesButton;
	
	[SerializeField]
	[Header("Price")]
	private int cost;
	
	[SerializeField]
	private tk2dTextMesh costLabel;
	
	[SerializeField]
	private tk2dTextMesh coinsText;
	
	public Action OnMovesPurchased;
	
	public override void OnInitialize()
	{
		closeButton.UIItem.OnClick += CloseMenu;
		
		purchaseLivesButton.UIItem.OnClick += PurchaseMoves;
		
		// The price label is set once at initialization, while the balance label is refreshed on
		// every show.
		costLabel.text = cost.ToString();
	}
	
	public override void OnShow(BaseMenu parent, float delay = 0, Action onShowAction = null)
	{
		base.OnShow(parent, delay, onShowAction);
		
		coinsText.text = Singleton<GameData>.Instance.PremiumCurrency.ToString();
	}
	
	private void CloseMenu()
	{
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
		
		parentMenu.PopSubMenu();
	}
	
	private void PurchaseMoves()
	{
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
		
		// A balance equal to the cost is enough; with cost 10, a balance of 10 buys and 9 opens
		// the currency shop.
		if(Singleton<GameData>.Instance.PremiumCurrency < cost)
		{
			parentMenu.PushSubMenu(eSubMenus.MapBuyPremiumCurrencyMenu);
		}
		else
		{
			Singleton<Analytics>.Instance.RecordMovesPurchased(Singleton<GridManager>.Instance.CurrentLevel, Singleton<GridManager>.Instance.GameModeIsMoves() );
			
			Singleton<GameData>.Instance.ConsumePremiumCurrency(cost);
			Singleton<GridManager>.Instance.AddMoveBonus(5);
			
			if(OnMovesPurchased != null)
			{
				// Runs before the submenu closes.
				OnMovesPurchased();
			}
			
			CloseSubMenu();
		}
	}
}
