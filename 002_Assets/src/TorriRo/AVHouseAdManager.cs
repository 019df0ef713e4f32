namespace TorriRo
{
	// The maker's own adverts, listed in an XML file on its server. Stand-in: no network, so there are none to show.
	public class AVHouseAdManager : Singleton<AVHouseAdManager>
	{
		public void GetXMLFromServer(bool forceDownload)
		{
			TorriRo.WindowsPlugin.Utility.DebugLog("AVHouseAdManager", "GetXMLFromServer: no house adverts on this platform");
		}
	}
}
