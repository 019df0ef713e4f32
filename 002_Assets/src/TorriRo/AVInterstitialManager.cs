using TorriRo.WindowsPlugin;

namespace TorriRo
{
	// Full-screen adverts, on TorriRo.WindowsPlugin.AdmobInterstitial: shown when one is ready, otherwise the next is fetched.
	public class AVInterstitialManager : Singleton<AVInterstitialManager>
	{
		const string AdUnitId = "tropicaltrip-interstitial";

		AdmobInterstitial interstitial;

		public void CreateInterstitial()
		{
			interstitial = new AdmobInterstitial();
			interstitial.CreateWithUnitID(AdUnitId);
			interstitial.Cache();
		}

		public void ShowInterstitial()
		{
			TorriRo.WindowsPlugin.Utility.DebugLog("AVInterstitialManager", "ShowInterstitial");
			if (interstitial == null)
				CreateInterstitial();
			if (interstitial.IsReady())
				interstitial.Show();
			else
				interstitial.Cache();
		}
	}
}
