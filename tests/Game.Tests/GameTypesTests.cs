using TorriRo;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A level file (Data/HazardsLevel.txt) loaded into the grid as a level starts it: its cells, spawners, hazards and pieces.
	[Collection("Engine")]
	public class GameTypesTests : GameTest
	{
		// Data/HazardsLevel.txt, copied to Resources/Level Data/UnitTests/ beside the tests
		const string HazardsLevel = GameConstants.Levels.TestLevelDataDirectory + "HazardsLevel";

		// Needs the LevelManager prefab (Resources/Prefabs/LevelManagers/LevelManager) and the prefabs it points at
		[Fact]
		public void LevelFileLoadsIntoTheGridWithItsCellsSpawnersAndHazards()
		{
			new GameObject("ScoreManager").AddComponent<ScoreManager>();
			UnityEngine.Object.Instantiate(Resources.Load(GameConstants.ResourcePaths.LevelManager));
			EngineHost.Frame();

			// As GridManager.LoadAndPlayLevel does
			LevelDataStruct level = GridSaving.LoadLevel(HazardsLevel, false);
			GridManager grid = Singleton<GridManager>.Instance;
			grid.LoadLevelFromData(level, level.fixedColors);
			EngineHost.Frame();

			Assert.Equal(3, grid.GridWidth);
			Assert.Equal(3, grid.GridHeight);
			Assert.False(grid.GetCellForCoordinates(1, 1).CellIsEnabled());
			Assert.True(grid.GetCellForCoordinates(0, 1).CellIsEnabled());

			Transform spawners = grid.transform.Find("Piece Spawners");
			Assert.Equal(3, spawners.childCount);
			Assert.True(spawners.GetChild(0).GetComponent<PieceSpawner>().SpawnerEnabled);
			Assert.False(spawners.GetChild(1).GetComponent<PieceSpawner>().SpawnerEnabled);
			Assert.True(spawners.GetChild(2).GetComponent<PieceSpawner>().SpawnerEnabled);

			Cell corner = grid.GetCellForCoordinates(0, 0);
			Assert.Equal(1, corner.AmountOfRearHazard());
			Assert.True(corner.HasRightDriftWood());
			Assert.Equal(2, grid.GetCellForCoordinates(2, 0).AmountOfFrontHazard());
			Assert.True(grid.GetCellForCoordinates(1, 1).HasBottomDriftWood());

			Assert.Equal(PieceObject.ePieceType.Blue, grid.GetPieceForCoordinates(1, 0).PieceType);
			PieceObject stones = grid.GetPieceForCoordinates(0, 0);
			Assert.True(stones.isStackableHazard);
			Assert.Equal(2, stones.RemainingInStack);
			PieceObject marshmallow = grid.GetPieceForCoordinates(2, 1);
			Assert.True(marshmallow.isMarshmallow);
			Assert.Equal(eCollectableTypes.MarshmallowPink, marshmallow.collectableType);
		}

		// The random fill rerolls a shell that would complete a row and a column away from both their colours, in either order
		[Fact]
		public void AShellRerolledAwayFromTwoColoursGetsNeither()
		{
			PieceObject piece = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Pieces/PiecePrefab"))).GetComponent<PieceObject>();
			for (int i = 0; i < 50; i++)
			{
				piece.RandomizeType(PieceObject.ePieceType.Green, PieceObject.ePieceType.Blue, 5);
				Assert.True(piece.PieceType != PieceObject.ePieceType.Green && piece.PieceType != PieceObject.ePieceType.Blue, piece.PieceType.ToString());
			}
		}
	}
}
