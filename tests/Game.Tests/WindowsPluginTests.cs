using System;
using TorriRo.WindowsPlugin;
using Xunit;

namespace Game.Tests
{
	// The part-001 library's example: the date of the next Saturday
	public class WindowsPluginTests
	{
		[Fact]
		public void NextSaturdayIsASaturdayNotBeforeToday()
		{
			DateTime saturday = Notifications.NextSaturday();
			Assert.Equal(DayOfWeek.Saturday, saturday.DayOfWeek);
			Assert.True(saturday.Date >= DateTime.Now.Date && (saturday.Date - DateTime.Now.Date).TotalDays < 7);
		}
	}
}
