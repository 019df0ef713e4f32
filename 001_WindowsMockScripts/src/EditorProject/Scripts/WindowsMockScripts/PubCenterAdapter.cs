/*
 * Ad adapter that logs each call through Debug.WriteLine, which is compiled out unless DEBUG is
 * defined, and then defers to the INetworkAdapter base.
 */
using System.Diagnostics;
namespace TorriRo.WindowsPlugin
{
	public class PubCenterAdapter : INetworkAdapter
	{
		#region implemented abstract members of TorriRo.WindowsPlugin.INetworkAdapter
		
  		public override void Initialize(string adUnitKey="",string appId="",string notUsedKey="") 
		{
			Debug.WriteLine("PubCenterAdapter: Initialize() - MOCK LIBRARY");
			base.Initialize();
		}
		public override void ShowAdvert ()
		{
			Debug.WriteLine("PubCenterAdapter: ShowAdvert() - MOCK LIBRARY");
			base.ShowAdvert ();
		}
		public override void HideAdvert ()
		{
			Debug.WriteLine("PubCenterAdapter: HideAdvert() - MOCK LIBRARY");
			base.HideAdvert ();
		}
		public override int GetAdvertHeight ()
		{
			Debug.WriteLine("PubCenterAdapter: GetAdvertHeight() - MOCK LIBRARY");
			// Returns 0 without calling the base, which also returns 0.
			return 0;
		}
		#endregion

	}
}
