/*
 * Dialog kinds; RequestDialog is the only member and the starting value of FB.dialogType.
 */
namespace TorriRo.WindowsPlugin
{
	public enum DialogType
	{
		RequestDialog
	}
}
