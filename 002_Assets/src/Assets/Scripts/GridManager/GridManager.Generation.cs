/*
 * Builds and maintains the play grid: GenerateGrid creates the row objects and cells (plus bottom
 * collectors in collection mode), and GenerateLevel fills every enabled cell with a random piece
 * while disabled cells get a null placeholder and a depth mask. EnableCell and DisableCell update
 * the open-space flags on the eight neighbours of a cell and then rebuild the border.
 * UpdateSpawners keeps one spawner per column above the top row. Pre-level boosts pick random
 * pieces from basicPieces or colorChangingHazards to convert, or add moves or time, and then
 * consume the booster in GameData.
 */
using UnityEngine;
using System.Collections.Generic;
using TorriRo;
using TorriRoSocialMedia;

public partial class GridManager : Singleton<GridManager> {

	/// <summary>
	/// For each of the eight neighbours that lies inside the grid, clears the flag for the side
	/// facing (x, y); for example, the neighbour at (x + 1, y) loses Left and the one at (x + 1, y
	/// - 1) loses TopLeft.
	/// </summary>
	public void EnableCell(int x, int y) {
		//DISABLE BORDERS FOR CELL
		if (x + 1 < gridWidth) {
			GetCellForCoordinates (x + 1, y).RemoveAdjacentSpace (BackgroundCell.eAdjacentSpace.Left);
		}
		if (x - 1 >= 0) {
			GetCellForCoordinates (x - 1, y).RemoveAdjacentSpace (BackgroundCell.eAdjacentSpace.Right);
		}
		if (y + 1 < gridHeight) {
			GetCellForCoordinates (x, y + 1).RemoveAdjacentSpace (BackgroundCell.eAdjacentSpace.Bottom);
		}
		if (y - 1 >= 0) {
			GetCellForCoordinates (x, y - 1).RemoveAdjacentSpace (BackgroundCell.eAdjacentSpace.Top);
		}

		if (x + 1 < gridWidth && y - 1 >= 0) {
			GetCellForCoordinates (x + 1, y - 1).RemoveAdjacentSpace (BackgroundCell.eAdjacentSpace.TopLeft);
		}
		if (x - 1 >= 0 && y - 1 >= 0) {
			GetCellForCoordinates (x - 1, y - 1).RemoveAdjacentSpace (BackgroundCell.eAdjacentSpace.TopRight);
		}
		if (x + 1 < gridWidth && y + 1 < gridHeight) {
			GetCellForCoordinates (x + 1, y + 1).RemoveAdjacentSpace (BackgroundCell.eAdjacentSpace.BottomLeft);
		}
		if (x - 1 >= 0 && y + 1 < gridHeight) {
			GetCellForCoordinates (x - 1, y + 1).RemoveAdjacentSpace (BackgroundCell.eAdjacentSpace.BottomRight);
		}

		// The border is rebuilt from the updated neighbour flags while the grid sits at its local
		// origin, and gridOffset is put back afterwards.
		transform.localPosition = Vector3.zero;
		borderGenerator.AddBorderToGrid (gridWidth, gridHeight);
		transform.localPosition = gridOffset;

	}

