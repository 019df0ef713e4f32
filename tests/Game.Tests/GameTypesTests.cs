using System;
using System.IO;
using SimpleJSON;
using TorriRo;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game's own types: level data enums, the grid loaded from a level file, inbox messages, sound settings.
	[Collection("Engine")]
	public class GameTypesTests
	{
		// Data/HazardsLevel.txt, copied to Resources/Level Data/UnitTests/ beside the tests
		const string HazardsLevel = GameConstants.Levels.TestLevelDataDirectory + "HazardsLevel";

		static void FreshEngine()
		{
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "GameTypesTests-" + Guid.NewGuid().ToString("N"));
			EngineHost.Reset();
		}

		[Fact]
		public void LevelFileGivesCombinedStaticHazardsAndPieceHazardsByName()
		{
			FreshEngine();
			LevelDataStruct level = GridSaving.LoadLevel(HazardsLevel, false);

			Assert.Equal(3, level.GridWidth);
			Assert.Equal(new[] { true, false, true }, level.SpawnersEnabled);
			Assert.Equal(StaticHazards.SingleBackHazard | StaticHazards.DriftwoodRightHazard, level.HazardData[0]);
			Assert.Equal(StaticHazards.DoubleFrontHazard, level.HazardData[2]);
			Assert.Equal(StaticHazards.DriftwoodBottomHazard, level.HazardData[4]);
			Assert.Equal(PieceHazards.StackedHazard2, level.PieceHazardData[0]);
			Assert.Equal(PieceHazards.MarshmallowPink, level.PieceHazardData[5]);
			Assert.Equal(eGameEndCondition.Moves, level.winConditions.EndCondition);
			Assert.Equal(eGameModes.None, level.winConditions.GameMode);
			Assert.Equal(4, level.NumberOfColorsEnabled);
			Assert.True(level.fixedColors);
			Assert.Equal(20, level.winConditions.Moves.NumberOfMoves);
			Assert.Equal(2000, level.winConditions.TargetScores.TwoStars);
			Assert.Equal(3500, level.winConditions.TargetScores.ScoreBarLimit);
		}

		// Needs the LevelManager prefab (Resources/Prefabs/LevelManagers/LevelManager) and the prefabs it points at
		[Fact]
		public void LevelFileLoadsIntoTheGridWithItsCellsSpawnersAndHazards()
		{
			FreshEngine();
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

		[Fact]
		public void UserAidMessageReadsAServerInboxMessage()
		{
			FreshEngine();
			UserAidMessage request = new UserAidMessage(JSON.Parse("{\"mId\":\"7\",\"fId\":\"1001\",\"c\":\"hr\",\"t\":\"1500000000\",\"l\":\"1\"}"));
			UserAidMessage sent = new UserAidMessage(JSON.Parse("{\"mId\":\"8\",\"fId\":\"1002\",\"c\":\"hs\"}"));

			Assert.Equal("7", request.MessageId);
			Assert.Equal("1001", request.FromUserId);
			Assert.Equal(UserAidMessage.AidType.AidRequest, request.Type);
			Assert.Equal(UserAidMessage.AidType.AidSent, sent.Type);
		}

		[Fact]
		public void SoundControllerKeepsItsMuteSettingsAcrossAFreshLoad()
		{
			FreshEngine();
			string saveFolder = Application.persistentDataPath;
			SoundController sound = new GameObject("SoundController").AddComponent<SoundController>();
			Assert.False(sound.musicIsMuted);
			sound.musicIsMuted = true;
			sound.sfxIsMuted = false;

			EngineHost.Reset();
			Application.persistentDataPath = saveFolder;
			SoundController reloaded = new GameObject("SoundController").AddComponent<SoundController>();

			Assert.True(reloaded.musicIsMuted);
			Assert.False(reloaded.sfxIsMuted);
		}

		[Fact]
		public void ScoreComboAndPieceLandingSoundsFallOnTheirClips()
		{
			Assert.Equal(SoundController.ClipName.Combo12, SoundController.ClipName.Combo1 + 11);
			Assert.Equal(SoundController.ClipName.ShellPop1, (SoundController.ClipName)23);
			Assert.Equal(SoundController.ClipName.ShellPop4, SoundController.ClipName.ShellPop1 + 3);
		}

		[Fact]
		public void MenuEnumsFollowTheirPrefabLists()
		{
			Assert.Equal(GameConstants.ResourcePaths.MenuScreens.Length, Enum.GetValues(typeof(eMenus)).Length);
			Assert.Equal(GameConstants.ResourcePaths.SubMenuScreens.Length, Enum.GetValues(typeof(eSubMenus)).Length);
			Assert.EndsWith("/IAPPanel", GameConstants.ResourcePaths.SubMenuScreens[(int)eSubMenus.MapBuyPremiumCurrencyMenu]);
			Assert.EndsWith("/InviteFriendsPanelDoubleList", GameConstants.ResourcePaths.SubMenuScreens[(int)eSubMenus.MapInviteFriendsMenu]);
			Assert.EndsWith("/HouseAdPanel", GameConstants.ResourcePaths.SubMenuScreens[(int)eSubMenus.HouseAdPanel]);
			Assert.Equal(eCollectableTypes.ShellPurple, (eCollectableTypes)(8 + (int)PieceObject.ePieceType.Purple));
		}
	}
}
