using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorriRo;
using UnityEngine;
using Xunit;
using Kind = PieceObject.ePieceType;
using Line = PieceObject.eLineRemoverDirection;

namespace Game.Tests
{
	// The level screen's jobs (swaps and specials, hazards and modes, boosters, extra moves, pause, the bonus at the end,
	// won and failed levels, undo and redo) played as the Player plays them: a guest with progress in the prefs taps
	// the level on the map and Play, then swipes and taps the shells. The level file's board is first painted with a
	// pattern holding no match (PieceObject.SetPieceType), so each swipe does only what the test sets up.
	[Collection("Engine")]
	public class LevelPlayTests : GameTest
	{
		readonly TextWriter oldOut = Console.Out;
		static StringWriter console = new StringWriter();

		// The pattern uses five colours: purple, never in it, makes the matches a test sets up
		const Kind Pu = Kind.Purple;

		public LevelPlayTests()
		{
			console = new StringWriter();
			Console.SetOut(console);
			UnityEngine.Random.InitState(2);
		}

		public override void Dispose()
		{
			base.Dispose();
			Console.SetOut(oldOut);
		}

		#region Swap, match, specials

		[Fact]
		public void P6_SwipeOrTwoTapsSwapAMatchOfThreeClearsAndRefillsANoMatchSwapsBack()
		{
			Play(2);
			Paint();
			Set(Pu, 0, 1, 1, 1, 2, 2);
			PieceObject[] row = { P(0, 1), P(1, 1), P(2, 2) };
			Swipe(2, 2, "down");
			Do("wait 1");
			Assert.True(row.All(Gone));
			Assert.Equal(75, Score);
			Assert.Equal("21", Text("Moves/CounterText"));
			Do("wait 3");
			Assert.True(Cells().All(c => P(c.x, c.y) != null));

			// No match: the two shells go back, no move is used
			Paint();
			PieceObject left = P(3, 3), right = P(4, 3);
			Swipe(3, 3, "right");
			Do("wait 2");
			Assert.Same(left, P(3, 3));
			Assert.Same(right, P(4, 3));
			Assert.Equal("21", Text("Moves/CounterText"));

			// Two taps on neighbours swap them
			Set(Pu, 0, 1, 1, 1, 2, 2);
			Tap(2, 2);
			Tap(2, 1);
			Do("wait 1");
			Assert.Equal("20", Text("Moves/CounterText"));
			Assert.Equal(2, G.NumberOfMovesMade);
			NoErrors();
		}

		[Fact]
		public void P6_FourInALineMakesALineRemoverFiveAColourRemoverCrossingLinesABombAndCascadesMultiply()
		{
			Play(2);
			Assert.Equal(Line.Vertical, Swap(new[] { 0, 1, 1, 1, 3, 1 }, 2, 2, "down").direction);
			Assert.Equal(Line.Horizontal, Swap(new[] { 1, 0, 1, 1, 1, 3 }, 2, 2, "left").direction);
			Assert.True(Swap(new[] { 0, 1, 1, 1, 3, 1, 4, 1 }, 2, 2, "down").isColorRemover);
			Assert.True(Swap(new[] { 0, 1, 1, 1, 2, 0, 2, 2 }, 3, 1, "left").isBomb);

			// Column 0 clears, the blue falling into it makes a second match: its three shells score twice as much
			Do("wait 4");
			Paint();
			Set(Pu, 0, 0, 0, 1, 1, 2);
			Set(Kind.Blue, 1, 0, 2, 0, 0, 3);
			Swipe(1, 2, "left");
			Do("wait 3");
			Assert.Equal(new[] { "75", "150" }, EngineHost.AllObjects.Where(o => o.name == "ScoreLabel(Clone)").Select(o => o.GetComponent<tk2dTextMesh>().text).Take(2).ToArray());
			NoErrors();
		}

