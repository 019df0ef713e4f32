/*
 * Exposes in-app purchase calls through one shared instance that is created on first use. Each
 * call only writes a debug line, and a purchase request at once reports failure through
 * OnInAppPurchaseFailed. Nothing here raises the success or data callbacks, so subscribers only
 * ever hear of failures.
 */
using System;

namespace TorriRo.WindowsPlugin
{
	public class AVWP8InAppPurchase
	{
		static AVWP8InAppPurchase _Instance;
		
		public static AVWP8InAppPurchase Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = new AVWP8InAppPurchase();
				}
				
				return _Instance;
			}
		}
		
		public void Initialize(string avAppNumber) 
		{
			Utility.DebugLog("EditorLib", "AVWP8InAppPurchase.Initialize AppNumber: " + avAppNumber);
		}
		
		public void UpdateAuthenticationInfo(string fbId, string accessToken) 
		{
			Utility.DebugLog("EditorLib", "AVWP8InAppPurchase.UpdateAuthenticationInfo " + fbId);
		}		
		
		public void RequestPurchase(string productID)
		{
			Utility.DebugLog("EditorLib", "AVWP8InAppPurchase.RequestPurchase " + productID);
			// The null-conditional call skips the report when nobody has subscribed, and the
			// failure is delivered synchronously, before RequestPurchase returns.
			this.OnInAppPurchaseFailed?.Invoke(productID);
		}
			
		public void RequestPurchasePrices() 
		{
			Utility.DebugLog("EditorLib", "AVWP8InAppPurchase.RequestPurchasePrices");
		}
		
		public void RestorePurchases()
		{
			Utility.DebugLog("EditorLib", "AVWP8InAppPurchase.RestorePurchases");
		}

		public System.Action<string> OnInAppPurchaseSuccess;
    	public System.Action<string> OnInAppPurchaseFailed;
    	public System.Action<string> OnInAppPurchaseDataReceived;
	}
}