	/// <summary>
	/// Mirror of EnableCell: each in-bounds neighbour gets the flag for its side facing (x, y), so
	/// the removed cell counts as adjacent empty space. The diagonal at (x - 1, y + 1), for
	/// example, gets BottomRight.
	/// </summary>
	public void DisableCell (int x, int y) {
		//ASSIGN BORDERS FOR CELL
		if (x + 1 < gridWidth) {
			GetCellForCoordinates (x + 1, y).AddAdjacentSpace (BackgroundCell.eAdjacentSpace.Left);
		}
		if (x - 1 >= 0) {
			GetCellForCoordinates (x - 1, y).AddAdjacentSpace (BackgroundCell.eAdjacentSpace.Right);
		}
		if (y + 1 < gridHeight) {
			GetCellForCoordinates (x, y + 1).AddAdjacentSpace (BackgroundCell.eAdjacentSpace.Bottom);
		}
		if (y - 1 >= 0) {
			GetCellForCoordinates (x, y - 1).AddAdjacentSpace (BackgroundCell.eAdjacentSpace.Top);
		}

		if (x + 1 < gridWidth && y - 1 >= 0) {
			GetCellForCoordinates (x + 1, y - 1).AddAdjacentSpace (BackgroundCell.eAdjacentSpace.TopLeft);
		}
		if (x - 1 >= 0 && y - 1 >= 0) {
			GetCellForCoordinates (x - 1, y - 1).AddAdjacentSpace (BackgroundCell.eAdjacentSpace.TopRight);
		}
		if (x + 1 < gridWidth && y + 1 < gridHeight) {
			GetCellForCoordinates (x + 1, y + 1).AddAdjacentSpace (BackgroundCell.eAdjacentSpace.BottomLeft);
		}
		if (x - 1 >= 0 && y + 1 < gridHeight) {
			GetCellForCoordinates (x - 1, y + 1).AddAdjacentSpace (BackgroundCell.eAdjacentSpace.BottomRight);
		}

		transform.localPosition = Vector3.zero;
		borderGenerator.AddBorderToGrid (gridWidth, gridHeight);
		transform.localPosition = gridOffset;
	}

	/// <summary>
	/// spawnerArray must already exist (UpdateSpawners creates it), because foreach over a null
	/// list throws.
	/// </summary>
	public void SetSpawnersEnabled (bool e) {
		foreach (PieceSpawner spawner in spawnerArray) {
			spawner.SetSpawnerEnabled (e);
		}
	}

	public void SetSpawnersVisible (bool visible) {
		foreach (PieceSpawner spawner in spawnerArray) {
			spawner.SetSpawnerVisible (visible);
		}
	}

	/// <summary>
	/// Reconciles the children of spawnersObject with spawnerArray so that the list ends with
	/// exactly gridWidth spawners, one per column, each parented under spawnersObject.
	/// </summary>
	private void UpdateSpawners () {
		if (spawnerArray == null) {
			spawnerArray = new List<PieceSpawner> ();
		}

		// Children not tracked in the list are destroyed at once. DestroyImmediate removes the
		// child immediately, so i is decremented to visit the child that shifts into slot i.
		for (int i = 0; i < spawnersObject.transform.childCount; i++) {
			PieceSpawner spawner = spawnersObject.transform.GetChild (i).GetComponent<PieceSpawner> ();
			if (!spawnerArray.Contains (spawner)) {
				DestroyImmediate (spawner.gameObject);
				i--;
			}
		}

		// Trims extra entries from index gridWidth upward. For example, 8 spawners and width 6
		// give a difference of 2, so index 6 is destroyed and removed twice.
		int spawnerDifference = spawnerArray.Count - gridWidth;
		for (int i = 0; i < spawnerDifference; i++) {
			//destroy 
			if (spawnerArray [gridWidth] != null && spawnerArray [gridWidth].gameObject != null) {
				DestroyImmediate (spawnerArray [gridWidth].gameObject);
			}
			spawnerArray.RemoveAt (gridWidth);
		}

		// Null slots, such as spawners whose objects were destroyed, are re-created in place and
		// named by their 1-based column.
		for (int i = 0; i < spawnerArray.Count; i++) {
			PieceSpawner spawner = spawnerArray [i];
			if (spawner == null) {
				spawner = Instantiate (spawnerPrefab);
				spawner.Init ();
				spawner.name = "Spawner " + (i + 1);
				spawner.transform.parent = spawnersObject.transform;
				spawnerArray [i] = spawner;
			}
		}

		// Grows the list until there is one spawner per column.
		while (spawnerArray.Count < gridWidth) {
			PieceSpawner spawner = Instantiate (spawnerPrefab);
			spawner.Init ();
			spawner.name = "Spawner " + (spawnerArray.Count + 1);
			spawner.transform.parent = spawnersObject.transform;
			spawnerArray.Add (spawner);
		}

		// Each spawner goes 2.2 units above the cell in the top row (gridHeight - 1) of its
		// column. With height 0 there is no row to read, so positioning is skipped.
		if (gridHeight > 0) {
			//setup the positions
			for (int i = 0; i < spawnerArray.Count; i++) {
				PieceSpawner spawner = spawnerArray [i];
				spawner.transform.position = GetCellForCoordinates (i, gridHeight - 1).transform.position + new Vector3 (0f, 2.20f, 0f);
			}
		}
	}