		[Fact]
		public void P6_EachSpecialInAMatchClearsWhatTheCodeSays()
		{
			Play(2);
			// A horizontal line remover clears its row, a vertical one its column, a bomb the 3x3 around it
			Fires(1, 2, Across, () => Region(0, 2, 6, 2));
			Fires(1, 2, Down, () => Region(1, 0, 1, 6));
			Fires(2, 2, Bomb, () => Region(1, 1, 3, 3));

			// A colour remover swapped with a shell clears that colour
			Paint();
			Rainbow(P(2, 2));
			Do("wait 1");
			PieceObject[] greens = OfColour(Kind.Green);
			Swipe(2, 2, "right");
			Do("wait 2");
			Assert.True(greens.All(Gone));
			NoErrors();
		}

		[Fact]
		public void P6_TwoSpecialsSwappedTogetherClearWhatTheCodeSays()
		{
			Play(2);
			// The swiped piece (2,2) lands on (3,2): bomb + bomb clears 5x5, line + line a cross, bomb + line three lines
			Combo(Bomb, Bomb, () => Region(1, 0, 5, 4));
			Combo(Across, Down, () => Region(0, 2, 6, 2).Concat(Region(3, 0, 3, 6)).ToArray());
			Combo(Bomb, Down, () => Region(2, 0, 4, 6));
			// Colour remover + line or bomb: every shell of the line's (bomb's) colour becomes one and fires
			Combo(Rainbow, Down, () => OfColour(Kind.Green));
			Combo(Rainbow, Bomb, () => OfColour(Kind.Green));
			// Two colour removers clear the board
			Combo(Rainbow, Rainbow, () => Region(0, 0, 6, 6));
			NoErrors();
		}

		[Fact]
		public void P6_AHintPulsesTwoShellsAfterHintDelayAndABoardWithNoMoveIsShuffled()
		{
			Play(2);
			Do("wait 4");
			Assert.Equal(2, Region(0, 0, 9, 9).Count(p => p.transform.localScale.x > 1.01f));

			// No move left: a swap that swaps back starts the hint, which finds none and shuffles the board
			Paint(false);
			Dictionary<PieceObject, string> before = Cells().ToDictionary(c => P(c.x, c.y), c => c.ToString());
			Swipe(3, 3, "right");
			Do("wait 3");
			Assert.Contains(before, b => b.Key.GridCoords.ToString() != b.Value);
			Assert.Equal(0, G.NumberOfMovesMade);
			NoErrors();
		}

		[Fact]
		public void P6_OutOfMovesAPlainLevelIsWonWithStar1AndAGoalLevelFailsWithItsGoalUnmetWhateverTheScore()
		{
			Play(2);  // Star1 1300
			Singleton<ScoreManager>.Instance.AddFixedValueToScore(1300);
			Check.AddMoveBonus(-21);
			Row(0, 1);
			Until(() => Panel() is LevelCompletePopup);

			Play(4);  // the sand on (2..4, 1..3) must go
			Singleton<ScoreManager>.Instance.AddFixedValueToScore(50000);
			Check.AddMoveBonus(-19);
			Row(0, 5);
			Until(() => Menu() is LevelFailedPopup);
			NoErrors();
		}

		#endregion

		#region Hazards and modes

		[Fact]
		public void P7_SandAndFrontHazardsLoseALayerToEachMatchOnThem()
		{
			Play(61);  // sand: two layers in rows 1-3, one in row 0
			int sand = G.AmountOfRearHazard;
			Row(2, 1);
			Assert.True(Sand(2, 1, 4, 1) <= 3 && G.AmountOfRearHazard <= sand - 3);
			Assert.True(Score >= 3075);  // three shells and three layers of sand (1000 each)
			Row(2, 1);
			Assert.Equal(0, Sand(2, 1, 4, 1));

			Play(10);  // front hazards: two layers at (0,1), one on row 0; the shell under it cannot be swiped
			PieceObject held = P(0, 1);
			Paint();
			Swipe(0, 1, "up");
			Do("wait 2");
			Assert.Same(held, P(0, 1));
			Set(Pu, 0, 1, 0, 2, 1, 3);
			Swipe(1, 3, "left");
			Do("wait 3");
			Assert.Same(held, P(0, 1));
			Assert.Equal(1, G.GetCellForCoordinates(0, 1).AmountOfFrontHazard());
			NoErrors();
		}

