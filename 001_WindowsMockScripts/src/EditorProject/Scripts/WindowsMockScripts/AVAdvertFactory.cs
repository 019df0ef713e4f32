/*
 * Turns an AdVendor choice into a new adapter object, so callers hold only the shared
 * INetworkAdapter base type.
 */
namespace TorriRo.WindowsPlugin
{
	public class AVAdvertFactory
	{
		public enum AdVendor
		{
			PubCenter,
			Admob,
			MultiNetwork
		}
		
		public static INetworkAdapter CreateAdvertAdapter(AdVendor vendor)
		{   
			INetworkAdapter adapter;
			switch(vendor)
			{
				case AdVendor.PubCenter:
					adapter =  new PubCenterAdapter();
					break;
				case AdVendor.Admob:
					adapter =  new AdmobAdapter();
					break;
				case AdVendor.MultiNetwork:
					adapter =  new MultiNetworkAdapter();
					break;	
				// Any other value cast to AdVendor falls back to PubCenterAdapter, so the method
				// never returns null.
				default:
					adapter =  new PubCenterAdapter();
					break;
			}
			return adapter;
		}
	}
}
