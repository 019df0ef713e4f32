/*
 * Static helpers: DispatchAction invokes a delegate when it is not null, DebugLog writes the title
 * and message to the debug output, and the store and message box calls only log their own names.
 */
using System;
using System.Net.NetworkInformation;
using System.IO.IsolatedStorage;
using System.Diagnostics;
namespace TorriRo.WindowsPlugin
{
	public class Utility
	{
		public Utility ()
		{
		}
		
		public static void DispatchAction(Action delegateMethod)
		{
			// The delegate runs synchronously on the caller's thread, and any exception it throws
			// reaches the caller.
			if(delegateMethod != null)
			{				
				delegateMethod();
			}
		}

  		public static void OpenMarketplaceWithStoreCode(string code) 
		{
			Utility.DebugLog("EditorLib", "OpenMarketplaceWithStoreCode "+code);
		}
		
		public static void OpenMarketplaceForReview() 
		{
			Utility.DebugLog("EditorLib", "OpenMarketplaceForReview");
		}
		
		public static void ShowMoreGamesInMarketplace()
		{
			Utility.DebugLog("EditorLib", "ShowMoreGamesInMarketplace");
		}
		
		public static void ShowMessageBox(string caption, string message)
		{
			Utility.DebugLog("EditorLib", "ShowMessageBox");
		}
		
		
		public static void DebugLog(string title,string message)
		{
			// Writes "title: message", for example "EditorLib: ShowMessageBox"; the output appears
			// only where DEBUG is defined.
			Debug.WriteLine(title + ": " + message);
		}
		
		static void AVLogcatResponse(IAsyncResult result)
		{
			Utility.DebugLog("EditorLib", "AVLogcatResponse");
		}

		public static void ExecuteMainThreadActions()
		{
		}
	}
}