		[Fact]
		public void P7_PiecesFallPastHolesThroughPortalsButNotThroughDriftwood()
		{
			Play(19);  // row 4 is holes but (3,4); portals in at (1,5) and (5,5), out at (1,3) and (5,3)
			PieceObject overHole = P(0, 5), overPortal = P(1, 5);
			Paint();
			Set(Pu, 0, 0, 0, 1, 1, 2, 1, 0, 1, 1, 2, 2);
			Swipe(1, 2, "left");
			Do("wait 4");
			Assert.True(overHole.GridCoords.y < 4 && overHole.GridCoords.x == 0);
			Paint();
			Set(Pu, 1, 0, 1, 1, 2, 2);
			Swipe(2, 2, "left");
			Do("wait 4");
			Assert.True(overPortal.GridCoords.y < 4);
			Assert.Null(P(0, 4));

			Play(14);  // driftwood: right of (1,2), under (3,3)
			PieceObject right = P(2, 2), onWood = P(3, 3);
			Paint();
			Swipe(1, 2, "right");
			Do("wait 2");
			Assert.Same(right, P(2, 2));
			Row(2, 2);
			Assert.Same(onWood, P(3, 3));
			Assert.NotNull(P(3, 2));
			NoErrors();
		}

		[Fact]
		public void P7_WhirlpoolsTurnTheirBlockAndCurrentsCarryThePiecesEachTurn()
		{
			Play(17);  // a counter-clockwise whirlpool on the block (4..5, 1..2)
			Paint();
			PieceObject[] block = { P(4, 2), P(5, 2), P(5, 1), P(4, 1) };
			Row(0, 0);
			Assert.Equal(new[] { block[1], block[2], block[3], block[0] }, new[] { P(4, 2), P(5, 2), P(5, 1), P(4, 1) });

			Play(18);  // a loop: (2,2) right, (3,2) right, (4,2) up, (4,3) left, (3,3) left, (2,3) down
			Paint();
			PieceObject[] loop = { P(2, 2), P(3, 2), P(4, 2), P(4, 3), P(3, 3), P(2, 3) };
			Set(Pu, 0, 0, 0, 1, 1, 2);
			Swipe(1, 2, "left");
			Settle();
			Assert.Equal(new[] { loop[5], loop[0], loop[1], loop[2], loop[3], loop[4] }, new[] { P(2, 2), P(3, 2), P(4, 2), P(4, 3), P(3, 3), P(2, 3) });
			NoErrors();
		}

		[Fact]
		public void P7_StonesCoconutsChestsOysterPearlsAndTikiGiveWayToMatches()
		{
			Play(5);  // stones on row 0: two at (1,0), one at (2,0)
			PieceObject stone = P(2, 0);
			Row(0, 1);
			Assert.Equal(1, P(1, 0).RemainingInStack);
			Assert.True(Gone(stone));

			Play(16);  // a coconut at (3,2) breaks next to a match
			PieceObject coconut = P(3, 2);
			Row(2, 1);
			Assert.True(Gone(coconut));

			Play(21);  // a mystery chest at (3,2) opens next to a match and leaves what it held
			Row(2, 1);
			Assert.False(P(3, 2).isSpawningHazard);

			Play(22);  // an oyster pearl at (1,3)
			PieceObject pearl = P(1, 3);
			Row(0, 4);
			Assert.True(Gone(pearl));

			Play(24);  // a tiki at (1,2) cannot be moved, but goes in a match of its colour
			PieceObject tiki = P(1, 2);
			Paint();
			Swipe(1, 2, "up");
			Do("wait 2");
			Assert.Same(tiki, P(1, 2));
			Assert.Equal(0, G.NumberOfMovesMade);
			Set(tiki.PieceType, 2, 2, 3, 3);
			Swipe(3, 3, "down");
			Settle();
			Assert.True(Gone(tiki));
			NoErrors();
		}