	//PRE LEVEL BOOST STUFF
	private void ApplyPreLevelBoosts (List<PreLevelBoostButton> preLvlBoosts) {
		// UpdateAllPieceCounts runs at most once, and only before the first selected boost, so the
		// counts are refreshed only when a boost is actually applied.
		bool shellsPopulated = false;
		for (int i = 0; i < preLvlBoosts.Count; i++) {
			if (preLvlBoosts [i].isSelected) {
				//lazy initialisation to only get the shells if we really need too
				if (shellsPopulated == false) {
					shellsPopulated = true;
					UpdateAllPieceCounts ();
				}
				ApplyBoostType (preLvlBoosts [i].BoostType);
			}
		}
	}

	/// <summary>
	/// Gives back one of each still-selected booster to GameData and nulls the list, so a second
	/// call returns nothing.
	/// </summary>
	public void ReturnActivatedPreLevelBoosters () {
		if (activatedPreBoosts != null) {
			for (int i = 0; i < activatedPreBoosts.Count; i++) {
				//this should not be a list (i think)
				if (activatedPreBoosts [i].isSelected) {
					GameData.Instance.AddPreLevelBooster (activatedPreBoosts [i].BoostType, 1);
				}
			}
			activatedPreBoosts = null;
		}
	}

	private void ApplyBoostType (ePreLevelBoostType type) {
		// Every type, including unhandled ones, is recorded to analytics and consumed from
		// GameData.
		Analytics.Instance.RecordPreLevelBoosterUsed (type, playingLevelNumber);
		switch (type) {
		case ePreLevelBoostType.ColourRemover:
			// Fallback chain: a piece from the suggested move, then a basic piece, then a hazard
			// shell, then GetRandomPerlShell; the first non-null one is converted.
			PieceObject randPiece = GetRandomShellFromSuggestedMove ();
			if (randPiece == null) {
				randPiece = GetRandomBasicPiece ();
			}
			if (randPiece == null) {
				randPiece = GetRandomHazardshell ();
			}
			if (randPiece == null) {
				randPiece = GetRandomPerlShell ();
			}
			if (randPiece != null) {
				randPiece.ConvertToColorRemover ();
				// Removing the converted piece from basicPieces keeps a later boost in the same
				// pass from picking it again; this does nothing if the piece came from another
				// list.
				basicPieces.Remove (randPiece);
			}
			break;
		case ePreLevelBoostType.LineRemover:
			PieceObject randPiece2 = GetRandomBasicPiece ();
			if (randPiece2 == null) {
				randPiece2 = GetRandomHazardshell ();
			}
			if (randPiece2 == null) {
				randPiece2 = GetRandomPerlShell ();
			}
			if (randPiece2 != null) {
				// Half the time the piece becomes a bomb; otherwise it becomes a line remover,
				// horizontal or vertical with equal odds.
				bool boomOrLine = Utility.RandomBool ();
				if (boomOrLine) {
					randPiece2.ConvertToBomb ();
				} else {
					bool vertOrHoriz = Utility.RandomBool ();
					randPiece2.ConvertToLineRemover (vertOrHoriz ? PieceObject.eLineRemoverDirection.Horizontal : PieceObject.eLineRemoverDirection.Vertical);
				}
				basicPieces.Remove (randPiece2);
			}
			break;
		case ePreLevelBoostType.ExtraMoves:
			winConditions.Moves.NumberOfMoves += GameConstants.Boosts.ExtraMoves;
			break;
		case ePreLevelBoostType.ExtraTime:
			winConditions.Timed.TimeAvailable += GameConstants.Boosts.ExtraTime;
			break;
		default:
			break;
		}
		GameData.Instance.ConsumePreLevelBooster (type);
	}

