/*
 * Interstitial whose methods do nothing; IsReady returns false, and nothing here raises
 * WillPresentScreen or WillDismiss.
 */
using System;

namespace TorriRo.WindowsPlugin
{
	public class AdmobInterstitial
	{
		public void CreateWithUnitID(string adUnitID)
		{
		}
		
  		public System.Action WillPresentScreen;
  		public System.Action WillDismiss;
		public void Show()
		{
		}
		public void Cache()
		{
		}
		public bool IsReady()
		{
			return false;	
		}
		public void CancelAutoShow()
		{
			
		}
		public AdmobInterstitial ()
		{
		}
	}
}