		[Fact]
		public void P7_ABonfireLitByAMatchToastsTheMarshmallowAndIceCreamIsCollectedAtTheBottom()
		{
			Play(12);  // unlit bonfires under the marshmallows on row 1; collect 3 pink and 3 white
			PieceObject bonfire = P(3, 0), marshmallow = P(3, 1);
			Paint();
			Set(Pu, 4, 0, 4, 1, 5, 2);
			Swipe(5, 2, "left");
			Settle();
			Assert.True(bonfire.isLit);
			Assert.True(Gone(marshmallow));
			Assert.Equal("2", Text("Item2/label"));

			Play(9);  // ice-cream at (1,6): a line remover empties its column and it reaches the collectors
			Paint();
			Set(Pu, 1, 2, 2, 2, 3, 3);
			Down(P(1, 2));
			Do("wait 1");
			Swipe(3, 3, "down");
			Settle();
			Assert.Equal("1", Text("Item1/label"));
			Assert.True(Score > 5000);
			NoErrors();
		}

		[Fact]
		public void P7_CrabsMagicPearlsGooAndTurtlesActEachTurn()
		{
			Play(15);  // the crab at (3,3) walks each turn
			PieceObject crab = P(3, 3);
			Row(4, 0);
			Assert.NotEqual("(3, 3)", crab.GridCoords.ToString());

			Play(23);  // the magic pearl at (2,3) changes colour each turn
			Kind colour = P(2, 3).PieceType;
			Row(4, 0);
			Assert.NotEqual(colour, P(2, 3).PieceType);

			Play(25);  // goo at (1,0) and (0,1) spreads when no match touches it
			Row(5, 0);
			Assert.True(Region(0, 0, 9, 9).Count(p => p.isSpreadingHazard) > 2);

			Play(26);  // a turtle at (2,4): a match under it shows its head, a second one next turn takes it
			PieceObject turtle = P(2, 4);
			Row(1, 3);
			Assert.False(Gone(turtle));
			Row(1, 2);
			Assert.True(Gone(turtle));

			// A turtle made into another piece (a new shell that drew a turtle, then a tiki) keeps nothing of the turtle
			PieceObject tiki = P(3, 4);
			tiki.ConvertToTurtleHazard();
			tiki.ConvertToTowerHazard();
			Do("wait 0.1");
			Assert.True(tiki.isTowerHazard && !tiki.isTurtleHazard);
			Assert.DoesNotContain(tiki.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("TurtleBody") || t.name.StartsWith("Layer"));
			NoErrors();
		}

		[Fact]
		public void P7_AMineCountsDownEachTurnAndItsExplosionFailsTheLevelWithNoContinue()
		{
			Play(20);  // a mine at (3,4) starting at 15
			PieceObject mine = P(3, 4);
			for (int i = 0; i < 14; i++)
				mine.DecrementCounter();
			Row(2, 3);  // a match next to it adds 3
			Assert.Equal("4", mine.GetComponentsInChildren<tk2dTextMesh>().Last().text);
			for (int i = 0; i < 3; i++)
				mine.DecrementCounter();
			Row(0, 0);
			Do("wait 8");
			Assert.IsType<LevelFailedPopup>(Menu());
			Assert.False(Shown("ContinueLevelButton"));
			Assert.True(Shown("RetryPanel/ContinueButton"));
			NoErrors();
		}

		[Fact]
		public void P7_APlusFiveShellAddsFiveSecondsAndATimedLevelEndsWhenTheTimeIsUp()
		{
			Play(3);  // 60 seconds; +5 shells at (1,1), (5,3) and (3,5)
			PieceObject plus5 = P(1, 1);
			Paint();
			Set(plus5.PieceType, 2, 1, 3, 2);
			float left = Check.GetTimeRemaining();
			Swipe(3, 2, "down");
			Do("wait 2");
			Assert.True(Gone(plus5));
			Assert.True(Check.GetTimeRemaining() > left + 2.5f);
			Do("wait 85");  // the time is up with a score over Star1 (600): the level is won
			Assert.True(Score >= 600);
			Assert.IsType<LevelCompletePopup>(Panel());
			NoErrors();
		}

