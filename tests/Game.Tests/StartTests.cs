using TorriRo;
using Xunit;

namespace Game.Tests
{
	// The game starts and plays as a user runs it, through the Player's boot and typed commands.
	[Collection("Engine")]
	public class StartTests : GameTest
	{
		[Fact]
		public void BootReachesTheTitleScreenAndAGuestsFirstPlayStartsLevelOneForALife()
		{
			UnityEngine.Random.InitState(7);
			Player.Boot();
			Assert.IsType<MenuTitle>(MenuManager.Instance.GetCurrentMenu());

			int lives = Singleton<LivesHandler>.Instance.Lives;
			Do("tap FrontGuestLogin", "wait 8");
			Assert.IsType<MenuLevelHud>(MenuManager.Instance.GetCurrentMenu());
			Assert.Equal(1, Singleton<GridManager>.Instance.CurrentLevel);
			Assert.Equal(lives - 1, Singleton<LivesHandler>.Instance.Lives);
			NoErrors();
		}
	}
}
