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
