using System;
using System.Collections.Generic;

namespace TorriRo.WindowsPlugin
{
	public class FB
	{
		public FB ()
		{
		}
		
		public static DialogType dialogType = DialogType.RequestDialog;
		
		public static void Init(Action completeAction) 
		{
		}
		
		public static void Login(string permissions, Action<int> completedLoginAction)
		{
		}
		
		public static bool IsLoggedIn()
		{
			return false;	
		}
		
		public static void Logout()
		{
		}
		
		public static string GetCurrentUserId()
		{
			return string.Empty;
		}
		
		public static string GetCachedMeResponse()
		{
			return string.Empty;
		}
		
		public static string GetAccessToken()
		{
			return string.Empty;
		}
		
		public static void Feed(string toId="", string link="", string linkName="", string linkCaption="", string linkDescription="", string picture="", Action<int, object> callback = null)
		{
		}
		
		public static void AppRequest(string message, 
									   string[] toId = null, 
									   List<object> filters = null,
									   string[] excludeIds = null,
									   int? maxRecipients = null,
									   string data = "", 
									   string title = "", 
									   Action<int, object> callback = null)
		{
		}
		
		public static void API(string query, int method, Action<int, object> callback = null, Dictionary<string, string> formData = null) 
		{
		}
	}
}
