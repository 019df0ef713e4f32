/*
 * Notification calls that either log their name or do nothing, plus a helper that finds the next
 * Saturday.
 */
using System;

namespace TorriRo.WindowsPlugin
{
	public class Notifications
	{
		public Notifications ()
		{
		}
		
		public static void ScheduleLocalNotification(string title, string message, long delaySeconds)
		{
			Utility.DebugLog("EditorLib", "Notifications.ScheduleLocalNotification");
		}
		

		
		public static void SetNotificationDate(DateTime dateTo, string imageURL)
		{
		}
		
		public static void SetNotificationCoins(string imageURL)
		{
		}
		
		public static void SetNotificationScheduled()
		{
		}
		
		public static DateTime NextSaturday() 
		{
			var d = DateTime.Now;
			// Steps forward one day at a time, so on a Saturday the current moment comes back
			// unchanged, and the time of day is kept in every case.
			while (d.DayOfWeek != DayOfWeek.Saturday)
				d = d.AddDays(1);
			return d;
		}
	}
}