	private PieceObject GetRandomHazardshell () {
		// Picks uniformly among the first AmountOfColorChangingHazards entries of
		// colorChangingHazards (Random.Range excludes its int maximum). Unlike GetRandomPerlShell,
		// no validity check is made.
		if (AmountOfColorChangingHazards > 0) {
			int randomIndex = Random.Range (0, AmountOfColorChangingHazards);
			return colorChangingHazards [randomIndex];
		}
		return null;
	}

	/// <summary>
	/// Gets the random basic piece wraps around if needed.
	/// </summary>
	/// <returns>The random basic piece.</returns>
	public PieceObject GetRandomBasicPiece () {
		// Returns null only for an empty list. Otherwise it starts at a random index and walks
		// forward with wrap-around until it finds a piece whose cell has no front hazard, that is
		// not already special, and whose cell has an enabled orthogonal neighbour.
		if (basicPieces.Count == 0) {
			return null;
		}
		int index = Random.Range (0, basicPieces.Count);
		PieceObject randPiece = basicPieces [index];
		Cell cell = GridManager.Instance.GetCellForCoordinates (randPiece.GridCoords.x, randPiece.GridCoords.y);
		int backupIndex = index;
		while (cell.AmountOfFrontHazard() > 0 || randPiece.isLineRemover || randPiece.isColorRemover || randPiece.isBomb || randPiece.isShellShockConverted || !CheckCellHasNeighboughs(cell)) {
			index++;
			index %= basicPieces.Count;
			randPiece = basicPieces [index];
			cell = GridManager.Instance.GetCellForCoordinates (randPiece.GridCoords.x, randPiece.GridCoords.y);
			//infinite loop check i think this fixed it when it was happening.
			//it would stop an infinite loop when there was no valid cell on the grid,
			if (index == backupIndex) {
				// Once the walk returns to its start, the piece at the start index is returned
				// even if it fails the test. With 5 pieces and a start at 3, the walk visits 4, 0,
				// 1, 2 and stops at 3; with a single piece it stops at once.
				break;
			}
		}
		return randPiece;
	}

	/// <summary>
	/// Gets the random perl shell. because perls are the only shell that moves between the basic shells.
	/// its kind of a hack but it works
	/// </summary>
	/// <returns>The random perl shell.</returns>
	public PieceObject GetRandomPerlShell () {
		// Same wrap-around search as GetRandomBasicPiece, run over colorChangingHazards; it
		// returns the starting piece when no entry qualifies.
		if (colorChangingHazards.Count == 0) {
			return null;
		}
		int index = Random.Range (0, colorChangingHazards.Count);
		PieceObject randPiece = colorChangingHazards [index];
		Cell cell = GridManager.Instance.GetCellForCoordinates (randPiece.GridCoords.x, randPiece.GridCoords.y);
		int backupIndex = index;
		while (cell.AmountOfFrontHazard() > 0 || randPiece.isLineRemover || randPiece.isColorRemover || randPiece.isBomb || randPiece.isShellShockConverted || !CheckCellHasNeighboughs(cell)) {
			index++;
			index %= colorChangingHazards.Count;
			randPiece = colorChangingHazards [index];
			cell = GridManager.Instance.GetCellForCoordinates (randPiece.GridCoords.x, randPiece.GridCoords.y);
			//infinite loop check i think this fixed it when it was happening.
			//it would stop an infinite loop when there was no valid cell on the grid,
			if (index == backupIndex) {
				break;
			}
		}
		return randPiece;
	}

	private PieceObject GetRandomShellFromSuggestedMove () {
		// FindSuggestedMove yields indices into pieceArray. The first entry must be at least 0 and
		// the second at least 1, and the first non-null, non-hazard piece of the two is preferred.
		int[] suggestedMove = FindSuggestedMove ();
		if (suggestedMove.Length > 0 && suggestedMove [0] >= 0 && suggestedMove [1] >= 1) {
			if (pieceArray [suggestedMove [0]] != null && !pieceArray [suggestedMove [0]].IsHazard()) {
				return pieceArray [suggestedMove [0]];
			} else if (pieceArray [suggestedMove [1]] != null && !pieceArray [suggestedMove [1]].IsHazard()) {
				return pieceArray [suggestedMove [1]];
			}
		}
		return null;
	}

