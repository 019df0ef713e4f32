/*
 * Analytics calls that only write a debug line tagged EditorLib; event arguments are dropped,
 * while page views log the page name.
 */
namespace TorriRo.WindowsPlugin
{
	public class AVGoogleAnalytics
	{
		public AVGoogleAnalytics ()
		{
		}
		
		public static void LogEvent(string category, string action, string opt_label, int opt_value) 
		{
			Utility.DebugLog("EditorLib", "AVGoogleAnalytics.LogEvent");
		}
		
		public static void LogPageView(string page) 
		{
			Utility.DebugLog("EditorLib", "AVGoogleAnalytics.LogPageView "+page);
		}
	}
}
