// Sends the player to the store page where the game can be rated.
public class RatingsManager
{
	public static void TakeUserToRateApp()
	{
		TorriRo.WindowsPlugin.Utility.OpenMarketplaceForReview();
	}
}
