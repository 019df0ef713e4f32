using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using TorriRo;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The in-level editor, opened from the level's settings panel and driven as the Player drives it:
	// buttons tapped where they are, cells tapped with the mouse, numbers typed on the keyboard.
	[Collection("Engine")]
	public class LevelEditorTests : GameTest
	{
		// Save writes the editor's level file, Load reads it back; each test puts the shipped one back afterwards.
		static readonly string LevelFile = Path.Combine(EngineHost.ResourcesPath, "Level Data", "Level000.txt");
		readonly string shipped = File.ReadAllText(LevelFile);

		public override void Dispose()
		{
			base.Dispose();
			File.WriteAllText(LevelFile, shipped);
		}

		GridManager Grid { get { return Singleton<GridManager>.Instance; } }

		[Fact]
		public void SaveThenLoadKeepsTheGridItsHazardsSpawnersAndEveryWinCondition()
		{
			// holes, specials, stones, crab, mine, chest, coconut, sand, front hazards, driftwood, a whirlpool, a closed spawner,
			// a timed tug-of-war with every spawn chance set
			string level = OpenEditor("EditorLevel");
			File.WriteAllText(LevelFile, "");

			Tap("SaveLevelButton");
			Assert.Equal(level, File.ReadAllText(LevelFile));

			Tap("ClearGridButton");
			Tap("LoadLevelButton");
			Assert.False(Grid.GetCellForCoordinates(1, 1).CellIsEnabled());
			Assert.True(Grid.GetPieceForCoordinates(2, 0).isStackableHazard);
			Assert.Equal(2, Grid.GetCellForCoordinates(3, 0).AmountOfFrontHazard());
			Assert.Equal(0.25f, Grid.GetComponent<LevelCompleteCheck>().winConditions.Options.mineChance);
			Tap("SaveLevelButton");
			Assert.Equal(level, File.ReadAllText(LevelFile));
			NoErrors();
		}

		[Fact]
		public void CreateGridMakesAGridOfTheChosenSizeAndClearGridRemovesIt()
		{
			string level = OpenEditor("EditorPlainLevel");
			Tap("IncreaseGridWidthBtn");
			Tap("DecreaseGridHeightBtn");
			Tap("DecreaseGridHeightBtn");
			Assert.Equal("6", Text("GridWidthLabel"));
			Assert.Equal("3", Text("GridHeightLabel"));
			Assert.Equal(25, Cells().Length);

			Tap("CreateGridButton");
			Assert.Equal(18, Cells().Count(c => c.CellIsEnabled()));
			Assert.Equal(18, UnityEngine.Object.FindObjectsOfType<PieceObject>().Count(p => p.isBasic));
			Assert.Equal(6, UnityEngine.Object.FindObjectsOfType<PieceSpawner>().Length);

			Tap("ClearGridButton");
			EngineHost.RunSeconds(7f);  // past the hint delay: the empty board keeps running
			Assert.Empty(Cells());
			Tap("SaveLevelButton");
			Assert.Equal(level, File.ReadAllText(LevelFile));
			NoErrors();
		}

		[Fact]
		public void ANewGridWhileTheOldBoardsHintIsPendingGetsNoHintFromIt()
		{
			OpenEditor("EditorPlainLevel");
			for (int i = 0; i < 3; i++)
			{
				Tap("DecreaseGridWidthBtn");
				Tap("DecreaseGridHeightBtn");
			}
			Tap("CreateGridButton");
			EngineHost.RunSeconds(7f);
			NoErrors();
		}

		[Fact]
		public void TappingACellWhileCellsAreEditableDisablesOrEnablesItWithItsPiece()
		{
			OpenEditor("EditorPlainLevel");
			TapCell(4, 4);
			Assert.True(Grid.GetCellForCoordinates(4, 4).CellIsEnabled());

			Tap("ToggleCellEditButton");
			TapCell(4, 4);
			Assert.False(Grid.GetCellForCoordinates(4, 4).CellIsEnabled());
			Assert.Null(Grid.GetPieceForCoordinates(4, 4));
			TapCell(2, 3);
			TapCell(2, 3);
			Assert.True(Grid.GetCellForCoordinates(2, 3).CellIsEnabled());
			Assert.NotNull(Grid.GetPieceForCoordinates(2, 3));

			Tap("ToggleCellEditButton");
			Tap("SaveLevelButton");
			JSONNode saved = JSON.Parse(File.ReadAllText(LevelFile));
			Assert.Equal("x", saved["GridPieces"][4][4].Value);
			Assert.Equal(2, saved["GridPieces"].ToString().Split("\"x\"").Length);  // no other cell was hit, not even under the buttons
			NoErrors();
		}

		[Fact]
		public void TypedNumbersLandInTheWinConditionsAndTheLevelPlaysWithThemAfterSaveAndLoad()
		{
			OpenEditor("EditorPlainLevel");
			Tap("MovesAmountButton");
			Type(KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha7, KeyCode.Backspace, KeyCode.Return);
			Assert.Equal("12", Text("MovesAmountLabel"));
			Tap("TargetButtonOne");
			Type(KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha0, KeyCode.Alpha0, KeyCode.Return);
			Assert.Equal("4,500", Text("TargetLabelOne"));
			Assert.Equal(4500, Grid.GetComponent<LevelCompleteCheck>().winConditions.TargetScores.OneStar);
			Tap("MaxMinesButton");
			Type(KeyCode.Alpha1, KeyCode.Alpha0, KeyCode.Alpha0, KeyCode.Alpha0, KeyCode.Return);
			Assert.Equal("1,000", Text("MaxMinesLabel"));

			Tap("SaveLevelButton");
			Assert.Equal(12, Grid.GetComponent<LevelCompleteCheck>().winConditions.Moves.NumberOfMoves);
			Assert.Equal(1000, Grid.GetComponent<LevelCompleteCheck>().winConditions.Options.maxMines);
			Tap("LoadLevelButton");
			Tap("CloseButton");
			Assert.False(Grid.LevelEditorMode);
			Assert.Equal("Finish in 12 moves", Text("Text"));
			Tap("ContinueButton");
			EngineHost.RunSeconds(3f);
			Assert.Equal(12, Grid.GetComponent<LevelCompleteCheck>().winConditions.Moves.NumberOfMoves);
			Assert.Equal(4500, Grid.GetComponent<LevelCompleteCheck>().winConditions.TargetScores.OneStar);
			Assert.Equal("12", ((MenuLevelHud)MenuManager.Instance.GetCurrentMenu()).MoveCounter.GetComponentInChildren<tk2dTextMesh>().text);
			NoErrors();
		}

		[Fact]
		public void EachTapOnACollectionTypeButtonShowsTheTypeItNowSets()
		{
			OpenEditor("EditorPlainLevel");
			eCollectableTypes[] types = Grid.GetComponent<LevelCompleteCheck>().winConditions.Collection.ItemTypes;
			types[0] = eCollectableTypes.None;
			Tap("CollectTypeOne");
			Assert.Equal(eCollectableTypes.BottomCollectable1, types[0]);
			Assert.Equal("Icecream01", Find("CollectTypeSprOne").GetComponent<tk2dSprite>().CurrentSprite.name);
			Tap("CollectTypeOne");
			Assert.Equal("Icecream02", Find("CollectTypeSprOne").GetComponent<tk2dSprite>().CurrentSprite.name);
			NoErrors();
		}

		// Boots as the Player does, plays level 0 (here the test level Data/NAME.txt) as the pre-level panel starts a level,
		// then opens the editor from the level's settings panel. Returns the level file.
		string OpenEditor(string name)
		{
			string level = File.ReadAllText(Path.Combine(EngineHost.ResourcesPath, "Level Data", "UnitTests", name + ".txt")).Trim();
			File.WriteAllText(LevelFile, level);
			Player.Boot();
			StartLevel(0);

			Tap("SettingsButton");
			EngineHost.RunSeconds(1f);
			Tap("editorModeButton");
			Assert.True(Grid.LevelEditorMode);
			return level;
		}

		static Cell[] Cells()
		{
			return UnityEngine.Object.FindObjectsOfType<Cell>();
		}

		// As the Player taps: the finger goes down where the button is, tk2d presses it, the finger lifts, tk2d releases it.
		static void Tap(string name)
		{
			GameObject button = Find(name);
			tk2dUIItem item = button.GetComponent<AVtk2dButton>().UIItem;
			Touch(Camera.main.WorldToScreenPoint(button.transform.position), () => item.Press(), item.Release);
		}

		void TapCell(int x, int y)
		{
			Touch(Camera.main.WorldToScreenPoint(Grid.GetCellForCoordinates(x, y).transform.position), () => { }, () => { });
		}

		static void Touch(Vector3 at, Action press, Action release)
		{
			EngineHost.SetMouse(at, true);
			EngineHost.Frame();
			press();
			EngineHost.Frame();
			EngineHost.SetMouse(at, false);
			EngineHost.Frame();
			release();
			EngineHost.Frame();
		}

		// Two frames a key, as the Player's "key" runs: a key held two frames running is down only once.
		static void Type(params KeyCode[] keys)
		{
			foreach (KeyCode key in keys)
			{
				EngineHost.PressKey(key);
				EngineHost.Frame();
				EngineHost.Frame();
			}
		}
	}
}