		[Fact]
		public void P7_CollectionCountsTheShellsDownAndTugOfWarPullsTheRopeUntilItFails()
		{
			Play(6);  // collect 12 red and 12 blue shells
			Row(0, 0, Kind.Red);
			Assert.True(int.Parse(Text("Item1/label")) <= 9);

			Play(13);  // the rope falls back each second; a match pulls it
			Transform rope = UnityEngine.Object.FindObjectOfType<TugWarHandler>().TiledRope.transform;
			Row(0, 0);
			Assert.True(rope.localPosition.x > 0f);
			Do("wait 70");
			Assert.True(rope.localPosition.x < 0f);
			Assert.IsType<LevelFailedPopup>(Menu());
			Assert.False(Shown("ContinueLevelButton"));
			NoErrors();
		}

		#endregion

		#region Boosters, extra moves, pause, bonus, won, failed; undo and redo

		[Fact]
		public void P8_EachBoosterTappedOnAShellDoesItsRemovalAndUsesOneNoneLeftOpensItsBuyPanel()
		{
			for (int i = 0; i < 5; i++)
				AVPrefs.SetInt("default_avprefs_inlevelboosters" + i, 0);
			Play(2, 50, 10);
			Do("tap BoostShovel", "wait 1", "tap buyButton", "wait 1");  // none left, and 10 coins are too few: the store opens
			Assert.IsType<MenuMapBuyPremiumCurrency>(Panel());
			Do("tap CloseButton", "wait 1");
			Data.AddPremiumCurrency(190);
			string[] boosters = { "BoostShovel", "BoostSquid", "BoostJellyfish", "BoostWhale", "BoostBeachBall" };
			string[] says = { "single shell", "whole row", "whole column", "3x3 square", "every shell of one colour" };
			Func<PieceObject[]>[] clears = { () => Region(3, 3, 3, 3), () => Region(0, 3, 6, 3), () => Region(3, 0, 3, 6), () => Region(2, 2, 4, 4), () => OfColour(P(3, 3).PieceType) };
			for (int i = 0, coins = 200; i < 5; i++)
			{
				Settle();
				Paint();
				PieceObject[] cleared = clears[i]();
				Do("tap " + boosters[i], "wait 1");
				Assert.Contains(says[i], Text("bodyText"));
				Do("tap buyButton", "wait 1", "tap " + boosters[i], "wait 0.5");
				Tap(3, 3);
				Do("wait 4");
				Assert.True(cleared.All(Gone));
				coins -= 19 + 2 * i;  // 3 for 19, 21, 23, 25 and 27 coins
				Assert.Equal(coins, Data.PremiumCurrency);
				Assert.Equal("2", Text(boosters[i] + "/countLabel"));
			}

			// The beach ball on a line remover also takes every shell of that colour
			Settle();
			Paint();
			PieceObject lineRemover = P(3, 3);
			lineRemover.ConvertToLineRemover(Line.Horizontal);
			PieceObject[] sameColour = OfColour(lineRemover.PieceType).Where(p => p != lineRemover).ToArray();
			Do("wait 1", "tap BoostBeachBall", "wait 0.5");
			Tap(3, 3);
			Assert.True(sameColour.All(p => p.willBeRemovedByBeachBall));
			Do("wait 4");
			Assert.True(sameColour.All(Gone));
			NoErrors();
		}

		[Fact]
		public void P9_FiveMoreMovesAreBoughtForCoinsOrTheStoreOpens()
		{
			Play(2, 12, 12);
			Do("tap MoreMovesButton", "wait 1", "tap purchaseLivesButton", "wait 1");
			Assert.Equal("27", Text("Moves/CounterText"));
			Assert.Equal(3, Data.PremiumCurrency);
			Do("tap MoreMovesButton", "wait 1", "tap purchaseLivesButton", "wait 1");
			Assert.IsType<MenuMapBuyPremiumCurrency>(Panel());
			NoErrors();
		}

