/*
 * Outcome codes; FB casts them to int for its callbacks, so 0 means success and 1 means failure.
 */
namespace TorriRo.WindowsPlugin
{
	public enum RequestResponse
	{
		Success = 0,
		Failed  = 1,
		Cancelled = 2
	}
}
