using System;
using System.IO;
using System.Linq;
using TorriRo;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Issue 7: the game starts and plays as a user runs it, through the Player's boot and typed commands.
	[Collection("Engine")]
	public class StartTests : GameTest
	{
		void Start(int seed)
		{
			UnityEngine.Random.InitState(seed);
			Player.Boot();
		}

		[Fact]
		public void BootReachesTheTitleScreen()
		{
			Start(7);
			Assert.IsType<MenuTitle>(MenuManager.Instance.GetCurrentMenu());
			NoErrors();
		}

		[Fact]
		public void GuestsFirstPlayStartsLevelOneForALife()
		{
			Start(7);
			int lives = Singleton<LivesHandler>.Instance.Lives;
			Player.Command("tap FrontGuestLogin");
			Player.Command("wait 8");
			Assert.IsType<MenuLevelHud>(MenuManager.Instance.GetCurrentMenu());
			Assert.Equal(1, Singleton<GridManager>.Instance.CurrentLevel);
			Assert.Equal(lives - 1, Singleton<LivesHandler>.Instance.Lives);
			NoErrors();
		}

		[Fact]
		public void MatchingSwapScoresAndNonMatchingSwapSwapsBack()
		{
			Start(7);
			Player.Command("tap FrontGuestLogin");
			Player.Command("wait 8");
			GridManager grid = Singleton<GridManager>.Instance;
			MoveCountdown moves = ((MenuLevelHud)MenuManager.Instance.GetCurrentMenu()).MoveCounter;
			Assert.Equal(20f, moves.MovesRemaining);
			Assert.Equal(0, Singleton<ScoreManager>.Instance.Score);

			// A swap that makes three in a row (the one the level's tutorial asks for, while it shows)
			Swipe(FindSwap(true));
			Player.Command("wait 4");
			Assert.True(Singleton<ScoreManager>.Instance.Score > 0);
			Assert.Equal(19f, moves.MovesRemaining);

			// A swap that makes no row: the pieces go back and the move is not counted
			int score = Singleton<ScoreManager>.Instance.Score;
			int[] swap = FindSwap(false);
			PieceObject piece = grid.GetPieceForCoordinates(swap[0], swap[1]);
			Swipe(swap);
			Assert.NotSame(piece, grid.GetPieceForCoordinates(swap[0], swap[1]));
			Player.Command("wait 2");
			Assert.Same(piece, grid.GetPieceForCoordinates(swap[0], swap[1]));
			Assert.Equal(19f, moves.MovesRemaining);
			Assert.Equal(score, Singleton<ScoreManager>.Instance.Score);
			NoErrors();
		}

		// The first swap {x, y, dx, dy} of a piece with its right or upper neighbour that does (or does not) make three in a row
		static int[] FindSwap(bool matching)
		{
			GridManager grid = Singleton<GridManager>.Instance;
			for (int y = 0; y < grid.GridHeight; y++)
				for (int x = 0; x < grid.GridWidth; x++)
					for (int d = 0; d < 2; d++)
					{
						int[] swap = { x, y, 1 - d, d };
						PieceObject a = grid.GetPieceForCoordinates(x, y), b = grid.GetPieceForCoordinates(x + swap[2], y + swap[3]);
						if (a != null && b != null && MakesRow(grid, swap) == matching
							&& (!grid.TutorialIsActive || grid.PieceIsWanted(a) && grid.PieceIsWanted(b)))
							return swap;
					}
			throw new InvalidOperationException("no such swap");
		}

		// Whether either swapped piece lands in a row or column of three of its type
		static bool MakesRow(GridManager grid, int[] s)
		{
			Func<int, int, PieceObject.ePieceType?> type = (x, y) =>
			{
				if (x == s[0] && y == s[1]) { x += s[2]; y += s[3]; }
				else if (x == s[0] + s[2] && y == s[1] + s[3]) { x = s[0]; y = s[1]; }
				PieceObject p = grid.GetPieceForCoordinates(x, y);
				return p != null ? p.PieceType : (PieceObject.ePieceType?)null;
			};
			foreach (int[] at in new[] { new[] { s[0], s[1] }, new[] { s[0] + s[2], s[1] + s[3] } })
				foreach (int[] dir in new[] { new[] { 1, 0 }, new[] { 0, 1 } })
				{
					int run = 1;
					for (int sign = -1; sign <= 1; sign += 2)
						for (int i = 1; type(at[0] + sign * i * dir[0], at[1] + sign * i * dir[1]) == type(at[0], at[1]); i++)
							run++;
					if (run >= 3)
						return true;
				}
			return false;
		}

		// Swipes the piece right or up as the Player does: its number on the printed screen, then "swipe N dir"
		static void Swipe(int[] swap)
		{
			Transform sprite = Singleton<GridManager>.Instance.GetPieceForCoordinates(swap[0], swap[1]).GetComponentInChildren<tk2dUIItem>().transform;
			string place = string.Format(System.Globalization.CultureInfo.InvariantCulture, " @{0:0.##},{1:0.##}", sprite.position.x, sprite.position.y);
			TextWriter console = Console.Out;
			StringWriter screen = new StringWriter();
			Console.SetOut(screen);
			try
			{
				Player.Command("screen");
			}
			finally
			{
				Console.SetOut(console);
			}
			string line = screen.ToString().Split('\n').Single(l => l.Contains("/AllPieces/") && l.TrimEnd().EndsWith(place));
			Player.Command("swipe " + line.Trim().Split(' ')[0] + (swap[2] == 1 ? " right" : " up"));
		}

		static void NoErrors()
		{
			Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors.Select(e => e.ToString())));
		}
	}
}
