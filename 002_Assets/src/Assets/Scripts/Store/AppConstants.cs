using System.Collections.Generic;

public class AppConstants
{
	// The store's products (IAPTile prefabs keep one of these).
	public enum IAPIndex
	{
		Coins1,
		Coins2,
		Coins3,
		Coins4,
		Coins5,
		SpecialOffer1
	}

	public static class IAP
	{
		static readonly Dictionary<IAPIndex, InAppID> products = new Dictionary<IAPIndex, InAppID>();

		// The same InAppID each time for a product, so what a caller set on it stays.
		public static InAppID GetIAP(IAPIndex iap)
		{
			InAppID product;
			if (!products.TryGetValue(iap, out product))
			{
				product = new InAppID("tropicaltrip." + iap.ToString().ToLowerInvariant());
				products[iap] = product;
			}
			return product;
		}
	}
}
