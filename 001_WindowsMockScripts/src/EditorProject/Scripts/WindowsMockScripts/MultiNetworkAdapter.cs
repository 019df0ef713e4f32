/*
 * Ad adapter whose overrides each write a debug line and then defer to INetworkAdapter, except
 * GetAdvertHeight, which returns 0 itself. Initialize calls the base with no arguments, so the
 * given keys are dropped, and Debug.WriteLine output appears only where DEBUG is defined.
 */
using System.Diagnostics;

namespace TorriRo.WindowsPlugin
{
	public class MultiNetworkAdapter : INetworkAdapter
	{
		#region implemented abstract members of TorriRo.WindowsPlugin.INetworkAdapter
  		public override void Initialize(string pubCenterAdUnitKey="",string appId="",string adMobKey="") 
		{
			Debug.WriteLine("MultiNetworkAdapter: Initialize() - MOCK LIBRARY");
			base.Initialize();
		}
		public override void ShowAdvert ()
		{
			Debug.WriteLine("MultiNetworkAdapter: ShowAdvert() - MOCK LIBRARY");
			base.ShowAdvert ();
		}
		public override void HideAdvert ()
		{
			Debug.WriteLine("MultiNetworkAdapter: HideAdvert() - MOCK LIBRARY");
			base.HideAdvert ();
		}
		public override int GetAdvertHeight ()
		{
			Debug.WriteLine("MultiNetworkAdapter: GetAdvertHeight() - MOCK LIBRARY");
			return 0;
		}
		#endregion
	}
}
