using System;
namespace TorriRo.WindowsPlugin
{
	/// <summary>
	/// A concrete class despite the name: its virtual members do nothing and its actions are never
	/// raised, so overriding any one is optional.
	/// </summary>
	public class INetworkAdapter
	{
		public INetworkAdapter ()
		{
		}
		
		// Initialize
  		public System.Action WillPresentScreen;
  		public System.Action WillDismiss;
  		public System.Action ErrorOccurred;	
		public System.Action LoadedNewAdvert;
		public virtual void Initialize(string pubCenterAdUnitKey="",string appId="",string adMobKey="")
		{
		}
		
		// Show or hide the advert 
		public virtual void ShowAdvert()
		{
		}
		public virtual void HideAdvert()
		{
		}
		
		// Retrieve the height of the currently shown add
		public virtual int GetAdvertHeight()
		{
			return 0;
		}
		
		public void SetBannerConfiguration(int config)
		{}
	}
}
