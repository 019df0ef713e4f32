/*
 * Holds one request item as three public string fields, which nothing here fills in.
 */
namespace TorriRo.WindowsPlugin
{
	public class AVFacebookRequestItem
	{
		public AVFacebookRequestItem ()
		{
		}
		

		
		public string fromUserId;
		public string requestId;
		public string data;
		
	}
}
