namespace TorriRo
{
	// The button the player chose: OK for AVMsgBoxType.OK, YES or NO for YES_NO, CUSTOM_BUTTON_ONE or TWO for ShowCustomTwoButton.
	public enum AVMsgBoxResponse
	{
		OK,
		YES,
		NO,
		CUSTOM_BUTTON_ONE,
		CUSTOM_BUTTON_TWO
	}
}
