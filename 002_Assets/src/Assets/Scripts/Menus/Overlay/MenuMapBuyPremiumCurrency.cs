/*
 * Sells premium currency packs. Until the player has received the first-purchase reward, the
 * layouts listed in PurchaseDependantIAPs are removed from the scroll area and destroyed. The
 * content length is then measured again. A successful purchase closes the menu by simulating a
 * press and release of the close button, reusing its close handler.
 */
using UnityEngine;
using TorriRo;

public class MenuMapBuyPremiumCurrency : BaseSubMenu
{
	public AVtk2dButton CloseButton;
	public tk2dUILayout[] PurchaseDependantIAPs;
	public tk2dUIScrollableArea ScrollArea;
	
	public override void OnInitialize()
	{
		CloseButton.UIItem.OnClick += () => 
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			
			if(parentMenu != null)
			{
				parentMenu.PopSubMenu();
			}
		};
		
		if(!Singleton<GameData>.Instance.HasReceivedFirstPurchaseReward())
		{
			foreach(tk2dUILayout purchase in PurchaseDependantIAPs)
			{
				ScrollArea.ContentLayoutContainer.RemoveLayout(purchase);
				Destroy(purchase.gameObject);
			}
			
			// Shortens the scrollable range to match the layouts that remain.
			ScrollArea.ContentLength = ScrollArea.MeasureContentLength();
		}
		
		InAppUnity.Instance.OnPurchaseSuccess += OnPurchaseSuccess;
	}
	
	private void OnPurchaseSuccess(InAppID iapId)
	{
		CloseButton.UIItem.Press(default(tk2dUITouch));
		CloseButton.UIItem.Release();
	}
	
	private void OnDestroy()
	{
		// Unsubscribes so the store's success event no longer calls into this destroyed menu.
		InAppUnity.Instance.OnPurchaseSuccess -= OnPurchaseSuccess;
	}
}
