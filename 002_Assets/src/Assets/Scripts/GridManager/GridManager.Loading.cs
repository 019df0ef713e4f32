/*
 * Builds a playing grid from level data and keeps it filled during play. LoadCellsAndPieces
 * disables cells, generates the level, then walks every coordinate to attach cell hazards and
 * reshape each piece from the level's definitions. Currents, whirlpools and portals are recorded
 * in lists as it goes. Currents are then resolved in separate passes, and portal IDs, time bonuses
 * and bottom collectors are applied last. SpawnColumnPieces refills empty enabled cells in a
 * column with random pieces, each of which may be turned into a hazard by chance, capped against
 * that hazard's current board count. The remaining methods add or remove single cells for the
 * editor, resume or tear down a level, snap pieces to their cells and switch editor mode on and
 * off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorriRo;
using UnityEngine;

public partial class GridManager : Singleton<GridManager>
{
	/// <summary>
	/// When true, pieces added by AddCellAndPieceAtPosition are drawn half transparent.
	/// </summary>
	public bool GridCellsEditable{ get; set; }
	/// <summary>
	/// Set by StartEditorMode and cleared by StopEditorMode; GetIsLevelEditorMode reads it.
	/// </summary>
	public bool LevelEditorMode{ get; set; }
	public bool UnitTestMode{ get; set; }

	/// <summary>
	/// Applies a level definition to the grid. With keepPieceConfiguration set, each piece takes
	/// the level's stored color and becomes basic before specials and hazards are applied; when
	/// false, the piece keeps the type it already has.
	/// </summary>
	public void LoadCellsAndPieces(LevelDataStruct levelData, bool keepPieceConfiguration)
	{
		// levelData.SpawnersEnabled is read by spawner position, so it needs at least as many
		// entries as spawnerArray.
		for (int x = 0; x < spawnerArray.Count; x++) 
			spawnerArray[x].SetSpawnerEnabled(levelData.SpawnersEnabled[x]);
		
		// Only disables cells whose raw definition matches the disabled marker; nothing here
		// re-enables a cell.
		for (int i = 0; i < cellArray.Count; i++) 
		{
			if (levelData.PiecesRawDefinition[i].ToString() == Cell.DisabledIndicator)
			{
				cellArray[i].SetCellEnabled(false);
			}
		}
		
		// Runs after cells are disabled and before any hazard or piece data is read.
		GenerateLevel();
		
		// The current and whirlpool lists and counters are emptied so a reload does not keep those
		// hazards from an earlier load.
		currentHazards.Clear();
		AmountOfCurrentHazards = 0;
		whirlpoolHazards.Clear();
		AmountOfWhirlpoolHazards = 0;
		
		for (int y = 0; y < levelData.GridHeight; y++) 
		{
			for (int x = 0; x < levelData.GridWidth; x++) 
			{
				// arrayIndex is shared by HazardData, PiecesDefinitions, PieceHazardData and
				// cellArray, so all four must use the same coordinate-to-index layout.
				int arrayIndex = GridManager.Instance.GetIndexFromCoordinates(x, y);
				PieceObject pieceObject = GetPieceForCoordinates(x, y);		
				Cell cellObject = GetCellForCoordinates(x, y);
				StaticHazards hazardData = levelData.HazardData[arrayIndex];
				
				
				// HazardData is tested as a flag set: (hazardData & flag) == flag holds only when
				// every bit of that flag is present, so one cell can carry several hazards.
				// Driftwood is added even to disabled cells or cells without a piece, while every
				// hazard below needs both an enabled cell and a piece.
				if ((hazardData & StaticHazards.DriftwoodBottomHazard) == StaticHazards.DriftwoodBottomHazard)
				{
					cellArray[arrayIndex].AddDriftwoodBottom();

				}
				if ((hazardData & StaticHazards.DriftwoodRightHazard) == StaticHazards.DriftwoodRightHazard)
				{
					cellArray[arrayIndex].AddDriftwoodRight();
				}

				if (cellObject.CellIsEnabled() && pieceObject != null)
				{
					
					// Each else-if chain keeps just the first match: a cell flagged with both
					// single and double back hazards gets only AddRearHazard(1).
					if ((hazardData & StaticHazards.SingleBackHazard) == StaticHazards.SingleBackHazard)
					{
						cellArray[arrayIndex].AddRearHazard(1);
					}
					else if ((hazardData & StaticHazards.DoubleBackHazard) == StaticHazards.DoubleBackHazard)
					{	
						cellArray[arrayIndex].AddRearHazard(2);
					}
					
					if ((hazardData & StaticHazards.SingleFrontHazard) == StaticHazards.SingleFrontHazard)
					{
						cellArray[arrayIndex].AddFrontHazard(1);
					}
					else if ((hazardData & StaticHazards.DoubleFrontHazard) == StaticHazards.DoubleFrontHazard)
					{
						cellArray[arrayIndex].AddFrontHazard(2);
					}
					
					// Whirlpools, currents and portals are also recorded in lists with counters,
					// so later passes can reach them without scanning the grid.
					if ((hazardData & StaticHazards.WhirlPoolHazardCCW) == StaticHazards.WhirlPoolHazardCCW)
					{
						cellArray[arrayIndex].AddWhirlPoolCCW();
						whirlpoolHazards.Add(cellArray[arrayIndex]);
						AmountOfWhirlpoolHazards ++;
					}
					else if ((hazardData & StaticHazards.WhirlPoolHazardCW) == StaticHazards.WhirlPoolHazardCW)
					{
						cellArray[arrayIndex].AddWhirlPoolCW();
						whirlpoolHazards.Add(cellArray[arrayIndex]);
						AmountOfWhirlpoolHazards ++;
					}
					
					// Only one current direction is kept, checked in the order up, right, down,
					// left.
					if ((hazardData & StaticHazards.CurrentUp) == StaticHazards.CurrentUp)
					{
						cellArray[arrayIndex].AddCurrent();
						cellArray[arrayIndex].SetCurrentDirection(CurrentHazardHandler.Direction.Up);
						currentHazards.Add(cellArray[arrayIndex]);
						AmountOfCurrentHazards ++;
					}
					else if ((hazardData & StaticHazards.CurrentRight) == StaticHazards.CurrentRight)
					{
						cellArray[arrayIndex].AddCurrent();
						cellArray[arrayIndex].SetCurrentDirection(CurrentHazardHandler.Direction.Right);
						currentHazards.Add(cellArray[arrayIndex]);
						AmountOfCurrentHazards ++;
					}
					else if ((hazardData & StaticHazards.CurrentDown) == StaticHazards.CurrentDown)
					{
						cellArray[arrayIndex].AddCurrent();
						cellArray[arrayIndex].SetCurrentDirection(CurrentHazardHandler.Direction.Down);
						currentHazards.Add(cellArray[arrayIndex]);
						AmountOfCurrentHazards ++;
					}
					else if ((hazardData & StaticHazards.CurrentLeft) == StaticHazards.CurrentLeft)
					{
						cellArray[arrayIndex].AddCurrent();
						cellArray[arrayIndex].SetCurrentDirection(CurrentHazardHandler.Direction.Left);
						currentHazards.Add(cellArray[arrayIndex]);
						AmountOfCurrentHazards ++;
					}
					
					// The portal direction is the side opposite its name: a top in-portal gets
					// DOWN, a base one UP, right gets LEFT and left gets RIGHT.
					if ((hazardData & StaticHazards.TopPortalInHazard) == StaticHazards.TopPortalInHazard)
					{
						cellArray[arrayIndex].AddInPortal();
						cellArray[arrayIndex].SetPortalDirection(Cell.Direction.DOWN);
						inPortalHazards.Add(cellArray[arrayIndex]);
						AmountOfInPortalHazards ++;
					}
					else if ((hazardData & StaticHazards.BasePortalInHazard) == StaticHazards.BasePortalInHazard)
					{
						cellArray[arrayIndex].AddInPortal();
						cellArray[arrayIndex].SetPortalDirection(Cell.Direction.UP);
						inPortalHazards.Add(cellArray[arrayIndex]);
						AmountOfInPortalHazards ++;
					}
					else if ((hazardData & StaticHazards.RightPortalInHazard) == StaticHazards.RightPortalInHazard)
					{
						cellArray[arrayIndex].AddInPortal();
						cellArray[arrayIndex].SetPortalDirection(Cell.Direction.LEFT);
						inPortalHazards.Add(cellArray[arrayIndex]);
						AmountOfInPortalHazards ++;
					}
					else if ((hazardData & StaticHazards.LeftPortalInHazard) == StaticHazards.LeftPortalInHazard)
					{
						cellArray[arrayIndex].AddInPortal();
						cellArray[arrayIndex].SetPortalDirection(Cell.Direction.RIGHT);
						inPortalHazards.Add(cellArray[arrayIndex]);
						AmountOfInPortalHazards ++;
					}
					
					// A cell can hold both an in and an out portal; the out portal's
					// SetPortalDirection runs second, so its direction is the one last set.
					if ((hazardData & StaticHazards.TopPortalOutHazard) == StaticHazards.TopPortalOutHazard)
					{
						cellArray[arrayIndex].AddOutPortal();
						cellArray[arrayIndex].SetPortalDirection(Cell.Direction.DOWN);
						outPortalHazards.Add(cellArray[arrayIndex]);
						AmountOfOutPortalHazards ++;
					}
					else if ((hazardData & StaticHazards.BasePortalOutHazard) == StaticHazards.BasePortalOutHazard)
					{
						cellArray[arrayIndex].AddOutPortal();
						cellArray[arrayIndex].SetPortalDirection(Cell.Direction.UP);
						outPortalHazards.Add(cellArray[arrayIndex]);
						AmountOfOutPortalHazards ++;
					}
					else if ((hazardData & StaticHazards.RightPortalOutHazard) == StaticHazards.RightPortalOutHazard)
					{
						cellArray[arrayIndex].AddOutPortal();
						cellArray[arrayIndex].SetPortalDirection(Cell.Direction.LEFT);
						outPortalHazards.Add(cellArray[arrayIndex]);
						AmountOfOutPortalHazards ++;
					}
					else if ((hazardData & StaticHazards.LeftPortalOutHazard) == StaticHazards.LeftPortalOutHazard)
					{
						cellArray[arrayIndex].AddOutPortal();
						cellArray[arrayIndex].SetPortalDirection(Cell.Direction.RIGHT);
						outPortalHazards.Add(cellArray[arrayIndex]);
						AmountOfOutPortalHazards ++;
					}
				
					
					// A cell whose raw definition is the empty marker loses its generated piece,
					// which is taken out of the array before its GameObject is destroyed.
					if (cellObject != null && levelData.PiecesRawDefinition[GetIndexFromCoordinates(pieceObject.GridCoords)].ToString() == Cell.EmptyIndicator )
					{
						RemovePieceFromArray(pieceObject);
						Destroy(pieceObject.gameObject);
					}
					else
					{
						if (keepPieceConfiguration)
						{
							pieceObject.SetPieceType(levelData.PiecesDefinitions[arrayIndex].PieceColor);
							pieceObject.ConvertToBasic();
						}
						
						// At most one special applies, in priority order bomb, line remover,
						// colour remover.
						if (levelData.PiecesDefinitions[arrayIndex].IsBomb)
						{
							pieceObject.ConvertToBomb();
						}
						else if (levelData.PiecesDefinitions[arrayIndex].IsLineRemover)
						{
							pieceObject.ConvertToLineRemover(levelData.PiecesDefinitions[arrayIndex].RemoverDirection);
						}
						else if (levelData.PiecesDefinitions[arrayIndex].IsColourRemover)
						{
							pieceObject.ConvertToColorRemover();
						}
						// Piece hazard data is optional; when it is null, pieces get no piece
						// hazards. The value is compared by equality, not tested as flags.
						if (levelData.PieceHazardData != null)
						{
							PieceHazards hazard = levelData.PieceHazardData[arrayIndex];
							if (hazard == PieceHazards.StackedHazard1)
							{
								pieceObject.ConvertToStackableHazard(1);
							}
							if (hazard == PieceHazards.StackedHazard2)
							{
								pieceObject.ConvertToStackableHazard(2);
							}
							if (hazard == PieceHazards.StackedHazard3)
							{
								pieceObject.ConvertToStackableHazard(3);
							}
							if (hazard == PieceHazards.StackedHazard4)
							{
								pieceObject.ConvertToStackableHazard(4);
							}
							if (hazard == PieceHazards.StackedHazard5)
							{
								pieceObject.ConvertToStackableHazard(5);
							}

							if (hazard == PieceHazards.BonfireUnlit)
							{
								pieceObject.ConvertToBonfire(false);
							}
							if (hazard == PieceHazards.BonfireLit)
							{
								pieceObject.ConvertToBonfire(true);
							}
							
							if (hazard == PieceHazards.BottomCollectable1)
							{
								pieceObject.ConvertToBottomCollectable(eCollectableTypes.BottomCollectable1);
							}
							if (hazard == PieceHazards.BottomCollectable2)
							{
								pieceObject.ConvertToBottomCollectable(eCollectableTypes.BottomCollectable2);
							}
							if (hazard == PieceHazards.BottomCollectable3)
							{
								pieceObject.ConvertToBottomCollectable(eCollectableTypes.BottomCollectable3);
							}
							if (hazard == PieceHazards.BottomCollectable4)
							{
								pieceObject.ConvertToBottomCollectable(eCollectableTypes.BottomCollectable4);
							}
							
							if (hazard == PieceHazards.MarshmallowWhite)
							{
								pieceObject.ConvertToMarshmallow(eCollectableTypes.MarshmallowWhite);
							}
							else if (hazard == PieceHazards.MarshmallowPink)
							{
								pieceObject.ConvertToMarshmallow(eCollectableTypes.MarshmallowPink);
							}
							
							if (hazard == PieceHazards.SwappingHazard)
							{
								pieceObject.ConvertToSwappingHazard();
							}
							
							if (hazard == PieceHazards.BreakingHazard)
							{
								pieceObject.ConvertToBreakingHazard();
							}
							
							if (hazard == PieceHazards.OysterPearl)
							{
								pieceObject.ConvertToOysterPearl();
							}
							if (hazard == PieceHazards.ExplodingHazard)
							{
								// Mines placed from level data pass
								// winConditions.Options.mineStart, the same value
								// SpawnColumnPieces passes for random mines.
								pieceObject.ConvertToExplodingHazard(winConditions.Options.mineStart);
							}

							if (hazard == PieceHazards.SpawningHazardGood)
							{
								pieceObject.ConvertToSpawningHazard(PieceObject.SpawningHazardType.Good);
							}
							if (hazard == PieceHazards.SpawningHazardBad)
							{
								pieceObject.ConvertToSpawningHazard(PieceObject.SpawningHazardType.Bad);
							}
							if (hazard == PieceHazards.SpawningHazardMystery)
							{
								pieceObject.ConvertToSpawningHazard(PieceObject.SpawningHazardType.Mystery);
							}
							if (hazard == PieceHazards.ColorChangingHazard)
							{
								pieceObject.ConvertToColorChangingHazard();
							}
							if (hazard == PieceHazards.TowerHazard)
							{
								pieceObject.ConvertToTowerHazard();
							}
								
							if (hazard == PieceHazards.SpreadingHazard)
							{
								pieceObject.ConvertToSpreadingHazard(true);
							}
							if (hazard == PieceHazards.SpreadingHazardGenerator)
							{
								pieceObject.ConvertToSpreadingHazardGenerator();
							}
							if (hazard == PieceHazards.ColorSpawningHazard)
							{
								pieceObject.ConvertToColorSpawningHazard();
							}
							if (hazard == PieceHazards.TurtleHazard)
							{
								pieceObject.ConvertToTurtleHazard();
							}
						}
					}
				}
			}
		}
		
		
		
		// The three current steps run as separate loops. Every current finishes one step before
		// any current starts the next, so the portal step and the visuals can draw on results
		// already computed for all currents.
		for (int i = 0; i < currentHazards.Count; i++)
		{
			currentHazards[i].CurrentHazard.CalculateToAndFrom();
		}
		
		for (int i = 0; i < currentHazards.Count; i++)
		{
			currentHazards[i].CurrentHazard.CalculateToAndFromWithPortal();
		}
		
		for (int i = 0; i < currentHazards.Count; i++)
		{
			currentHazards[i].CurrentHazard.SetUpCurrentVisuals();
		}
		
		// Portal IDs are assigned in a second sweep, after every portal has been added, and only
		// to cells holding an in or an out portal.
		for (int y = 0; y < levelData.GridHeight; y++) 
		{
			for (int x = 0; x < levelData.GridWidth; x++) 
			{
				int arrayIndex = GridManager.Instance.GetIndexFromCoordinates(x, y);
				Cell cellObject = GetCellForCoordinates(x, y);
				if (cellObject.HasInPortal() || cellObject.HasOutPortal())
				{
					
					
					cellObject.SetPortalID(levelData.PortalIDs[arrayIndex]);
				}
			}
		}
		
		// TimeBonusRawDefinitions holds pieceArray indices, and each listed piece becomes a plus-5
		// piece. Every index must therefore point at a piece that still exists after the
		// empty-cell removal above.
		for (int i = 0; i<levelData.TimeBonusRawDefinitions.Count; i++)
		{
			pieceArray[levelData.TimeBonusRawDefinitions[i]].ConvertToPlus5Piece();
		}
		
		// This sweep uses the grid's own gridWidth and gridHeight rather than the level's
		// dimensions.
		for (int y = 0; y < gridHeight; y++) 
		{
			for (int x = 0; x < gridWidth; x++) 
			{
				MoveBottomCollectors(x, y);
			}
		}
	}
	
	
	
	
	/// <summary>
	/// Returns true if anything from row upward in the column stops pieces from falling into row;
	/// j+1 is taken as the row above. With gridHeight 5 and row 2, rows 2, 3 and 4 are checked, and
	/// row 4, having no row above, skips the driftwood test.
	/// </summary>
	private bool AreAnyBlockedPiecesAbove(int column, int row)
	{
		for (int j=row;j<gridHeight;j++)
		{
			Cell cell= GetCellForCoordinates(column, j);
			// Keeps GetCellForCoordinates from being asked for a row past the top.
			if (j + 1 < gridHeight)
			{
				Cell cellAbove= GetCellForCoordinates(column, j+1);
				if (cellAbove.HasBottomDriftWood() || PortalBlocking(column, j))
				{
					return true;
				}
			}

			if (cell.IsBlocked() || PortalBlocking(column, row))
			{
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Fills every empty enabled cell of a column, from the bottom row up, with a random piece that
    /// falls into place. Rows with a blocker above are skipped.
    /// </summary>
    public void SpawnColumnPieces(int column)
	{
		GameObject pieceParent = allPieces;
		float offsetYFromGrid = pieceVerticalSpacing;
		for (int y = 0;y<gridHeight;y++)
		{
			int index = GetIndexFromCoordinates(column, y);
			if (AreAnyBlockedPiecesAbove(column, y))
			{
				continue;
			}
			
			// index/gridWidth is used as the row, which holds for a row-major index y*gridWidth+x.
			// With gridWidth 8, column 3 and row 2 the index is 19, and 19/8 gives 2.
			if (pieceArray[index] == null && GetCellForCoordinates(column, index/gridWidth).CellIsEnabled())
			{
                // Counts are refreshed before every new piece, so the caps below compare against
                // counts taken at that moment.
                UpdateAllPieceCounts();
				
				PieceObject piece = Instantiate(piecePrefab);
				piece.InitRandom(column, index/gridWidth, numberOfColorsEnabled);
				piece.transform.parent = pieceParent.transform;
				
				// Each random hazard follows one pattern: it is allowed only while the board's
				// count is under its maximum, then applied when a draw from Random.Range(0f, 1f)
				// falls below its chance. With maxMines 3 and 3 mines present, no mine is added. A
				// mineChance of 0.1 converts about one piece in ten, and 0 never converts.
				bool canHaveMines = winConditions.Options.maxMines > GridManager.Instance.AmountOfExplodingHazards;
				if (canHaveMines)
				{
					float chance = UnityEngine.Random.Range(0f, 1f);
					if (chance < winConditions.Options.mineChance)
					{
						piece.ConvertToExplodingHazard(winConditions.Options.mineStart);
					}
				}
				
				bool canHaveOysters = winConditions.Options.maxOyster > GridManager.Instance.AmountOfColorSpawningHazards;
				if (canHaveOysters)
				{
					float chance = UnityEngine.Random.Range(0f, 1f);
					if (chance < winConditions.Options.oysterChance)
					{
						piece.ConvertToColorSpawningHazard();
					}
				}
				
				bool canHavePearl = winConditions.Options.maxPearls > GridManager.Instance.AmountOfColorChangingHazards;
				if (canHavePearl)
				{
					float chance = UnityEngine.Random.Range(0f, 1f);
					if (chance < winConditions.Options.pearlsChance)
					{
						piece.ConvertToColorChangingHazard();
					}
				}

				bool canHaveCoconuts = winConditions.Options.maxCoconuts > GridManager.Instance.AmountOfBreakingHazards;
				if (canHaveCoconuts)
				{
					float chance = UnityEngine.Random.Range(0f, 1f);
					if (chance < winConditions.Options.coconutsChance)
					{
						piece.ConvertToBreakingHazard();
					}
				}
				bool canHaveTurtle = winConditions.Options.maxTurtle > GridManager.Instance.AmountOfTurtleHazards;
				if (canHaveTurtle)
				{
					float chance = UnityEngine.Random.Range(0f, 1f);
					if (chance < winConditions.Options.turtleChance)
					{
						piece.ConvertToTurtleHazard();
					}
				}
				
				bool canHaveTiki = winConditions.Options.maxTiki > GridManager.Instance.AmountOfTowerHazards;
				if (canHaveTiki)
				{
					float chance = UnityEngine.Random.Range(0f, 1f);
					if (chance < winConditions.Options.tikiChance)
					{
						piece.ConvertToTowerHazard();
					}
				}
				
				// Plus-5 pieces come only from basic pieces in timed games, outside shell-shock
				// mode and special clearing. They also need the time left below plus5TimeBoundary
				// and fewer than three stars earned.
				if (piece.isBasic && winConditions.EndCondition == eGameEndCondition.Timed)
				{
					bool plus5Can = !ShellShockModeActive && !ClearingSpecialsActive 
						&& levelWinCheck.GetTimeRemaining() < winConditions.Options.plus5TimeBoundary 
						&& ScoreManager.Instance.GetStarsAcquired() < 3;
					
					if (plus5Can)
					{
						float chance = UnityEngine.Random.Range(0f, 1f);
						if (chance < winConditions.Options.plus5Chance)
						{
							piece.ConvertToPlus5Piece();
						}
					}
				}
				
				bool canHaveCrab = GridManager.Instance.AmountOfSwappingHazards < winConditions.Options.maxCrabs;
				if (canHaveCrab)
				{
					float chance = UnityEngine.Random.Range(0f, 1f);
					if (chance < winConditions.Options.crabsChance)
					{
						piece.ConvertToSwappingHazard();
					}
				}
				
				// In collection mode the random type chooses the conversion; a type not listed in
				// the switch leaves the piece unchanged.
				if (winConditions.GameMode == eGameModes.Collection)
				{
					bool canHaveCollectable = GridManager.Instance.AmountOfCollectables < winConditions.Collection.maxCollectables;
					if (canHaveCollectable)
					{
						float chance = UnityEngine.Random.Range(0f, 1f);
						if (chance < winConditions.Collection.chanceToSpawn)
						{
							eCollectableTypes randomCollectable = GridManager.Instance.GetRandomCollectableType();
							switch (randomCollectable)
							{
							case eCollectableTypes.BottomCollectable1:
							case eCollectableTypes.BottomCollectable2:
							case eCollectableTypes.BottomCollectable3:
							case eCollectableTypes.BottomCollectable4:
								piece.ConvertToBottomCollectable(randomCollectable);
								break;
							case eCollectableTypes.MarshmallowPink:
							case eCollectableTypes.MarshmallowWhite:
								piece.ConvertToMarshmallow(randomCollectable);
								break;
							case eCollectableTypes.SwappingHazard:
								piece.ConvertToSwappingHazard();
								break;
							}
						}
					}
				}
				
				bool canHaveChest = winConditions.Options.maxChests > GridManager.Instance.AmountOfSpawningHazards;
				if (canHaveChest)
				{
					float chance = UnityEngine.Random.Range(0f, 1f);
					if (chance < winConditions.Options.chestsChance)
					{
						// Chest types come from the enabled options, and one is picked uniformly;
						// the integer Random.Range excludes its upper bound, so indices run 0 to
						// Count-1. With no type enabled, an error is logged and the piece stays as
						// it is.
						var chestTypes = new List<PieceObject.SpawningHazardType>();
						if (winConditions.Options.goodChests)
						{
							chestTypes.Add(PieceObject.SpawningHazardType.Good);
						}
						if (winConditions.Options.badChests)
						{
							chestTypes.Add(PieceObject.SpawningHazardType.Bad);
						}
						if (winConditions.Options.mysteryChests)
						{
							chestTypes.Add(PieceObject.SpawningHazardType.Mystery);
						}
						
						if (chestTypes.Count == 0)
						{
							AVDebug.LogError("No chest options");
						}
						else
						{
							PieceObject.SpawningHazardType chestType = chestTypes[UnityEngine.Random.Range(0, chestTypes.Count)];
							piece.ConvertToSpawningHazard(chestType);
						}
					}
				}
				
				// The piece starts one spacing above whichever is higher, the top cell or the
				// highest piece already in the column, so new pieces queue above ones still
				// falling. With the top cell at y 4, the highest piece at y 5.2 and spacing 1, it
				// starts at y 6.2.
				Vector3 positionOfTopCell = GetCellPositionForCoordinates(column, gridHeight - 1);
				Vector3 positionOfHighestPiece = GetHighestPiecePositionInColumn(column);
				
				if (positionOfTopCell.y > positionOfHighestPiece.y)
				{
					piece.transform.position = positionOfTopCell + new Vector3(0, offsetYFromGrid, 0);
				}
				else
				{
					piece.transform.position = positionOfHighestPiece + new Vector3(0, offsetYFromGrid, 0);
				}
				
				var targetPosition = GetCellPositionForCoordinates(column, index/gridWidth);
				
				
				// The piece is entered in the array at its target index at once, while its fall is
				// still animating.
				piece.StartFallingWithTarget(new Vector2(targetPosition.x, targetPosition.y), new GridPosition(column, index/gridWidth));

				AddPieceToArray(index, piece);
			}
		}
	}
	
	/// <summary>
	/// Editor helper that restores a cell. Its mask is removed when the background cell is enabled,
	/// and a random piece is placed directly on the cell with no fall.
	/// </summary>
	public void AddCellAndPieceAtPosition(int x, int y)
	{
		BackgroundCell backgroundCell = GetCellForCoordinates(x, y).BackgroundCell;
		if (backgroundCell.CellIsEnabled && backgroundCell.CellMask != null)
		{
			// The mask is destroyed immediately rather than at frame end, and the reference is
			// cleared so later checks see no mask.
			DestroyImmediate(backgroundCell.CellMask, false);
			backgroundCell.CellMask = null;
		}
		
		int index = GridManager.Instance.GetIndexFromCoordinates(x, y);
		PieceObject piece = Instantiate(piecePrefab);
		piece.InitRandom(x, y, numberOfColorsEnabled);
		piece.transform.position = GetCellPositionForCoordinates(x, y);
		piece.transform.parent = allPieces.transform;
		AddPieceToArray(index, piece);


		if (GridCellsEditable)
		{
			Color c = piece.SpriteObject.color;
			c.a = 0.5f;
			piece.SpriteObject.color = c;
		}
	}
	
	/// <summary>
	/// Editor counterpart that masks the cell if it has no mask yet, then destroys its piece and
	/// empties the array slot. A piece must be present at the position, since its gameObject is
	/// read without a null check.
	/// </summary>
	public void RemoveCellAndPieceAtPosition(int x, int y)
	{
		Cell cellObject = GetCellForCoordinates(x, y);
		if (cellObject.BackgroundCell.CellMask == null)
		{
			AddMaskToCell(cellObject.BackgroundCell, x, y);
		}

		int index = GridManager.Instance.GetIndexFromCoordinates(x, y);
		Destroy(pieceArray[index].gameObject);
		RemovePieceFromArray(index);
	}
	
	
	/// <summary>
	/// Puts a finished level back into play after extra time or moves are granted. Level music
	/// restarts, completion, pause and dirty flags are cleared, moves are allowed and the state
	/// returns to Playing. The HUD menu is shown, the win check is told the level continues and the
	/// hint timer restarts.
	/// </summary>
	public void ResumeLevelWithMoreTimeMoves()
	{
		SoundController.Instance.StreamAudioClip(SoundController.ClipName.GameBackground);
		LevelHasCompleted = false;
		GameIsPaused = false;
		boardIsDirty = false;
		CanMakeMove = true;
		gameState = LevelCompleteCheck.GameState.Playing;
		levelHud.MenuParentObject.SetActive(true);
		levelWinCheck.LevelWillContinue();
		StartHintTimer();
	}
	
	/// <summary>
	/// Snaps every piece to its grid cell's x and y while keeping its own z, and zeroes the
	/// sprite's local offset so the sprite sits exactly on its piece.
	/// </summary>
	public void EnsureGridPositions()
	{
		for (int i=0;i<pieceArray.Count;i++)
		{
			PieceObject piece = pieceArray[i];
			if (piece != null)
			{
				Vector3 cellpos = GetCellPositionForCoordinates(piece.GridCoords.x, piece.GridCoords.y);
				piece.transform.localPosition = new Vector3(cellpos.x, cellpos.y, piece.transform.localPosition.z);
				piece.SpriteObject.transform.localPosition = Vector3.zero;
			}
		}
	}
	
	/// <summary>
	/// Tears the level down. Coroutines stop first so none keeps running against the grid being
	/// removed. The singleton reference is cleared before the GameObject is destroyed, and menu
	/// music starts last.
	/// </summary>
	public void ClearLevel()
	{
		StopAllCoroutines();
		
		RemoveGameGrid();
		ResetAllContent();
		StopMoveHint();
		
		GridCameraContainer.Instance.DisableCamera();
		instance = null;
		
		Destroy(gameObject);
		SoundController.Instance.StreamAudioClip(SoundController.ClipName.MenuBackground);
	}
	
	/// <summary>
	/// Waits one second, then asks Unity to unload assets that are no longer referenced.
	/// </summary>
	IEnumerator DelayedUnloadUnusedAssets()
	{
		yield return new WaitForSeconds(1f);
		Resources.UnloadUnusedAssets();

	}
	
	public bool GetIsLevelEditorMode()
	{
		return LevelEditorMode;
	}
	
	/// <summary>
	/// Turns on editor mode. buttonsCreated is reset before CreateLevelEditorButtons runs, each
	/// cell gets a collider, and the buttons are set from the current win conditions and fixed
	/// colors.
	/// </summary>
	public void StartEditorMode(GameObject editorHUD = null)
	{
		LevelEditorMode = true;
		
		buttonsCreated = false;
		CreateLevelEditorButtons(editorHUD);
		UpdateGrid();
		foreach (var cell in cellArray)
		{
			cell.CreateCollider();
		}
		ApplyWinConditionsToEditorButtons(winConditions, fixedColors);
	}
	
	/// <summary>
	/// Does nothing unless editor mode is on; otherwise it leaves the mode, makes cells
	/// non-editable and removes the colliders StartEditorMode added.
	/// </summary>
	public void StopEditorMode()
	{
		if (!LevelEditorMode)
		{
			return;
		}
		LevelEditorMode = false;
		SetGridCellsEditable(false);
		foreach (var cell in cellArray)
		{
			cell.RemoveCollider();
		}
	}
}
