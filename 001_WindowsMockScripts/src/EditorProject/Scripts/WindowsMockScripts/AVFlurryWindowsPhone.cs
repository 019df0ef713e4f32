/*
 * Accepts application launch, activation and event logging calls and does nothing with them.
 */
namespace TorriRo.WindowsPlugin
{
	public class AVFlurryWindowsPhone
	{
		public AVFlurryWindowsPhone ()
		{
		}
		
		public static void OnApplicationLaunched() 
		{
		}
		
		public static void OnApplicationActivated() 
		{
		}		
		
		public static void LogEvent(string eventName, string[] events) 
		{
		}
	}
}
