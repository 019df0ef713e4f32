using TorriRo.WindowsPlugin;

namespace TorriRo
{
	// Page views, on TorriRo.WindowsPlugin.AVGoogleAnalytics.
	public class GoogleAnalytics : Singleton<GoogleAnalytics>
	{
		public void LogPageView(string pageName)
		{
			AVGoogleAnalytics.LogPageView(pageName);
		}
	}
}
