/*
 * Ad adapter whose four overrides each call the INetworkAdapter base; Initialize drops its keys,
 * and the height comes from the base, which returns 0.
 */
namespace TorriRo.WindowsPlugin
{
	public class AdmobAdapter : INetworkAdapter
	{
		#region implemented abstract members of TorriRo.WindowsPlugin.INetworkAdapter
		
  		public override void Initialize(string adUnitKey="",string appId="",string notUsedKey="") 
		{
			base.Initialize();
		}
		public override void ShowAdvert ()
		{
			base.ShowAdvert ();
		}
		public override void HideAdvert ()
		{
			base.HideAdvert ();
		}
		public override int GetAdvertHeight ()
		{
			return base.GetAdvertHeight ();
		}
		#endregion

	}
}
