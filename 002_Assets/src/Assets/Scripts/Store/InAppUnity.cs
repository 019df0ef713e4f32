using System;
using TorriRo;
using TorriRo.WindowsPlugin;

// In-app purchases, on TorriRo.WindowsPlugin.AVWP8InAppPurchase. When the store reports a product paid, the product's OnBought
// runs and then OnPurchaseSuccess; a failed purchase gives nothing. (On this platform the store answers unpaid.)
public class InAppUnity : Singleton<InAppUnity>
{
	public Action<InAppID> OnPurchaseSuccess;

	public void RequestPurchase(InAppID iap)
	{
		Store().RequestPurchase(iap.ProductId);
	}

	public void RequestPurchasePrices()
	{
		Store().RequestPurchasePrices();
	}

	public void UpdateAuthenticationInfo(string userId, string deviceId)
	{
		Store().UpdateAuthenticationInfo(userId, deviceId);
	}

	// The store's answers come to these handlers, whichever InAppUnity is live.
	static AVWP8InAppPurchase Store()
	{
		AVWP8InAppPurchase store = AVWP8InAppPurchase.Instance;
		store.OnInAppPurchaseSuccess = PurchaseSucceeded;
		store.OnInAppPurchaseFailed = PurchaseFailed;
		return store;
	}

	static void PurchaseSucceeded(string productId)
	{
		foreach (AppConstants.IAPIndex index in Enum.GetValues(typeof(AppConstants.IAPIndex)))
		{
			InAppID iap = AppConstants.IAP.GetIAP(index);
			if (iap.ProductId != productId)
				continue;
			if (iap.OnBought != null)
				iap.OnBought();
			if (Instance.OnPurchaseSuccess != null)
				Instance.OnPurchaseSuccess(iap);
			return;
		}
		AVDebug.LogWarning("InAppUnity: paid for an unknown product " + productId);
	}

	static void PurchaseFailed(string productId)
	{
		AVDebug.LogWarning("InAppUnity: purchase of " + productId + " failed; nothing was bought");
	}
}
