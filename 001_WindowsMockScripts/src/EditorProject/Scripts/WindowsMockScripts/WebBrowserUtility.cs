/*
 * Store page helpers that only write a debug line with their arguments; the nested WebBrowser is
 * an empty type passed to SetAppStorePage, which ignores it.
 */
namespace TorriRo.WindowsPlugin
{
	public class WebBrowserUtility
	{			
		public class WebBrowser
		{
			public WebBrowser ()
			{
			}
		}

		public WebBrowserUtility ()
		{
		}
		
		public static void SetAppStorePage(WebBrowser browser) {
			Utility.DebugLog("EditorLib", "WebBrowserUtility.SetAppStorePage");
		}
		
		public static void PreloadCustomAppStore(string appId) 
		{
			Utility.DebugLog("EditorLib", "WebBrowserUtility.PreloadCustomAppStore "+appId);
		}
				
		public static void ShowCustomAppStore(string appId, float screenRatio) 
		{
			// The ratio is formatted with the current culture, so 0.5 may be logged as 0,5.
			Utility.DebugLog("EditorLib", "WebBrowserUtility.ShowCustomAppStore "+appId + " "+screenRatio);
		}
				
		public static void HideCustomAppStore() 
		{
			Utility.DebugLog("EditorLib", "WebBrowserUtility.HideCustomAppStore");
		}
	}
}
