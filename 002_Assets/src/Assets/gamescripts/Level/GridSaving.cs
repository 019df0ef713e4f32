/*
 * Converts a level between its editor form (grid size, spawner flags, a row-major cell list, a
 * row-major piece list and win conditions) and a SimpleJSON tree, and moves that tree to and from
 * text. GetLevelJSON makes several passes over the same cells, each pass producing one grid-shaped
 * or flat section, and then copies the win-condition settings into nested objects; SaveLevel
 * writes the result to a file. LoadLevel finds a text asset through Resources, parses it and
 * passes the tree to GetLevelDataFromJSON, which reads the same keys back into a LevelDataStruct
 * and a new WinConditions. Both directions depend on the same key names and on the cell index rule
 * column plus row times width, so a key changed on one side must be changed on the other.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Beyond;

/// <summary>
/// Holds only static methods and no fields, so no setup is needed and the methods can be called in
/// any order.
/// </summary>
public class GridSaving 
{
	/// <summary>
	/// Builds the JSON tree for one level. cellArray and pieceArray must each hold at least
	/// gridWidth*gridHeight entries in row-major order, and pieceArray may hold null for an empty
	/// cell. Every value is stored as a string, numbers and bools included, and
	/// GetLevelDataFromJSON turns them back with AsInt, AsFloat and AsBool.
	/// </summary>
	public static JSONNode GetLevelJSON( int gridWidth, int gridHeight, List< PieceSpawner > spawnerArray, List< Cell > cellArray, List< PieceObject > pieceArray, WinConditions winConditions, int numberOfColoursEnabled, bool fixedColours ) 
	{
		JSONClass json = new JSONClass();

		// Size is written width first, then height, because the reader takes index 0 as GridWidth
		// and index 1 as GridHeight.
		JSONArray gridSizeArray = new JSONArray();
		gridSizeArray.Add( gridWidth.ToString() );
		gridSizeArray.Add( gridHeight.ToString() );
		json.Add( "Size", gridSizeArray );

		json.Add( "ColorsEnabled", numberOfColoursEnabled.ToString() );

		json.Add( "FixedColors", fixedColours.ToString() );

		// One entry per spawner, in list order. The reader sizes SpawnersEnabled from the length
		// of this array, not from the grid.
		JSONArray spawnersEnabledArray = new JSONArray();
		for ( int spawnerIndex = 0; spawnerIndex < spawnerArray.Count; ++spawnerIndex ) 
		{
			spawnersEnabledArray.Add( spawnerArray[ spawnerIndex ].SpawnerEnabled.ToString() );
		}
		json.Add( "Spawners", spawnersEnabledArray );
		
		// GridPieces is an array of gridHeight rows, each holding gridWidth strings:
		// Cell.DisabledIndicator for a disabled cell, Cell.EmptyIndicator for an enabled cell with
		// no piece, or the integer that LevelDataStruct.GetRawDefinitionFromInfo returns for the
		// piece.
		JSONArray definitionArray = new JSONArray();
		for ( int height = 0; height < gridHeight; ++height ) 
		{
			JSONArray row = new JSONArray();
			for ( int width = 0; width < gridWidth; ++width ) 
			{
				// Row-major index: with gridWidth 8, column 3 of row 2 is 3 + 2*8 = 19. Every pass
				// here and in the reader uses this same formula.
				int cellIndex = width + height * gridWidth;
				if ( !cellArray[ cellIndex ].CellIsEnabled() ) 
				{
					row.Add(Cell.DisabledIndicator);
					// A disabled cell stores only the indicator, so any piece at that index in
					// pieceArray is left out of this section.
					continue;
				}
				
				PieceObject pieceInCell = pieceArray[ cellIndex ];
				string pieceValue = Cell.EmptyIndicator;
				if( pieceInCell != null ) 
				{
					// The piece is reduced to a single integer, which the reader later passes back
					// through ParseRawDefinitions.
					int rawValue = LevelDataStruct.GetRawDefinitionFromInfo( pieceInCell );
					pieceValue = rawValue.ToString();
				}
				row.Add(pieceValue);
			}
			definitionArray.Add(row);
		}
		json.Add( "GridPieces", definitionArray );

		// TimeBonuses is a flat list, not a grid: it holds the row-major indices, as strings, of
		// enabled cells whose piece reports IsTimeBonus, for example "19" for the cell traced
		// above. If no cell qualifies, an empty array is still written.
		JSONArray timeBonusArray = new JSONArray();
		for ( int height = 0; height < gridHeight; ++height ) 
		{
			for ( int width = 0; width < gridWidth; ++width ) 
			{
				int cellIndex = width + height * gridWidth;
				if ( !cellArray[ cellIndex ].CellIsEnabled() )
					continue;
				
				PieceObject pieceInCell = pieceArray[ cellIndex ];
				if( pieceInCell == null || !pieceInCell.IsTimeBonus() )
					continue;
				
				timeBonusArray.Add( cellIndex.ToString() );
			}
		}
		json.Add( "TimeBonuses", timeBonusArray );

		// PieceHazards holds one enum name per cell, with None for a cell that has no piece.
		// Unlike GridPieces and TimeBonuses, this pass does not check whether the cell is enabled.
		JSONArray pieceHazardArray = new JSONArray();
		for ( int height = 0; height < gridHeight; ++height ) 
		{
			JSONArray rowPieceHazards = new JSONArray();
			for ( int width = 0; width < gridWidth; ++width ) 
			{
				// The checks below run one after another, and each match overwrites pieceHazard. A
				// piece with several flags set therefore ends up with the last match, so the
				// turtle flag beats every check above it.
				PieceHazards pieceHazard = PieceHazards.None;

				int cellIndex = width + height * gridWidth;
				PieceObject pieceInCell = pieceArray[ cellIndex ];
				if( pieceInCell != null )
				{
					// Only stack heights 1 to 5 are mapped; any other RemainingInStack adds
					// nothing and leaves None at this point.
					if( pieceInCell.isStackableHazard == true )
					{
						if( pieceInCell.RemainingInStack == 1 )
						{
							pieceHazard = PieceHazards.StackedHazard1;
						}
						if( pieceInCell.RemainingInStack == 2 )
						{
							pieceHazard = PieceHazards.StackedHazard2;
						}
						if( pieceInCell.RemainingInStack == 3 )
						{
							pieceHazard = PieceHazards.StackedHazard3;
						}
						if( pieceInCell.RemainingInStack == 4 )
						{
							pieceHazard = PieceHazards.StackedHazard4;
						}
						if( pieceInCell.RemainingInStack == 5 )
						{
							pieceHazard = PieceHazards.StackedHazard5;
						}					}
					
					if( pieceInCell.isBonfire == true )
					{
						if( pieceInCell.isLit == true )
							pieceHazard = PieceHazards.BonfireLit;
						else
							pieceHazard = PieceHazards.BonfireUnlit;
					}
					
					// A marshmallow or bottom collectable whose collectableType matches none of
					// the listed values keeps the value set by earlier checks.
					if( pieceInCell.isMarshmallow == true )
					{
						if( pieceInCell.collectableType == eCollectableTypes.MarshmallowPink )
						{
							pieceHazard = PieceHazards.MarshmallowPink;
						}
						if( pieceInCell.collectableType == eCollectableTypes.MarshmallowWhite )
						{
							pieceHazard = PieceHazards.MarshmallowWhite;
						}					}
					
					if( pieceInCell.isBottomCollectable == true )
					{
						if( pieceInCell.collectableType == eCollectableTypes.BottomCollectable1 )
						{
							pieceHazard = PieceHazards.BottomCollectable1;
						}
						if( pieceInCell.collectableType == eCollectableTypes.BottomCollectable2 )
						{
							pieceHazard = PieceHazards.BottomCollectable2;
						}
						if( pieceInCell.collectableType == eCollectableTypes.BottomCollectable3 )
						{
							pieceHazard = PieceHazards.BottomCollectable3;
						}
						if( pieceInCell.collectableType == eCollectableTypes.BottomCollectable4 )
						{
							pieceHazard = PieceHazards.BottomCollectable4;
						}					}
					
					if( pieceInCell.isSwappingHazard == true )
					{
						pieceHazard = PieceHazards.SwappingHazard;
					}
					
					if( pieceInCell.isBreakingHazard == true )
					{
						pieceHazard = PieceHazards.BreakingHazard;
					}

					if( pieceInCell.isOysterPearlHazard == true )
					{
						pieceHazard = PieceHazards.OysterPearl;
					}
					
					if( pieceInCell.isExplodingHazard == true )
					{
						pieceHazard = PieceHazards.ExplodingHazard;
					}

					if( pieceInCell.isSpawningHazard == true )
					{
						// A spawning hazard type other than Good, Bad or Mystery keeps the earlier
						// value.
						if( pieceInCell.spawningHazardType == PieceObject.SpawningHazardType.Good )
						{
							pieceHazard = PieceHazards.SpawningHazardGood;
						}
						if( pieceInCell.spawningHazardType == PieceObject.SpawningHazardType.Bad )
						{
							pieceHazard = PieceHazards.SpawningHazardBad;
						}
						if( pieceInCell.spawningHazardType == PieceObject.SpawningHazardType.Mystery )
						{
							pieceHazard = PieceHazards.SpawningHazardMystery;
						}
					}

					if( pieceInCell.isColorChangingHazard == true )
					{
						pieceHazard = PieceHazards.ColorChangingHazard;
					}

					if( pieceInCell.isTowerHazard == true )
					{
						pieceHazard = PieceHazards.TowerHazard;
					}

					if( pieceInCell.isSpreadingHazard == true )
					{
						pieceHazard = PieceHazards.SpreadingHazard;
					}

					if( pieceInCell.isSpreadingHazardGenerator == true )
					{
						pieceHazard = PieceHazards.SpreadingHazardGenerator;
					}

					if( pieceInCell.isColorSpawningHazard == true )
					{
						pieceHazard = PieceHazards.ColorSpawningHazard;
					}

					if( pieceInCell.isTurtleHazard == true )
					{
						pieceHazard = PieceHazards.TurtleHazard;
					}
				}
				// Stored as the enum member's name and read back with Enum.Parse, so renaming a
				// PieceHazards member stops files holding the old name from loading.
				rowPieceHazards.Add( pieceHazard.ToString() );
			}
			pieceHazardArray.Add( rowPieceHazards );
		}
		json.Add( "PieceHazards", pieceHazardArray );

		// StaticHazards and portalIDs are filled in one pass with the same row shape, so both
		// sections hold a cell's data at the same row and column.
		JSONArray hazardArray = new JSONArray();
		JSONArray portalIDsArray = new JSONArray();
		for ( int height = 0; height < gridHeight; ++height ) 
		{
			JSONArray row = new JSONArray();
			JSONArray portalRow = new JSONArray();
			for ( int width = 0; width < gridWidth; ++width ) 
			{
				// Unlike piece hazards, cell hazards are merged with bitwise OR, so one cell can
				// carry several at once, for example a single back hazard, a right driftwood and a
				// current.
				StaticHazards cellHazards = StaticHazards.None;
				int cellIndex = width + height * gridWidth;
				Cell cell =cellArray[ cellIndex ];


				// Rear and front amounts map only 1 and 2, and any other amount adds no flag.
				if(cell.AmountOfRearHazard() == 1 )
				{
					cellHazards |= StaticHazards.SingleBackHazard;
				}
				else if(cell.AmountOfRearHazard() == 2 )
				{
					cellHazards |= StaticHazards.DoubleBackHazard;
				}
				
				if(cell.AmountOfFrontHazard() == 1 )
				{
					cellHazards |= StaticHazards.SingleFrontHazard;
				}
				else if(cell.AmountOfFrontHazard() == 2 )
				{
					cellHazards |= StaticHazards.DoubleFrontHazard;
				}

				if(cell.HasBottomDriftWood() )
				{
					cellHazards |= StaticHazards.DriftwoodBottomHazard;
				}

				if(cell.HasRightDriftWood() )
				{
					cellHazards |= StaticHazards.DriftwoodRightHazard;
				}	

				// CCW is checked first, so a cell reporting both whirlpool directions records only
				// CCW.
				if(cell.HasWhirlpoolCCW() )
				{
					cellHazards |= StaticHazards.WhirlPoolHazardCCW;
				}
				else if(cell.HasWhirlpoolCW())
				{
					cellHazards |= StaticHazards.WhirlPoolHazardCW;
				}

				// A current whose direction is none of the four listed adds no flag.
				if(cell.HasCurrent())
				{

					if(cell.GetCurrentDirection() == CurrentHazardHandler.Direction.Up )
					{
						cellHazards |= StaticHazards.CurrentUp;
					}
					else if( cell.GetCurrentDirection() == CurrentHazardHandler.Direction.Down )
					{
						cellHazards |= StaticHazards.CurrentDown;
					}
					else if( cell.GetCurrentDirection() == CurrentHazardHandler.Direction.Left )
					{
						cellHazards |= StaticHazards.CurrentLeft;
					}
					else if( cell.GetCurrentDirection() == CurrentHazardHandler.Direction.Right )
					{
						cellHazards |= StaticHazards.CurrentRight;
					}
				}

				// Each portal flag is named for the side opposite its direction: DOWN becomes Top,
				// UP becomes Base, RIGHT becomes Left and LEFT becomes Right. In portals are
				// checked first, so a cell reporting both kinds records only the in portal.
				if(cell.HasInPortal())
				{
					switch(cell.GetPortalDirection())
					{
					case Cell.Direction.DOWN:
						cellHazards |= StaticHazards.TopPortalInHazard;
						break;
					case Cell.Direction.UP:
						cellHazards |= StaticHazards.BasePortalInHazard;
						break;
					case Cell.Direction.RIGHT:
						cellHazards |= StaticHazards.LeftPortalInHazard;
						break;
					case Cell.Direction.LEFT:
						cellHazards |= StaticHazards.RightPortalInHazard;
						break;
					}

					// The portal ID is written as a string. A cell without a portal gets "-1", so
					// every portal row keeps gridWidth entries in step with the hazard row.
					portalRow.Add(cell.getPortalID() + "");
				}
				else if(cell.HasOutPortal())
				{
					switch(cell.GetPortalDirection())
					{
					case Cell.Direction.DOWN:
						cellHazards |= StaticHazards.TopPortalOutHazard;
						break;
					case Cell.Direction.UP:
						cellHazards |= StaticHazards.BasePortalOutHazard;
						break;
					case Cell.Direction.RIGHT:
						cellHazards |= StaticHazards.LeftPortalOutHazard;
						break;
					case Cell.Direction.LEFT:
						cellHazards |= StaticHazards.RightPortalOutHazard;
						break;
					}
					portalRow.Add(cell.getPortalID() + "");
				}
				else
				{
					portalRow.Add("-1");
				}

				// Written as the enum's ToString text, which the reader passes to Enum.Parse.
				row.Add( cellHazards.ToString() );
			}

			hazardArray.Add( row );
			portalIDsArray.Add( portalRow );
		}
		json.Add( "StaticHazards", hazardArray );
		json.Add( "portalIDs", portalIDsArray);

		// Both the Moves and the Time parameters are written for every end condition, and the
		// reader reads both back.
		json.Add( "EndCondition", winConditions.EndCondition.ToString() );
		JSONClass endConditionParams = new JSONClass();
		endConditionParams[ "Moves" ] = winConditions.Moves.NumberOfMoves.ToString();
		endConditionParams[ "Time" ] = winConditions.Timed.TimeAvailable.ToString();
		json.Add( "EndConditionParameters", endConditionParams );

		json.Add( "GameMode", winConditions.GameMode.ToString() );
		// GameModeParameters is always added, as an empty object for None or for a mode the switch
		// does not list, so the key is present in every file.
		JSONClass gameModeParams = new JSONClass();
		switch (winConditions.GameMode )
		{
		case eGameModes.None:
			// nothing to do, empty class
			break;
		case eGameModes.Collection:
			// Each of the first UniqueItemsToCollect slots becomes a key named after its item
			// type, with the required count as the value. MaxCollectables and ChanceToSpawn are
			// stored in the same object, which is why the reader skips those two keys when it
			// rebuilds the items. Two slots of the same type share one key.
			for ( int itemIndex = 0; itemIndex < winConditions.Collection.UniqueItemsToCollect; ++itemIndex )
			{
				gameModeParams.Add( winConditions.Collection.ItemTypes[ itemIndex ].ToString(), winConditions.Collection.ItemsRequired[ itemIndex ].ToString() );
			}
			gameModeParams.Add( "MaxCollectables", winConditions.Collection.maxCollectables.ToString() );
			gameModeParams.Add( "ChanceToSpawn", winConditions.Collection.chanceToSpawn.ToString() );
			break;
		case eGameModes.TugOWar:
			// The key is spelled DelineRate both here and in the reader, and the two must keep the
			// same spelling.
			gameModeParams.Add( "DelineRate", winConditions.TugOWar.DeclineRatePerSecond.ToString() );
			gameModeParams.Add( "BoostPerMatch", winConditions.TugOWar.BoostPerMatch.ToString() );
			break;
		case eGameModes.Limbo:
			gameModeParams.Add( "LimboBarRow", winConditions.Limbo.LimboBarRow.ToString () );
			break;
		default:
			break;
		}

		json.Add( "GameModeParameters", gameModeParams );

		// The three star thresholds and the score bar maximum are stored as separate string values
		// under Scores.
		JSONClass scoreData = new JSONClass();
		scoreData.Add( "Star1", winConditions.TargetScores.OneStar.ToString() );
		scoreData.Add( "Star2", winConditions.TargetScores.TwoStars.ToString() );
		scoreData.Add( "Star3", winConditions.TargetScores.ThreeStars.ToString() );
		scoreData.Add( "Max", winConditions.TargetScores.ScoreBarLimit.ToString() );
		json.Add( "Scores", scoreData );

		// HazardSpawning nests one object per spawned hazard kind, each with its own key names,
		// and the reader looks up these exact nested keys.
		JSONClass hazardSpawning = new JSONClass();
			JSONClass mineSpawning = new JSONClass();
			mineSpawning.Add( "MaxMines", winConditions.Options.maxMines.ToString() );
			mineSpawning.Add( "MineChance", winConditions.Options.mineChance.ToString() );
			mineSpawning.Add( "MineStart", winConditions.Options.mineStart.ToString() );
			hazardSpawning.Add( "Mines", mineSpawning );
			
			JSONClass plus5Spawning = new JSONClass();
			plus5Spawning.Add( "Plus5TimeBoundary", winConditions.Options.plus5TimeBoundary.ToString() );
			plus5Spawning.Add( "Plus5Chance", winConditions.Options.plus5Chance.ToString() );
			hazardSpawning.Add( "Plus5", plus5Spawning );
			
			JSONClass crabSpawning = new JSONClass();
			crabSpawning.Add( "MaxCrabs", winConditions.Options.maxCrabs.ToString() );
			crabSpawning.Add( "CrabsChance", winConditions.Options.crabsChance.ToString() );
			hazardSpawning.Add( "Crabs", crabSpawning );
			
			JSONClass coconutSpawning = new JSONClass();
			coconutSpawning.Add( "MaxCoconuts", winConditions.Options.maxCoconuts.ToString() );
			coconutSpawning.Add( "CoconutsChance", winConditions.Options.coconutsChance.ToString() );
			hazardSpawning.Add( "Coconuts", coconutSpawning );
			
			// Chest settings mix a max, a chance, bool content flags and two integers. The short
			// keys such as Max, Chance and Crabs only have to be unique within the Chests object.
			JSONClass chestSpawning = new JSONClass();
			chestSpawning.Add( "Max", winConditions.Options.maxChests.ToString() );
			chestSpawning.Add( "Chance", winConditions.Options.chestsChance.ToString() );
			chestSpawning.Add( "Good", winConditions.Options.goodChests.ToString() );
			chestSpawning.Add( "Bad", winConditions.Options.badChests.ToString() );
			chestSpawning.Add( "Mystery", winConditions.Options.mysteryChests.ToString() );
			chestSpawning.Add( "Crabs", winConditions.Options.chestsContainCrabs.ToString() );
			chestSpawning.Add( "Coconuts", winConditions.Options.chestsContainCoconuts.ToString() );
			chestSpawning.Add( "Goo", winConditions.Options.chestsContainGoo.ToString() );
			chestSpawning.Add( "Oysters", winConditions.Options.chestsContainOysters.ToString() );
			chestSpawning.Add( "Tiki", winConditions.Options.chestsContainTiki.ToString() );
			chestSpawning.Add( "Mines", winConditions.Options.chestsMineStartNumber.ToString() );
			chestSpawning.Add( "Stones", winConditions.Options.chestsStoneMaxStack.ToString() );
			hazardSpawning.Add( "Chests", chestSpawning );
			
			JSONClass pearlSpawning = new JSONClass();
			pearlSpawning.Add( "MaxPearls", winConditions.Options.maxPearls.ToString() );
			pearlSpawning.Add( "PearlsChance", winConditions.Options.pearlsChance.ToString() );
			hazardSpawning.Add( "Pearls", pearlSpawning );
			
			JSONClass tikiSpawning = new JSONClass();
			tikiSpawning.Add( "MaxTiki", winConditions.Options.maxTiki.ToString() );
			tikiSpawning.Add( "TikiChance", winConditions.Options.tikiChance.ToString() );
			hazardSpawning.Add( "Tiki", tikiSpawning );

			JSONClass oysterSpawning = new JSONClass();
			oysterSpawning.Add( "MaxOyster", winConditions.Options.maxOyster.ToString() );
			oysterSpawning.Add( "OysterChance", winConditions.Options.oysterChance.ToString() );
			hazardSpawning.Add( "Oyster", oysterSpawning );

			JSONClass turtleSpawning = new JSONClass();
			turtleSpawning.Add( "MaxTurtle", winConditions.Options.maxTurtle.ToString() );
			turtleSpawning.Add( "TurtleChance", winConditions.Options.turtleChance.ToString() );
			hazardSpawning.Add( "Turtle", turtleSpawning );

		json.Add( "HazardSpawning", hazardSpawning );

		// The two end requirements are written as bool strings and read back with AsBool.
		JSONClass endRequirements = new JSONClass();
		endRequirements.Add( "RequiresSand", winConditions.Options.RequiresAllSandRemoved.ToString() );
		endRequirements.Add( "RequiresCampFires", winConditions.Options.RequiresAllCampFiresLit.ToString() );
		json.Add( "EndRequirements", endRequirements );

		return json;
	}
	
	/// <summary>
	/// Serialises the level with GetLevelJSON and writes the text to Level Data/Level000.txt under
	/// EngineHost.ResourcesPath, replacing any existing file. The file name does not depend on the
	/// arguments, so every save goes to the same file; without its extension it matches the path
	/// LoadLevel(0) builds.
	/// </summary>
	public static void SaveLevel( int gridWidth, int gridHeight, List< PieceSpawner > spawnerArray, List< Cell > cellArray, List< PieceObject > pieceArray, WinConditions winConditions, int numberOfColoursEnabled, bool fixedColours ) 
	{ 
		JSONNode json = GetLevelJSON( gridWidth, gridHeight, spawnerArray, cellArray, pieceArray, winConditions, numberOfColoursEnabled, fixedColours );
		System.IO.File.WriteAllText( System.IO.Path.Combine( EngineHost.ResourcesPath, "Level Data/Level000.txt" ), json.ToString() );
	}


	/// <summary>
	/// Builds the same path as LoadLevel(int), with the number zero-padded to three digits (7 gives
	/// Level Data/Level007), and reports whether Resources.Load returns a TextAsset for it. The
	/// asset is loaded only to test that it exists.
	/// </summary>
	public static bool HasLevel( int levelNumber )
	{
		string levelFilePath = "Level Data/" + "Level" + levelNumber.ToString ( "000" );

		TextAsset levelTextAsset = ( TextAsset )Resources.Load( levelFilePath );

		return ( levelTextAsset != null );
	}

	/// <summary>
	/// Loads a text asset from a Resources path given without extension, parses it and converts the
	/// tree. If no asset is found it logs an error and returns null, so callers must handle null.
	/// </summary>
	public static LevelDataStruct LoadLevel( string fileName, bool useLoadPopup ) 
	{
		string levelJson;

		// Load the level definition from resources
		TextAsset levelTextAsset = ( TextAsset )Resources.Load( fileName );

		if( levelTextAsset == null ) {
			TorriRo.AVDebug.LogError( "Failed to load level from path: " + fileName );
			return null;
		}

		levelJson = levelTextAsset.text;

		// The parsed tree goes straight to GetLevelDataFromJSON; the parse result is not checked
		// before use.
		JSONNode jsonNode = JSON.Parse( levelJson );

		return GetLevelDataFromJSON( jsonNode );
	}

	/// <summary>
	/// Reverses GetLevelJSON. Size is read first because every grid section is sized and indexed
	/// from GridWidth and GridHeight, so each grid section must have at least GridHeight rows of
	/// GridWidth entries.
	/// </summary>
	public static LevelDataStruct GetLevelDataFromJSON( JSONNode json )
	{
		LevelDataStruct levelData = new LevelDataStruct();

		JSONNode gridSizeNode = json[ "Size" ];
		levelData.GridWidth = gridSizeNode[ 0 ].AsInt;
		levelData.GridHeight = gridSizeNode [ 1 ].AsInt;

		levelData.NumberOfColorsEnabled = json [ "ColorsEnabled" ].AsInt;

		levelData.fixedColors = json [ "FixedColors" ].AsBool;

		JSONNode spawnersNode = json [ "Spawners" ];
		// The array length comes from the file, so it matches however many spawners were saved.
		levelData.SpawnersEnabled = new bool[ spawnersNode.Count ];
		for ( int i = 0; i < spawnersNode.Count; ++i )
		{
			levelData.SpawnersEnabled [ i ] = spawnersNode [ i ].AsBool;
		}

		// Definitions
		JSONNode gridPiecesNode = json [ "GridPieces" ];
		// Each cell's raw string is copied in row-major order, with the JSONNode converted to its
		// string value. ParseRawDefinitions runs only after every cell has been filled.
		levelData.PiecesRawDefinition = new string[ levelData.GridWidth * levelData.GridHeight ];
		for ( int height = 0; height < levelData.GridHeight; ++height ) 
		{
			for ( int width = 0; width < levelData.GridWidth; ++width ) 
			{
				int cellIndex = width + height * levelData.GridWidth;
				levelData.PiecesRawDefinition[ cellIndex ] = gridPiecesNode[ height ][width];
			}
		}
		levelData.ParseRawDefinitions();

		// Time Bonuses
		JSONNode timeBonusesNode = json ["TimeBonuses"];
		// The list is created even when the key is missing, so later code gets an empty list
		// instead of null. Entries are the row-major cell indices that GetLevelJSON wrote.
		levelData.TimeBonusRawDefinitions = new List< int >();
		if(timeBonusesNode != null)
		{
			for(int i =0; i < timeBonusesNode.Count; ++i)
			{
				levelData.TimeBonusRawDefinitions.Add( timeBonusesNode[ i ].AsInt );
			}
		}
		
		// Piece Hazards
		JSONNode pieceHazardsNode = json [ "PieceHazards" ];
		// If the section is missing, PieceHazardData is not assigned here and keeps whatever new
		// LevelDataStruct() gave it. A name that PieceHazards does not define makes Enum.Parse
		// throw.
		if(pieceHazardsNode != null)
		{
			levelData.PieceHazardData = new PieceHazards[ levelData.GridWidth * levelData.GridHeight ];
			for ( int height = 0; height < levelData.GridHeight; ++height ) 
			{
				for ( int width = 0; width < levelData.GridWidth; ++width ) 
				{
					int cellIndex = width + height * levelData.GridWidth;
					levelData.PieceHazardData[ cellIndex ] = (PieceHazards)System.Enum.Parse(typeof(PieceHazards), pieceHazardsNode[height][width] ); 
				}
			}
		}

		// Hazards
		JSONNode hazardsNode = json [ "StaticHazards" ];
		// Unlike piece hazards, this section has no null check, so every file is expected to
		// contain StaticHazards.
		levelData.HazardData = new StaticHazards[ levelData.GridWidth * levelData.GridHeight ];
		for ( int height = 0; height < levelData.GridHeight; ++height ) 
		{
			for ( int width = 0; width < levelData.GridWidth; ++width ) 
			{
				int cellIndex = width + height * levelData.GridWidth;
				levelData.HazardData[ cellIndex ] = (StaticHazards)System.Enum.Parse(typeof(StaticHazards), hazardsNode[height][width] );
			}
		}

		// PortalIDs
		JSONNode portalNode = json[ "portalIDs" ];
		// Handled like piece hazards when missing. For cells without a portal, "-1" parses to -1.
		if(portalNode != null )
		{
			levelData.PortalIDs = new int[ levelData.GridWidth * levelData.GridHeight ];
			for ( int height = 0; height < levelData.GridHeight; ++height ) 
			{
				for ( int width = 0; width < levelData.GridWidth; ++width ) 
				{
					int cellIndex = width + height * levelData.GridWidth;
					levelData.PortalIDs[ cellIndex ] = int.Parse(portalNode[height][width]);
				}
			}
		}
		
		// A fresh WinConditions is filled from the file. The end condition and game mode are read
		// by enum name, so an unknown name makes Enum.Parse throw.
		WinConditions winConditions = new WinConditions();
		
		// Winning Conditions
		winConditions.EndCondition = (eGameEndCondition)System.Enum.Parse(typeof(eGameEndCondition), json [ "EndCondition" ] );

		JSONNode endConditionParams = json[ "EndConditionParameters" ];
		
		winConditions.Moves.NumberOfMoves = endConditionParams [ "Moves" ].AsInt;
		winConditions.Timed.TimeAvailable = endConditionParams [ "Time" ].AsInt;

		// The game mode has to be known before the switch below decides which parameter keys to
		// read.
		winConditions.GameMode = (eGameModes)System.Enum.Parse( typeof( eGameModes ), json [ "GameMode" ] );

		
		JSONNode gameModeParams = json [ "GameModeParameters" ];
		switch ( winConditions.GameMode ) 
		{
		// Collection items are rebuilt by walking the object's keys in order and skipping the two
		// settings keys. A key that parses to eCollectableTypes.None is written into the current
		// slot but does not advance itemIndex, so the next item overwrites it: two real types with
		// a None key between them fill slots 0 and 1 and give UniqueItemsToCollect 2.
		case eGameModes.Collection:
			winConditions.Collection = new WinConditions.CollectionConditions();

			int itemIndex = 0;
			// The Get item at index method doesn't work, iterate through the items and take them until we have filled them all
			foreach ( KeyValuePair< string, JSONNode > collectable in gameModeParams.AsObject ) 
			{
				if( collectable.Key == "MaxCollectables" ) {
					continue;
				}
				else if( collectable.Key == "ChanceToSpawn" ) {
					continue;
				}
				winConditions.Collection.ItemTypes[ itemIndex ] = (eCollectableTypes)System.Enum.Parse( typeof( eCollectableTypes ), collectable.Key );
				winConditions.Collection.ItemsRequired[ itemIndex ] = collectable.Value.AsInt;
				
				if( winConditions.Collection.ItemTypes[ itemIndex ] != eCollectableTypes.None ) {
					++itemIndex;
				}
			}
			winConditions.Collection.UniqueItemsToCollect = itemIndex;
			winConditions.Collection.maxCollectables = gameModeParams[ "MaxCollectables" ].AsInt;
			winConditions.Collection.chanceToSpawn = gameModeParams["ChanceToSpawn"].AsFloat;
		break;
		case eGameModes.TugOWar:
			// Modes other than Collection, TugOWar and Limbo leave the defaults that new
			// WinConditions() set.
			winConditions.TugOWar = new WinConditions.TugOWarConditions();
			winConditions.TugOWar.DeclineRatePerSecond = gameModeParams[ "DelineRate" ].AsFloat;
			winConditions.TugOWar.BoostPerMatch = gameModeParams[ "BoostPerMatch" ].AsFloat;
		break;
		case eGameModes.Limbo:
			winConditions.Limbo = new WinConditions.LimboConditions();
			winConditions.Limbo.LimboBarRow = gameModeParams[ "LimboBarRow" ].AsInt;
		break;
		default:
			break;
		}
		
		// Scores
		JSONNode scoreDataNode = json [ "Scores" ];
		// The star thresholds are read from the same keys GetLevelJSON writes under Scores.
		winConditions.TargetScores.OneStar = scoreDataNode [ "Star1" ].AsInt;
		winConditions.TargetScores.TwoStars = scoreDataNode [ "Star2" ].AsInt;
		winConditions.TargetScores.ThreeStars = scoreDataNode [ "Star3" ].AsInt;
		winConditions.TargetScores.ScoreBarLimit = scoreDataNode [ "Max" ].AsInt;
		
		// HazardSpawning

		JSONNode hazardSpawning = json [ "HazardSpawning" ];

			// These spawning sections are read without null checks, so every file is expected to
			// contain Mines, Plus5, Crabs, Coconuts, Chests, Pearls, Tiki and Oyster.
			JSONNode mineSpawning = hazardSpawning [ "Mines" ];
			winConditions.Options.maxMines = mineSpawning [ "MaxMines" ].AsInt;
			winConditions.Options.mineChance = mineSpawning [ "MineChance" ].AsFloat;
			winConditions.Options.mineStart = mineSpawning [ "MineStart" ].AsInt;
			
			JSONNode plus5Spawning = hazardSpawning [ "Plus5" ];
			winConditions.Options.plus5TimeBoundary = plus5Spawning [ "Plus5TimeBoundary" ].AsInt;
			winConditions.Options.plus5Chance = plus5Spawning [ "Plus5Chance" ].AsFloat;
			
			JSONNode crabSpawning = hazardSpawning [ "Crabs" ];
			winConditions.Options.maxCrabs = crabSpawning [ "MaxCrabs" ].AsInt;
			winConditions.Options.crabsChance = crabSpawning [ "CrabsChance" ].AsFloat;
			
			JSONNode coconutSpawning = hazardSpawning [ "Coconuts" ];
			winConditions.Options.maxCoconuts = coconutSpawning [ "MaxCoconuts" ].AsInt;
			winConditions.Options.coconutsChance = coconutSpawning [ "CoconutsChance" ].AsFloat;
			
			JSONNode chestSpawning = hazardSpawning [ "Chests" ];
			winConditions.Options.maxChests = chestSpawning [ "Max" ].AsInt;
			winConditions.Options.chestsChance = chestSpawning [ "Chance" ].AsFloat;
			winConditions.Options.goodChests = chestSpawning [ "Good" ].AsBool;
			winConditions.Options.badChests = chestSpawning [ "Bad" ].AsBool;
			winConditions.Options.mysteryChests = chestSpawning [ "Mystery" ].AsBool;
			winConditions.Options.chestsContainCrabs = chestSpawning [ "Crabs" ].AsBool;
			winConditions.Options.chestsContainCoconuts = chestSpawning [ "Coconuts" ].AsBool;
			winConditions.Options.chestsContainGoo = chestSpawning [ "Goo" ].AsBool;
			winConditions.Options.chestsContainOysters = chestSpawning [ "Oysters" ].AsBool;
			winConditions.Options.chestsContainTiki = chestSpawning [ "Tiki" ].AsBool;
			winConditions.Options.chestsMineStartNumber = chestSpawning [ "Mines" ].AsInt;
			winConditions.Options.chestsStoneMaxStack = chestSpawning [ "Stones" ].AsInt;
			
			JSONNode pearlSpawning = hazardSpawning [ "Pearls" ];
			winConditions.Options.maxPearls = pearlSpawning [ "MaxPearls" ].AsInt;
			winConditions.Options.pearlsChance = pearlSpawning [ "PearlsChance" ].AsFloat;
			
			JSONNode tikiSpawning = hazardSpawning [ "Tiki" ];
			winConditions.Options.maxTiki = tikiSpawning [ "MaxTiki" ].AsInt;
			winConditions.Options.tikiChance = tikiSpawning [ "TikiChance" ].AsFloat;

			JSONNode oysterSpawning = hazardSpawning [ "Oyster" ];
			winConditions.Options.maxOyster = oysterSpawning [ "MaxOyster" ].AsInt;
			winConditions.Options.oysterChance = oysterSpawning [ "OysterChance" ].AsFloat;

			JSONNode turtleSpawning = hazardSpawning [ "Turtle" ];
			// Turtle settings are optional; when they are missing, maxTurtle and turtleChance keep
			// their defaults.
			if(turtleSpawning != null)
			{
				winConditions.Options.maxTurtle = turtleSpawning[ "MaxTurtle" ].AsInt;
				winConditions.Options.turtleChance = turtleSpawning[ "TurtleChance" ].AsFloat;
			}
		
		levelData.winConditions = winConditions;

		// EndRequirments
		JSONNode endNode = json["EndRequirements"];
		// Reads the two end requirements that GetLevelJSON stores under EndRequirements.
		winConditions.Options.RequiresAllSandRemoved = endNode [ "RequiresSand" ].AsBool;
		winConditions.Options.RequiresAllCampFiresLit = endNode [ "RequiresCampFires" ].AsBool;
		
		return levelData;
	}

	/// <summary>
	/// Builds the zero-padded Resources path (level 12 gives Level Data/Level012) and hands it to
	/// LoadLevel(string, bool). It returns null, after logging, when no asset exists for that
	/// level.
	/// </summary>
	public static LevelDataStruct LoadLevel( int levelNumber )
	{
		bool isUserSelection = false;	// not used ( boolean placeholder )
		string currentLevelFilePath = "Level Data/" + "Level" + levelNumber.ToString( "000" );
		
		return LoadLevel( currentLevelFilePath, isUserSelection );
	}
}