	/// <summary>
	/// True only when the cell itself is enabled and at least one in-bounds orthogonal neighbour is
	/// enabled; diagonals are ignored. An enabled cell ringed by disabled cells gives false, so the
	/// random pickers skip it.
	/// </summary>
	private bool CheckCellHasNeighboughs (Cell c) {
		if (c.CellIsEnabled()) {
			GridPosition coords = c.GridCoordinates;
			if (coords.x - 1 >= 0) {
				Cell middleLeft = GetCellForCoordinates (coords.x - 1, coords.y);
				if (middleLeft != null && middleLeft.CellIsEnabled ()) {
					return true;
				}
			}

			if (coords.x + 1 < gridWidth) {
				Cell middleRight = GetCellForCoordinates (coords.x + 1, coords.y);
				if (middleRight != null && middleRight.CellIsEnabled ()) {
					return true;
				}
			}

			if (coords.y - 1 >= 0) {
				Cell bottomMid = GetCellForCoordinates (coords.x, coords.y - 1);
				if (bottomMid != null && bottomMid.CellIsEnabled ()) {
					return true;
				}
			}

			if (coords.y + 1 < gridHeight) {
				Cell topMid = GetCellForCoordinates (coords.x, coords.y + 1);
				if (topMid != null && topMid.CellIsEnabled ()) {
					return true;
				}
			}
		}
		return false;
	}

	private void PrepareForPieceCreation () {
		// A non-null allPieces marks that setup has already run, so repeat plays keep the existing
		// pieceArray and container.
		if (allPieces != null) {
			return;
		}

		CanMakeMove = true;
		PieceIsSelected = false;
		pieceArray = new List<PieceObject> ();

		allPieces = new GameObject ();
		allPieces.name = "AllPieces";
		allPieces.transform.parent = transform;

	}

	//generates the grid background
	private void GenerateGrid () {
		if (rowObjects != null) {
			// Rows from a previous build are destroyed before the arrays are re-created for the
			// current gridHeight.
			System.Array.ForEach (rowObjects, element => DestroyImmediate (element.gameObject));
		}

		rowObjects = new GameObject[gridHeight];
		bottomCollectors = new List<BottomCollector> ();

		//make all the rows
		for (int i = 0; i < gridHeight; i++) {
			rowObjects [i] = new GameObject ();
			rowObjects [i].name = "Row " + (i + 1);
			rowObjects [i].transform.parent = gridObject.transform;

			//generate all the columns
			for (int j = 0; j < gridWidth; j++) {
				Cell cell = Instantiate (cellPrefab, transform.position, Quaternion.identity);
				// pieceVerticalSpacing is passed by ref, so CreateBackgroundCell can write back
				// into the field.
				cell.CreateBackgroundCell (rowObjects [i], j, i, gridWidth, gridHeight, ref pieceVerticalSpacing);
				cell.transform.parent = cell.BackgroundCell.transform;
				cell.transform.localPosition = Vector3.zero;
				cellArray.Add (cell);
				// Rows are built from i = 0, so any bottom collectors are added in x order;
				// MoveBottomCollectors relies on this when it indexes bottomCollectors by x.
				SpawnBottomCollectors (cell, i);
			}
		}

		topMask = Instantiate (topMaskPrefab);
		topMask.transform.parent = this.transform;
		// Places the top mask at half the grid height in cell gaps; a height of 8 puts it 4 gaps
		// up, at z -1.5.
		float topMaskHeight = (gridHeight / 2f) * GameConstants.Grid.GapBetweenCells;
		topMask.transform.localPosition = new Vector3 (0f, topMaskHeight, -1.5f);
	}

