using System.Linq;
using TorriRo;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The level tutorials (Resources/Story/Tutorials.txt), played from the start of a level as the pre-level panel starts it.
	[Collection("Engine")]
	public class TutorialTests : GameTest
	{
		[Fact]
		public void LevelOneTutorialAllowsOnlyItsSwapAndFinishesOnIt()
		{
			Player.Boot();
			StartAsNewGuest();
			GridManager grid = Singleton<GridManager>.Instance;
			Assert.Equal(1, grid.CurrentLevel);
			Assert.True(Singleton<StoryManager>.Instance.hasActiveStory);
			Assert.StartsWith("Swap two shells", Speech());
			Assert.NotNull(GameObject.Find("TutorialFinger(Clone)"));

			// Another swap of the same shell, which would match too, is refused: nothing moves
			PieceObject shell = grid.GetPieceForCoordinates(3, 3);
			grid.PerformActionOnPiece(new GridPosition(3, 3), PieceObject.eMoveDirection.Up);
			EngineHost.RunSeconds(2f);
			Assert.Same(shell, grid.GetPieceForCoordinates(3, 3));
			Assert.Equal(0, grid.NumberOfMovesMade);
			Assert.True(grid.TutorialIsActive);

			// The wanted swap (3,3) to the right is made, then the tutorial is over and seen
			grid.PerformActionOnPiece(new GridPosition(3, 3), PieceObject.eMoveDirection.Right);
			Assert.True(grid.TutorialHonouredSpecificMove);
			Assert.Null(Speech());
			EngineHost.RunSeconds(4f);
			Assert.Equal(1, grid.NumberOfMovesMade);
			Assert.False(Singleton<StoryManager>.Instance.hasActiveStory);
			Assert.False(grid.TutorialIsActive);
			Assert.Null(GameObject.Find("TutorialFinger(Clone)"));
			Assert.True(Singleton<GameData>.Instance.HasSeenStoryAlready(1, true));
			NoErrors();
		}

		[Fact]
		public void SeenTutorialDoesNotComeBackNextTimeTheLevelIsPlayed()
		{
			Player.Boot();
			StartAsNewGuest();
			Singleton<GridManager>.Instance.PerformActionOnPiece(new GridPosition(3, 3), PieceObject.eMoveDirection.Right);
			EngineHost.RunSeconds(4f);
			EngineHost.Quit();

			// The next run of the game, level 1 again: no tutorial, every move is allowed
			EngineHost.Reset();
			Player.Boot();
			StartAsNewGuest();
			Assert.Equal(1, Singleton<GridManager>.Instance.CurrentLevel);
			Assert.False(Singleton<StoryManager>.Instance.hasActiveStory);
			Assert.False(Singleton<GridManager>.Instance.TutorialIsActive);
			Assert.Null(Speech());
			NoErrors();
		}

		[Fact]
		public void BoosterTutorialActivatesItsBoosterForFree()
		{
			Player.Boot();
			for (int level = 1; level < 7; level++)
			{
				Singleton<GameData>.Instance.AddHighScore(level, 1000);
			}
			int shovels = Singleton<GameData>.Instance.GetInLevelBooster(eInLevelBoostType.RemoveSingleShell);
			StartLevel(7);
			GridManager grid = Singleton<GridManager>.Instance;
			Assert.True(Singleton<StoryManager>.Instance.hasActiveStory);
			Assert.StartsWith("Here is your shovel", Speech());
			Assert.Equal(eInLevelBoostType.RemoveSingleShell, grid.activeBoost);
			Assert.True(grid.boostButton.TutorialShown);

			// The shovel digs out the tutorial's shell (as a tap on it does), then the tutorial is over
			Assert.True(grid.CheckForAndActivateBoost(grid.GetPieceForCoordinates(3, 2)));
			EngineHost.RunSeconds(4f);
			Assert.Equal(eInLevelBoostType.None, grid.activeBoost);
			Assert.False(Singleton<StoryManager>.Instance.hasActiveStory);
			Assert.False(grid.TutorialIsActive);
			Assert.Equal(shovels, Singleton<GameData>.Instance.GetInLevelBooster(eInLevelBoostType.RemoveSingleShell));
			NoErrors();
		}

		// A player who has not played yet taps "play as guest" on the title screen: level 1 starts at once
		static void StartAsNewGuest()
		{
			tk2dUIItem item = Find("FrontGuestLogin").GetComponent<AVtk2dButton>().UIItem;
			item.Press();
			EngineHost.Frame();
			item.Release();
			EngineHost.RunSeconds(10f);
		}

		// The speech on the screen, or null
		static string Speech()
		{
			GameObject speech = EngineHost.AllObjects.FirstOrDefault(go => go.activeInHierarchy && go.name.StartsWith("Speech"));
			return speech != null ? speech.GetComponent<tk2dTextMesh>().text : null;
		}
	}
}
