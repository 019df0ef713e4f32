using UnityEngine;
using TorriRo.WindowsPlugin;

namespace TorriRo
{
	// Local and push notifications, on TorriRo.WindowsPlugin.Notifications. The push token is this device's id once registered.
	public class AVNotificationManager
	{
		static bool registered;

		public static void Prepare()
		{
			TorriRo.WindowsPlugin.Utility.DebugLog("AVNotificationManager", "Prepare");
		}

		public static void RegisterPushNotifications()
		{
			registered = true;
		}

		public static void UnregisterPushNotifications()
		{
			registered = false;
		}

		public static bool IsRegistered()
		{
			return registered;
		}

		public static string GetDeviceToken()
		{
			return registered ? "wp-" + SystemInfo.deviceUniqueIdentifier : string.Empty;
		}

		public static void RegisterLocalNotifications()
		{
			TorriRo.WindowsPlugin.Utility.DebugLog("AVNotificationManager", "RegisterLocalNotifications");
		}

		// The badge number is not shown on this platform.
		public static void ScheduleLocalNotification(string title, string message, long delaySeconds, int badge)
		{
			Notifications.ScheduleLocalNotification(title, message, delaySeconds);
		}

		public static void ClearAllLocalNotifications()
		{
			TorriRo.WindowsPlugin.Utility.DebugLog("AVNotificationManager", "ClearAllLocalNotifications");
		}
	}
}