	//generates a random level
	public void GenerateLevel () {
		//on subsequent plays on this level do nothing
		PrepareForPieceCreation ();

		// Cells are visited row by row. Each one appends exactly one entry to pieceArray (a piece
		// or null), so the neighbour checks below can read earlier entries by offset.
		GameObject parent = allPieces;

		GameObject depthMask = cellPrefab.depthMaskPrefab;

		for (int i = 0; i < gridHeight; i++) {
			for (int j = 0; j < gridWidth; j++) {
				//only add pieces to cells that are enabled
				if (GetCellForCoordinates (j, i).CellIsEnabled ()) {
					//generate the seed piece
					PieceObject pieceObject = GetPieceObjectFromPool ();
					pieceObject.InitRandom (j, i, numberOfColorsEnabled);
					pieceObject.transform.position = GetCellPositionForCoordinates (j, i);
					pieceObject.transform.parent = parent.transform;
					pieceArray.Add (pieceObject);
					PieceObject.ePieceType currentPieceType = pieceObject.PieceType;
					int pieceIndex = GetIndexFromCoordinates (j, i);
					bool needsReRoll = false;
					// If the two entries before this one in the row share the new piece's type,
					// the piece is rerolled. When the two entries one and two rows back in this
					// column also match each other, their type is excluded too. For example, with
					// two red pieces on the left, a new red piece and two blue pieces back in the
					// column, the reroll excludes red and blue.
					if (j >= 2 && pieceArray [pieceIndex - 1] != null && pieceArray [pieceIndex - 2] != null) {
						if (currentPieceType == pieceArray [pieceIndex - 1].PieceType && currentPieceType == pieceArray [pieceIndex - 2].PieceType) {
							//now we know we need to reroll the piece to make sure its not type c
							if (i >= 2 && pieceArray [pieceIndex - gridWidth] != null && pieceArray [pieceIndex - gridWidth * 2] != null && pieceArray [pieceIndex - gridWidth].PieceType == pieceArray [pieceIndex - gridWidth * 2].PieceType) {
								pieceObject.RandomizeType (currentPieceType, pieceArray [pieceIndex - gridWidth].PieceType, numberOfColorsEnabled);
							} else {
								//need to reroll a random piece
								pieceObject.RandomizeType (currentPieceType, numberOfColorsEnabled);
							}
							needsReRoll = true;
						}
					}
					
					// The column check runs only when the row check did not reroll, and mirrors it
					// with the roles swapped.
					if (i >= 2 && !needsReRoll && pieceArray [pieceIndex - gridWidth] != null && pieceArray [pieceIndex - gridWidth * 2] != null) {
						if (currentPieceType == pieceArray [pieceIndex - gridWidth].PieceType && currentPieceType == pieceArray [pieceIndex - gridWidth * 2].PieceType) {
							//now we know we need to reroll the piece to make sure its not type c
							if (j >= 2 && pieceArray [pieceIndex - 1] != null && pieceArray [pieceIndex - 2] != null && pieceArray [pieceIndex - 1].PieceType == pieceArray [pieceIndex - 2].PieceType) {
								pieceObject.RandomizeType (currentPieceType, pieceArray [pieceIndex - 1].PieceType, numberOfColorsEnabled);
							} else {
								//need to reroll a random piece
								pieceObject.RandomizeType (currentPieceType, numberOfColorsEnabled);
							}
						}
					}
					
				} else {
					//empty cell add a null placeholder!!!!!
					pieceArray.Add (null);
					GameObject depthMaskInstance = Instantiate (depthMask);
					// A disabled cell keeps its null entry so that indices stay aligned. Its depth
					// mask gets z 0 while it is still unparented (a world value), and setting the
					// parent afterwards keeps that world position.
					GetCellForCoordinates (j, i).BackgroundCell.CellMask = depthMaskInstance;
					depthMaskInstance.transform.position = GetCellPositionForCoordinates (j, i);
					Vector3 depthMaskZ = depthMaskInstance.transform.localPosition;
					depthMaskZ.z = 0f;
					depthMaskInstance.transform.localPosition = depthMaskZ;
					depthMaskInstance.transform.parent = parent.transform;
				}
			}
		}
		//reset our local position
		transform.localPosition = gridOffset;
	}

	//generic methods for this class
	private PieceObject GetPieceObjectFromPool () {
		// Creates a fresh piecePrefab instance on every call.
		return Instantiate (piecePrefab);
	}

