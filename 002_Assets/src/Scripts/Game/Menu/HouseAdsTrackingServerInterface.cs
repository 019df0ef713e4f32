using TorriRo;

// Reports house advert views and taps to the maker's tracking server. Stand-in: no network, nothing is sent.
public class HouseAdsTrackingServerInterface : Singleton<HouseAdsTrackingServerInterface>
{
	public void Init()
	{
		TorriRo.WindowsPlugin.Utility.DebugLog("HouseAdsTrackingServerInterface", "Init: no tracking server on this platform");
	}
}