		[Fact]
		public void P10_PauseTogglesSoundResumesAndQuitsToTheMapGivingTheLifeBack()
		{
			Play(2);
			Assert.Equal(4, Lives);
			Do("tap SettingsButton", "wait 1", "tap MusicToggle", "tap SfxToggle");
			Assert.True(G.GameIsPaused && Singleton<SoundController>.Instance.musicIsMuted && Singleton<SoundController>.Instance.sfxIsMuted);
			Do("tap resumeButton", "wait 1");
			Assert.False(G.GameIsPaused);
			Do("tap SettingsButton", "wait 1", "tap quitButton", "wait 1", "tap HudQuitConfirmPanel(Clone)/quitButton", "wait 4");
			Assert.IsType<MenuMap>(Menu());
			Assert.Equal(5, Lives);
			NoErrors();
		}

		[Fact]
		public void P11_P12_TheSandGoneTheMovesLeftBecomeSpecialsThatFireThenTheLevelIsWon()
		{
			Play(4);  // clear the sand on (2..4, 1..3)
			for (int y = 1; y <= 3 && G.AmountOfRearHazard > 0; y++)
				Row(2, y);
			Assert.Equal(0, G.AmountOfRearHazard);
			int moves = int.Parse(Text("Moves/CounterText")), score = Score;
			Assert.True(moves > 0);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<ShellShockDisplay>());
			Until(() => Panel() is LevelCompletePopup);
			Do("wait 3");
			Assert.Equal("0", Text("Moves/CounterText"));
			Assert.True(Score > score + moves * 25);
			Assert.IsType<LevelCompletePopup>(Panel());
			Assert.Equal(Score.ToString("#,#"), Text("LevelScore"));
			Assert.Equal(Singleton<ScoreManager>.Instance.GetStarsAcquired(), new[] { "StarOne", "StarTwo", "StarThree" }.Count(n => Shown(n + "/Filled")));
			Assert.Equal(Score, Data.GetHighScore(4));
			Assert.Equal(Score, AVPrefs.GetInt("default_avprefs_levelscore4", 0));  // saved
			Assert.Equal(5, Data.LevelProgress);
			Assert.Equal(5, Lives);
			Do("tap NextButton", "wait 4");
			Assert.IsType<MenuMap>(Menu());
			NoErrors();
		}

		[Fact]
		public void P13_OutOfMovesTheLevelFailsContinueBuysFiveMovesOrBackToTheMapWithTheRetryPanel()
		{
			Play(2);
			Check.AddMoveBonus(-21);
			Row(0, 1);
			Do("wait 6");
			Assert.IsType<LevelFailedPopup>(Menu());
			Assert.Equal("25", Text("CoinText"));
			Do("tap ContinueLevelButton", "wait 2");
			Assert.Equal("5", Text("Moves/CounterText"));
			Assert.Equal(16, Data.PremiumCurrency);
			Check.AddMoveBonus(-4);
			Row(0, 1);
			Do("wait 6", "tap DontContinueButton", "wait 2", "tap RetryPanel/ContinueButton", "wait 6");
			Assert.IsType<MenuMap>(Menu());
			Assert.Equal(4, Lives);
			NoErrors();
		}

		[Fact]
		public void C2_EachUndoGoesBackOneMoveWithItsScoreAndMovesNothingLeftChangesNothingRedoPutsItBack()
		{
			Play(2);
			string start = Board();
			Row(0, 1);
			string first = Board(), firstScore = Score.ToString("#,0");
			Row(0, 1);
			string[] undo = { "send LevelManager(Clone) UndoState", "wait 2" }, redo = { "send LevelManager(Clone) RedoState", "wait 2" };
			Do(undo);
			Assert.Equal(new[] { first, firstScore, "21" }, new[] { Board(), Text("Score/scoreLabel"), Text("Moves/CounterText") });
			Do(undo);
			Assert.Equal(new[] { start, "0", "22" }, new[] { Board(), Text("Score/scoreLabel"), Text("Moves/CounterText") });
			Do(undo);
			Assert.Equal(new[] { start, "0", "22" }, new[] { Board(), Text("Score/scoreLabel"), Text("Moves/CounterText") });
			Do(redo);
			Assert.Equal(new[] { first, firstScore, "21" }, new[] { Board(), Text("Score/scoreLabel"), Text("Moves/CounterText") });
			NoErrors();
		}

		#endregion

		#region helpers

