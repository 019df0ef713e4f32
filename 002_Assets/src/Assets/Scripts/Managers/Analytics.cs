using TorriRo;
using TorriRo.WindowsPlugin;

// The game's analytics events, sent to Flurry (TorriRo.WindowsPlugin.AVFlurryWindowsPhone) as an event name with parameter name/value pairs.
public class Analytics : Singleton<Analytics>
{
	public void RecordLevelAttempt(int levelNumber)
	{
		Log("LevelAttempt", "Level", levelNumber.ToString());
	}

	public void RecordLevelCompleted(int levelNumber)
	{
		Log("LevelCompleted", "Level", levelNumber.ToString());
	}

	public void RecordLevelFailed(int levelNumber)
	{
		Log("LevelFailed", "Level", levelNumber.ToString());
	}

	public void RecordLevelAborted(int levelNumber)
	{
		Log("LevelAborted", "Level", levelNumber.ToString());
	}

	public void RecordBoosterPurchased(eInLevelBoostType boostType, int levelNumber)
	{
		Log("BoosterPurchased", "Booster", boostType.ToString(), "Level", levelNumber.ToString());
	}

	public void RecordBoosterUsed(eInLevelBoostType boostType, int levelNumber)
	{
		Log("BoosterUsed", "Booster", boostType.ToString(), "Level", levelNumber.ToString());
	}

	public void RecordPreLevelBoosterPurchased(ePreLevelBoostType boostType, int levelNumber)
	{
		Log("PreLevelBoosterPurchased", "Booster", boostType.ToString(), "Level", levelNumber.ToString());
	}

	public void RecordPreLevelBoosterUsed(ePreLevelBoostType boostType, int levelNumber)
	{
		Log("PreLevelBoosterUsed", "Booster", boostType.ToString(), "Level", levelNumber.ToString());
	}

	public void RecordMovesPurchased(int levelNumber, bool gameModeIsMoves)
	{
		Log("MovesPurchased", "Level", levelNumber.ToString(), "IsMovesLevel", gameModeIsMoves.ToString());
	}

	public void RecordMovesPurchasedAtEndOfLevel(int levelNumber, bool gameModeIsMoves)
	{
		Log("MovesPurchasedAtEndOfLevel", "Level", levelNumber.ToString(), "IsMovesLevel", gameModeIsMoves.ToString());
	}

	public void RecordLivesPurchased()
	{
		Log("LivesPurchased");
	}

	public void RecordGoldBought(string currentMenu, int position, int levelNumber, int amount)
	{
		Log("GoldBought", "Menu", currentMenu, "Position", position.ToString(), "Level", levelNumber.ToString(), "Amount", amount.ToString());
	}

	public void RecordPaywallMethod(string levelProgress, string method)
	{
		Log("PaywallMethod", "LevelProgress", levelProgress, "Method", method);
	}

	public void RecordFacebookLoginAttempt(string source)
	{
		Log("FacebookLoginAttempt", "Source", source);
	}

	public void RecordFacebookLogin(string source)
	{
		Log("FacebookLogin", "Source", source);
	}

	public void RecordFacebookLogout(string source)
	{
		Log("FacebookLogout", "Source", source);
	}

	void Log(string eventName, params string[] parameters)
	{
		AVFlurryWindowsPhone.LogEvent(eventName, parameters);
	}
}
