using System;

namespace TorriRo
{
	// Unix time stamps (seconds since 1970-01-01 UTC) to and from local DateTime.
	public class AVDateTime
	{
		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static double DateTimeToUnixTimeStamp(DateTime dateTime)
		{
			return (dateTime.ToUniversalTime() - Epoch).TotalSeconds;
		}

		public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
		{
			return Epoch.AddSeconds(unixTimeStamp).ToLocalTime();
		}
	}
}