	private void AddMaskToCell (BackgroundCell cell, int x, int y) {
		// An existing mask is never replaced; the call logs an error and returns.
		if (cell.CellMask != null) {
			AVDebug.LogError ("Cell already has a mask attached to it. obj: " + cell.CellMask);
			return;
		}
		GameObject mask = Instantiate (cellPrefab.depthMaskPrefab);
		cell.CellMask = mask;
		mask.transform.position = GetCellPositionForCoordinates (x, y);
		Vector3 maskPos = mask.transform.localPosition;
		// The same world-z pattern as in GenerateLevel, but at -2. Parenting uses allPieces, so
		// PrepareForPieceCreation must have run first.
		maskPos.z = -2f;
		mask.transform.localPosition = maskPos;
		mask.transform.parent = allPieces.transform;
	}

	//collection methods
	private void SpawnBottomCollectors (Cell cell, int y) {
		// Collectors are made only in Collection mode, only when at least one BottomCollectable
		// type is required, and only for cells in row 0, which gives one per column.
		if (winConditions.GameMode == eGameModes.Collection) {

			//if its collection mode check if we have any bottom collectables
			bool hasBottomCollectables = false;

			foreach (eCollectableTypes c in winConditions.Collection.ItemTypes) {
				switch (c) {
				case eCollectableTypes.BottomCollectable1:
				case eCollectableTypes.BottomCollectable2:
				case eCollectableTypes.BottomCollectable3:
				case eCollectableTypes.BottomCollectable4:
					hasBottomCollectables = true;
					break;
				default:
					break;
				}
				if (hasBottomCollectables) {
					break;
				}
			}

			if (!hasBottomCollectables) {
				return;
			}

			if (y == 0) {
				GameObject bc = Instantiate (bottomCollectorPrefab.gameObject);
				Vector3 pos = bc.transform.localPosition;
				bc.transform.parent = cell.BackgroundCell.transform;
				// The prefab's local position is read before parenting and written back after it,
				// so the collector keeps that offset relative to its cell.
				bc.transform.localPosition = pos;
				BottomCollector b = bc.GetComponent<BottomCollector> ();
				bottomCollectors.Add (b);
			}
		}
	}

	private void MoveBottomCollectors (int x, int y) {
		if (winConditions.GameMode == eGameModes.Collection) {
			//make sure we have bottom collectors to move
			if (bottomCollectors.Count > 0 && (y + 1 < gridHeight)) {
				Cell cell = GetCellForCoordinates (x, y);
				Cell bellow = GetCellForCoordinates (x, y + 1);
				BottomCollector bottomCollector = bottomCollectors [x];

				//important to do this check prior
				if (y == 0 && cell.CellIsEnabled ()) {
					bottomCollector.CollectorWasMoved = true;
				}

				PieceObject piecObjec = GetPieceForCoordinates (x, y);

				// The collector is hidden when its cell holds a spreading hazard generator or
				// bonfire, has a portal, or has driftwood with a bottom part.
				if (cell.HasBottomCollector ()) {
					//disable the collector if we have a bonfire or a spreading hazard generator
					if (piecObjec != null && (piecObjec.isSpreadingHazardGenerator || piecObjec.isBonfire)) {
						bottomCollector.gameObject.SetActive (false);
					} else if (cell.HasInPortal () || cell.HasOutPortal ()) {
						//portals n stuff touch the bottom collector yo
						bottomCollector.gameObject.SetActive (false);
					} else if (cell.DriftwoodHazard != null && cell.DriftwoodHazard.HasBottom ()) {
						//driftwoods sit on the bottom collector
						bottomCollector.gameObject.SetActive (false);
					}
				}

				//if we have an empty cell below, we moved it! =]
				//order matters here
				if (!cell.CellIsEnabled () && bellow.CellIsEnabled () && !bottomCollector.CollectorWasMoved) {
					//attach it to our bellow thing	      
					bottomCollector.transform.parent = bellow.BackgroundCell.transform;
					//set its local position
					bottomCollector.transform.localPosition = new Vector3 (0f, -1.12f, -0.1f);
					//set it to done
					bottomCollector.CollectorWasMoved = true;
				}
			}
		}
	}
}