		static readonly Action<PieceObject> Bomb = p => p.ConvertToBomb(), Rainbow = p => p.ConvertToColorRemover(),
			Across = p => p.ConvertToLineRemover(Line.Horizontal), Down = p => p.ConvertToLineRemover(Line.Vertical);

		static GridManager G { get { return Singleton<GridManager>.Instance; } }
		static PieceObject P(int x, int y) { return G.GetPieceForCoordinates(x, y); }
		static int Score { get { return Singleton<ScoreManager>.Instance.Score; } }
		static GameData Data { get { return Singleton<GameData>.Instance; } }
		static int Lives { get { return Singleton<LivesHandler>.Instance.Lives; } }
		static LevelCompleteCheck Check { get { return UnityEngine.Object.FindObjectOfType<LevelCompleteCheck>(); } }

		// A guest with levels up to PROGRESS open logs in, taps the level on the map and Play
		static void Play(int level, int progress = 0, int coins = 25)
		{
			if (MenuManager.Instance != null)
			{
				EngineHost.Quit();
				EngineHost.Reset();
				BaseMenu.IsInAnimatedTransition = false;
			}
			AVPrefs.SetInt("default_avprefs_levelprogress", Math.Max(level, progress));
			AVPrefs.SetInt("default_avprefs_pearls", coins);
			Player.Boot();
			Do("tap FrontGuestLogin", "wait 2", "tap GuestLoginButton", "wait 8");
			if (Panel() != null)
				Do("key Escape", "wait 1");
			Do("tap Level" + level, "wait 2", "tap PlayButton", "wait 8");
			Assert.Equal(level, G.CurrentLevel);
		}

		static IEnumerable<GridPosition> Cells()
		{
			for (int y = 0; y < G.GridHeight; y++)
				for (int x = 0; x < G.GridWidth; x++)
					if (G.GetCellForCoordinates(x, y).CellIsEnabled())
						yield return new GridPosition(x, y);
		}

		// Every plain shell gets colour (x + 2y) % 5: no match and no move anywhere, but the spare one at the top right
		// (three purples), so the board is not shuffled
		static void Paint(bool spare = true)
		{
			foreach (GridPosition c in Cells())
			{
				PieceObject p = P(c.x, c.y);
				if (Plain(p))
					Colour(p, (Kind)((c.x + 2 * c.y) % 5));
			}
			for (int w = G.GridWidth, y = G.GridHeight - 1; spare && y > 2; y--)
				if (new[] { P(w - 1, y), P(w - 2, y), P(w - 3, y - 1) }.All(Plain))
				{
					Set(Pu, w - 1, y, w - 2, y, w - 3, y - 1);
					break;
				}
		}

		static BaseMenu Menu()
		{
			return MenuManager.Instance.GetCurrentMenu();
		}

		static BaseSubMenu Panel()
		{
			return Menu().GetCurrentSubMenu();
		}

		// Game time passes until it is true (a minute at most)
		static void Until(Func<bool> done)
		{
			for (int i = 0; i < 60 && !done(); i++)
				Do("wait 1");
			Assert.True(done());
		}

		static bool Plain(PieceObject p)
		{
			return p != null && !p.IsHazard() && !p.isExplodingHazard && !p.isColorSpawningHazard && !p.IsTimeBonus();
		}

		// A match of three at (x,y), (x+1,y), (x+2,y): the shell at (x+2,y+1) is swiped down into it
		static void Row(int x, int y, Kind colour = Pu)
		{
			Paint();
			Set(colour, x, y, x + 1, y, x + 2, y + 1);
			Swipe(x + 2, y + 1, "down");
			Settle();
		}

		// Waits until the board is still and takes a move, or the level is over
		static void Settle()
		{
			for (int still = 0, i = 0; still < 3 && i < 40; i++)
			{
				Do("wait 0.5");
				still = G.ShellShockModeActive || G.LevelHasCompleted ? 3 : G.CanMakeMove && G.AreAllPiecesSettled() && Cells().All(c => P(c.x, c.y) == null || !P(c.x, c.y).HasBeenMatched) ? still + 1 : 0;
			}
		}

