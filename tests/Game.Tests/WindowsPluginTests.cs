using System;
using TorriRo.WindowsPlugin;
using Xunit;

namespace Game.Tests
{
	public class WindowsPluginTests
	{
		[Fact]
		public void AdvertFactoryGivesEachVendorsAdapterAndPubCenterByDefault()
		{
			Assert.IsType<PubCenterAdapter>(AVAdvertFactory.CreateAdvertAdapter(AVAdvertFactory.AdVendor.PubCenter));
			Assert.IsType<AdmobAdapter>(AVAdvertFactory.CreateAdvertAdapter(AVAdvertFactory.AdVendor.Admob));
			Assert.IsType<MultiNetworkAdapter>(AVAdvertFactory.CreateAdvertAdapter(AVAdvertFactory.AdVendor.MultiNetwork));
			Assert.IsType<PubCenterAdapter>(AVAdvertFactory.CreateAdvertAdapter((AVAdvertFactory.AdVendor)42));
		}

		[Fact]
		public void DeviceSettingsStoreTheValueRaiseTheirEventAndDispatchSettingsRequests()
		{
			float heard = -1;
			int requested = 0;
			DeviceSettings.OnSoundVolumeChanged = v => heard = v;
			DeviceSettings.OnSettingsRequested = () => requested++;
			DeviceSettings.SetSoundVolume(0.25f);
			DeviceSettings.RequestSettings();
			Assert.Equal(0.25f, DeviceSettings.SoundVolume);
			Assert.Equal(0.25f, heard);
			Assert.Equal(1, requested);
		}

		[Fact]
		public void NextSaturdayIsASaturdayNotBeforeToday()
		{
			DateTime saturday = Notifications.NextSaturday();
			Assert.Equal(DayOfWeek.Saturday, saturday.DayOfWeek);
			Assert.True(saturday.Date >= DateTime.Now.Date && (saturday.Date - DateTime.Now.Date).TotalDays < 7);
		}

		[Fact]
		public void PurchaseRequestAnswersUnpaid()
		{
			string failed = null, paid = null;
			AVWP8InAppPurchase.Instance.OnInAppPurchaseFailed = id => failed = id;
			AVWP8InAppPurchase.Instance.OnInAppPurchaseSuccess = id => paid = id;
			AVWP8InAppPurchase.Instance.RequestPurchase("coins_1");
			Assert.Equal("coins_1", failed);
			Assert.Null(paid);
		}
	}
}
