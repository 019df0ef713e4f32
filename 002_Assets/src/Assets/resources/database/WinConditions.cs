/*
 * Holds a level's rules as plain data: the end condition and game mode, star score thresholds,
 * spawn options, and a settings block for each mode. The constructor creates every block, so any
 * block can be read whatever the mode. ToString writes a tab-indented summary for logs.
 */
using UnityEngine;
using System.Text;

public class WinConditions
{
	public eGameEndCondition EndCondition;
	public eGameModes GameMode;
	
	/// <summary>
	/// OneStar is also the minimum score LevelCompleteCheck requires for success and for a tug win.
	/// </summary>
	public ScoreBoundries TargetScores;
	public GameplayOptions Options;

	// Optional values based on the mode
	public MovesConditions Moves;
	public TimedConditions Timed;
	public CollectionConditions Collection;
	public TreasureDigConditions TreasureDig;
	public TugOWarConditions TugOWar;
	public LimboConditions Limbo;

	public WinConditions ()
	{
		TargetScores = new ScoreBoundries();
		Moves = new MovesConditions();
		Timed = new TimedConditions();
		Options = new GameplayOptions();
		Timed = new TimedConditions();
		Collection = new CollectionConditions();
		TreasureDig = new TreasureDigConditions();
		TugOWar = new TugOWarConditions();
		Limbo = new LimboConditions();
	}

	public override string ToString ()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("\tEndCondition: "+ EndCondition);
		sb.AppendLine("\tGame Mode: "+ GameMode);
		sb.AppendLine("\tMoves: "+ Moves.NumberOfMoves);
		sb.AppendLine("\tTime: "+ Timed.TimeAvailable);
		if ( Collection != null ) {
			sb.AppendLine("\tCollection: "+ Collection.UniqueItemsToCollect+": {");
			// UniqueItemsToCollect must not exceed the array length, which is 4 as built by the
			// constructor.
			for (int i=0;i<Collection.UniqueItemsToCollect;i++) {
				sb.AppendLine ("\t\t"+Collection.ItemTypes[i] + " : "+ Collection.ItemsRequired[i]);
			}
			sb.AppendLine ("\t}");
		}
		if ( TreasureDig != null ) {
			sb.AppendLine("\tTreasureDig: "+ TreasureDig.TreasuresRequired);
		}
		
		if (TugOWar != null) {
			sb.AppendLine("\tTug:"+TugOWar.DeclineRatePerSecond+", "+TugOWar.BoostPerMatch);
		}
		if (Limbo != null) {
			sb.AppendLine("\tLimbo:"+Limbo.LimboBarRow);
		}
		sb.AppendLine("\tScores: "+ TargetScores.OneStar+", "+TargetScores.TwoStars+", "+TargetScores.ThreeStars+", "+TargetScores.ScoreBarLimit);
		return sb.ToString();
	}

	public class ScoreBoundries
	{
		public int OneStar;
		public int TwoStars;
		public int ThreeStars;
		public int ScoreBarLimit;
	}

	public class GameplayOptions
	{

		// reward success
		public bool RequiresAllSandRemoved;
		public bool RequiresAllCampFiresLit;

		// mines
		public int maxMines;
		public float mineChance;
		public int mineStart;
		// time
		public int plus5TimeBoundary;
		public float plus5Chance;
		// crabs
		public int maxCrabs;
		public float crabsChance;
		// coconuts
		public int maxCoconuts;
		public float coconutsChance;

		// chests
		public int maxChests;
		public float chestsChance;
		public bool goodChests;
		public bool badChests;
		public bool mysteryChests;
		public bool chestsContainCrabs;
		public bool chestsContainCoconuts;
		public bool chestsContainGoo;
		public bool chestsContainOysters;
		public bool chestsContainTiki;

		public int chestsMineStartNumber;
		public int chestsStoneMaxStack;

		// Colletables
		public int maxPearls;
		public float pearlsChance;
		public int maxTiki;
		public float tikiChance;
		public int maxOyster;
		public float oysterChance;
		public int maxTurtle;
		public float turtleChance;
	}
	
	public class MovesConditions
	{
		public int NumberOfMoves;
	}
	
	public class TimedConditions
	{
		public float TimeAvailable;
	}
	
	public class CollectionConditions
	{
		public int UniqueItemsToCollect;
		public eCollectableTypes[] ItemTypes;
		public int[] ItemsRequired;

		public int maxCollectables;
		public float chanceToSpawn;
		
		public CollectionConditions ()
		{
			// There are four fixed slots, and ItemTypes[i] pairs with ItemsRequired[i].
			ItemTypes = new eCollectableTypes[4];
			ItemsRequired = new int[4];
		}
	}
	
	public class TreasureDigConditions
	{
		public int TreasuresRequired;
	}

	/// <summary>
	/// The rope starts at 0.5, so with a rate of 0.1 and no matches it empties in 5 seconds.
	/// </summary>
	public class TugOWarConditions
	{
		public float DeclineRatePerSecond;// per second, .1 is remove .1 per second
		public float BoostPerMatch; // per match, 1 is add 100%
	}

	public class LimboConditions
	{
		public int LimboBarRow;
	}
}