		static IEnumerable<GridPosition> In(int x0, int y0, int x1, int y1)
		{
			return Cells().Where(c => c.x >= x0 && c.x <= x1 && c.y >= y0 && c.y <= y1);
		}

		static int Sand(int x0, int y0, int x1, int y1)
		{
			return In(x0, y0, x1, y1).Sum(c => G.GetCellForCoordinates(c.x, c.y).AmountOfRearHazard());
		}

		static void Set(Kind colour, params int[] xy)
		{
			for (int i = 0; i < xy.Length; i += 2)
				Colour(P(xy[i], xy[i + 1]), colour);
		}

		// A plain shell of that colour, as the level loader makes a fixed colour
		static void Colour(PieceObject p, Kind colour)
		{
			p.ConvertToBasic();
			p.SetPieceType(colour);
			p.ConvertToBasic();
		}

		static PieceObject[] Region(int x0, int y0, int x1, int y1)
		{
			return In(x0, y0, x1, y1).Select(c => P(c.x, c.y)).Where(p => p != null).ToArray();
		}

		static PieceObject[] OfColour(Kind colour)
		{
			return Region(0, 0, 9, 9).Where(p => p.PieceType == colour).ToArray();
		}

		static bool Gone(PieceObject p)
		{
			return p == null || p.HasBeenMatched;
		}

		// Paints the board, makes the purples at SETUP and swipes the purple at x,y to match them; returns the swiped piece
		static PieceObject Swap(int[] setup, int x, int y, string direction)
		{
			Do("wait 4");
			Paint();
			Set(Pu, setup);
			Set(Pu, x, y);
			PieceObject swiped = P(x, y);
			Swipe(x, y, direction);
			Do("wait 1");
			return swiped;
		}

		// The special made at x,y is in a match of three purples (x,y), (x+1,y) and (x+2,y+1) swiped down; the pieces CLEARS names just after the swipe go
		static void Fires(int x, int y, Action<PieceObject> special, Func<PieceObject[]> clears)
		{
			Do("wait 4");
			Paint();
			Set(Pu, x, y, x + 1, y, x + 2, y + 1);
			special(P(x, y));
			Do("wait 1");  // a new line remover dirties the board: the check runs before the swipe
			PieceObject stays = P(5, 0);
			Swipe(x + 2, y + 1, "down");
			PieceObject[] cleared = clears();
			Do("wait 1.5");
			Assert.True(cleared.All(Gone));
			Assert.False(Gone(stays));
		}

		// The special SWIPED at (2,2) is swiped onto OTHER at (3,2); the pieces CLEARS names just after the swipe go
		static void Combo(Action<PieceObject> swiped, Action<PieceObject> other, Func<PieceObject[]> clears)
		{
			Do("wait 5");
			Paint();
			swiped(P(2, 2));
			other(P(3, 2));
			Do("wait 1");
			Swipe(2, 2, "right");
			PieceObject[] cleared = clears();
			Do("wait 2.5");
			Assert.True(cleared.All(Gone));
		}

		// The tap number of the piece at x,y on the Player's screen
		static string Number(int x, int y)
		{
			Vector3 at = P(x, y).SpriteObject.transform.position;
			string place = string.Format(System.Globalization.CultureInfo.InvariantCulture, " @{0:0.##},{1:0.##}", at.x, at.y);
			int start = console.GetStringBuilder().Length;
			Player.Command("screen");
			string shown = console.ToString().Substring(start);
			return shown.Split('\n').First(l => l.Contains("/AllPieces/") && l.TrimEnd().EndsWith(place)).Trim().Split(' ')[0];
		}

		static void Swipe(int x, int y, string direction)
		{
			Player.Command("swipe " + Number(x, y) + " " + direction);
		}

		static void Tap(int x, int y)
		{
			Player.Command("tap " + Number(x, y));
		}

		static bool Shown(string name)
		{
			return Find(name) != null;
		}

		static string Board()
		{
			return string.Join(" ", Cells().Select(c => P(c.x, c.y) == null ? "-" : P(c.x, c.y).PieceType.ToString()));
		}

		#endregion
	}
}
