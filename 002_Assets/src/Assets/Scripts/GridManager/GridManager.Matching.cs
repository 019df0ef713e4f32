/*
 * Picks a possible swap, shuffles the board, keeps an undo and redo stack of level snapshots,
 * finds runs of three or more matching pieces and resolves swaps of two special pieces into
 * combos. All of it works on the shared row-major pieceArray and cellArray, where index = y *
 * gridWidth + x and y + 1 is the row below. FindSuggestedMove falls back to
 * AddPotentialSpecialMove only when no ordinary three-in-a-row swap exists.
 * CheckForCompleteMatches scans with CheckForMatches, triggers hazards next to matched pieces,
 * converts qualifying runs into specials and passes the rest to HandleMatchedPieces. Undo state
 * lives in states and currentState, which SaveState, UndoState and RedoState keep in step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;
using TorriRo;
using TorriRo.CoreUI;
using TorriRo.Extensions;

public partial class GridManager : Singleton<GridManager>
{
    #region PotentialMovesFinder
    /// <summary>
    /// Returns a two-element array {select, target}: the index of a piece that can be moved and the
    /// index of the neighbouring cell it should swap into to complete a run of three. It returns
    /// {-1, -1} when neither ordinary nor special swaps exist. Every pattern is anchored on the
    /// piece at index. Either it and its right or lower neighbour already match as a pair, or it
    /// and the piece two cells away match with a gap between. The missing third cell is the target,
    /// and each candidate beside it is a select. The select and target lists stay parallel, with
    /// one entry each per candidate.
    /// </summary>
    private int[] FindSuggestedMove()
    {
        List<int> potentialMovesSelect = new List<int>();
        List<int> potentialMovesTarget = new List<int>();
        for (int y = 0; y < gridHeight; y++)
        {
            for (int x = 0; x < gridWidth; x++)
            {
                // Row-major index; with gridWidth 8, (x 2, y 3) gives 26.
                int index = y * gridWidth + x;

                if (pieceArray[index] != null)
                {
                    PieceObject.ePieceType myType = (pieceArray[index]).PieceType;
                    // Unmatching pieces never anchor a pattern, and PieceCanMatch also refuses
                    // them as partners.
                    if (myType == PieceObject.ePieceType.Unmatching)
                    {
                        continue;
                    }
                    // Horizontal pair at index and index + 1. With width 8, pieces at 26 and 27
                    // match, so cell 28 is the slot. The candidates are 36 below it, 20 above it
                    // and 29 to its right, and each would be swapped into 28.
                    if (x < gridWidth - 1 && PieceCanMatch(pieceArray[index], pieceArray[index + 1]))
                    {
                        // The slot must hold a piece that can be swapped away: non-null, in an
                        // unblocked cell and not a tower hazard. The x bound keeps index + 2 on
                        // the same row.
                        if (x < gridWidth - 2 && pieceArray[index + 2] != null && !cellArray[index + 2].IsBlocked() && !pieceArray[index + 2].isTowerHazard)
                        {
                            // PieceCanMatch returns false for a null candidate before the later
                            // terms touch it, so the order inside this condition matters. Vertical
                            // swaps test HasBottomDriftWood on the lower cell of the two swapped
                            // cells, which here is the candidate.
                            if (y < gridHeight - 1 && PieceCanMatch(pieceArray[index], pieceArray[index + 2 + gridWidth]) && !cellArray[index + 2 + gridWidth].IsBlocked() && !pieceArray[index + 2 + gridWidth].isTowerHazard && !cellArray[index + 2 + gridWidth].HasBottomDriftWood())
                            {
                                potentialMovesSelect.Add(index + 2 + gridWidth);
                                potentialMovesTarget.Add(index + 2);
                            }
                            // Here the lower cell of the swap is the slot itself, so the drift
                            // wood test is on index + 2 rather than on the candidate.
                            if (y > 0 && PieceCanMatch(pieceArray[index], pieceArray[index + 2 - gridWidth]) && !cellArray[index + 2 - gridWidth].IsBlocked() && !pieceArray[index + 2 - gridWidth].isTowerHazard && !cellArray[index + 2].HasBottomDriftWood())
                            {
                                potentialMovesSelect.Add(index + 2 - gridWidth);
                                potentialMovesTarget.Add(index + 2);
                            }
                            // Horizontal swaps test HasRightDriftWood on the left cell of the two,
                            // which for a candidate on the right is the slot.
                            if (x < gridWidth - 3 && PieceCanMatch(pieceArray[index], pieceArray[index + 3]) && !cellArray[index + 3].IsBlocked() && !cellArray[index + 2].HasRightDriftWood() && !pieceArray[index + 3].isTowerHazard)
                            {
                                potentialMovesSelect.Add(index + 3);
                                potentialMovesTarget.Add(index + 2);

                            }
                        }
                        // The same three candidates, mirrored for a slot on the left of the pair
                        // at index - 1; x > 0 keeps it on the row.
                        if (x > 0 && pieceArray[index - 1] != null && !cellArray[index - 1].IsBlocked() && !pieceArray[index - 1].isTowerHazard)
                        {
                            if (y < gridHeight - 1 && PieceCanMatch(pieceArray[index], pieceArray[index - 1 + gridWidth]) && !cellArray[index - 1 + gridWidth].IsBlocked() && !pieceArray[index - 1 + gridWidth].isTowerHazard && !cellArray[index - 1 + gridWidth].HasBottomDriftWood())
                            {
                                potentialMovesSelect.Add(index - 1 + gridWidth);
                                potentialMovesTarget.Add(index - 1);
                            }
                            if (y > 0 && PieceCanMatch(pieceArray[index], pieceArray[index - 1 - gridWidth]) && !cellArray[index - 1 - gridWidth].IsBlocked() && !pieceArray[index - 1 - gridWidth].isTowerHazard && !cellArray[index - 1].HasBottomDriftWood())
                            {
                                potentialMovesSelect.Add(index - 1 - gridWidth);
                                potentialMovesTarget.Add(index - 1);
                            }
                            // x > 1 keeps index - 2 on the same row. The candidate is the left
                            // cell, so its own right drift wood is tested.
                            if (x > 1 && PieceCanMatch(pieceArray[index], pieceArray[index - 2]) && !cellArray[index - 2].IsBlocked() && !cellArray[index - 2].HasRightDriftWood() && !pieceArray[index - 2].isTowerHazard)
                            {
                                potentialMovesSelect.Add(index - 2);
                                potentialMovesTarget.Add(index - 1);
                            }
                        }
                    }
                    // Gap pattern: index and index + 2 match and index + 1 is the slot. Only the
                    // cells above and below the gap can complete this run, since a sideways move
                    // would have to come from index or index + 2 itself.
                    if (x < gridWidth - 2 && PieceCanMatch(pieceArray[index], pieceArray[index + 2]) && pieceArray[index + 1] != null && !cellArray[index + 1].IsBlocked() && !pieceArray[index + 1].isTowerHazard)
                    {
                        if (y < gridHeight - 1 && PieceCanMatch(pieceArray[index], pieceArray[index + 1 + gridWidth]) && !cellArray[index + 1 + gridWidth].IsBlocked() && !pieceArray[index + 1 + gridWidth].isTowerHazard && !cellArray[index + 1 + gridWidth].HasBottomDriftWood())
                        {
                            potentialMovesSelect.Add(index + 1 + gridWidth);
                            potentialMovesTarget.Add(index + 1);
                        }
                        if (y > 0 && PieceCanMatch(pieceArray[index], pieceArray[index + 1 - gridWidth]) && !cellArray[index + 1 - gridWidth].IsBlocked() && !pieceArray[index + 1 - gridWidth].isTowerHazard && !cellArray[index + 1].HasBottomDriftWood())
                        {
                            potentialMovesSelect.Add(index + 1 - gridWidth);
                            potentialMovesTarget.Add(index + 1);
                        }
                    }
                    // Vertical versions of the same patterns, with gridWidth as the step between
                    // rows and y bounds guarding the array ends. With width 8, the pair 26 and 34
                    // gives slot 42 and candidates 43, 41 and 50.
                    if (y < gridHeight - 1 && PieceCanMatch(pieceArray[index], pieceArray[index + gridWidth]))
                    {
                        if (y < gridHeight - 2 && pieceArray[index + 2 * gridWidth] != null && !cellArray[index + 2 * gridWidth].IsBlocked() && !pieceArray[index + 2 * gridWidth].isTowerHazard)
                        {
                            if (x < gridWidth - 1 && PieceCanMatch(pieceArray[index], pieceArray[index + 2 * gridWidth + 1]) && !cellArray[index + 2 * gridWidth + 1].IsBlocked() && !pieceArray[index + 2 * gridWidth + 1].isTowerHazard && !cellArray[index + 2 * gridWidth].HasRightDriftWood())
                            {
                                potentialMovesSelect.Add(index + 2 * gridWidth + 1);
                                potentialMovesTarget.Add(index + 2 * gridWidth);
                            }
                            if (x > 0 && PieceCanMatch(pieceArray[index], pieceArray[index + 2 * gridWidth - 1]) && !cellArray[index + 2 * gridWidth - 1].IsBlocked() && !pieceArray[index + 2 * gridWidth - 1].isTowerHazard && !cellArray[index + 2 * gridWidth - 1].HasRightDriftWood())
                            {
                                potentialMovesSelect.Add(index + 2 * gridWidth - 1);
                                potentialMovesTarget.Add(index + 2 * gridWidth);
                            }
                            // The lower cell of this vertical swap is the candidate, three rows
                            // down, so its bottom drift wood is tested.
                            if (y < gridHeight - 3 && PieceCanMatch(pieceArray[index], pieceArray[index + 3 * gridWidth]) && !cellArray[index + 3 * gridWidth].IsBlocked() && !pieceArray[index + 3 * gridWidth].isTowerHazard && !cellArray[index + 3 * gridWidth].HasBottomDriftWood())
                            {
                                potentialMovesSelect.Add(index + 3 * gridWidth);
                                potentialMovesTarget.Add(index + 2 * gridWidth);

                            }
                        }
                        // Slot above the pair, which must also hold a swappable piece.
                        if (y > 0 && pieceArray[index - gridWidth] != null && !cellArray[index - gridWidth].IsBlocked() && !pieceArray[index - gridWidth].isTowerHazard)
                        {
                            if (x < gridWidth - 1 && PieceCanMatch(pieceArray[index], pieceArray[index - gridWidth + 1]) && !cellArray[index - gridWidth + 1].IsBlocked() && !pieceArray[index - gridWidth + 1].isTowerHazard && !cellArray[index - gridWidth].HasRightDriftWood())
                            {
                                potentialMovesSelect.Add(index - gridWidth + 1);
                                potentialMovesTarget.Add(index - gridWidth);
                            }
                            if (x > 0 && PieceCanMatch(pieceArray[index], pieceArray[index - gridWidth - 1]) && !cellArray[index - gridWidth - 1].IsBlocked() && !pieceArray[index - gridWidth - 1].isTowerHazard && !cellArray[index - gridWidth - 1].HasRightDriftWood())
                            {
                                potentialMovesSelect.Add(index - gridWidth - 1);
                                potentialMovesTarget.Add(index - gridWidth);
                            }
                            // y > 1 keeps index - 2 * gridWidth inside the array. The drift wood
                            // test falls on the slot, which is the lower cell.
                            if (y > 1 && PieceCanMatch(pieceArray[index], pieceArray[index - 2 * gridWidth]) && !cellArray[index - 2 * gridWidth].IsBlocked() && !pieceArray[index - 2 * gridWidth].isTowerHazard && !cellArray[index - gridWidth].HasBottomDriftWood())
                            {
                                potentialMovesSelect.Add(index - 2 * gridWidth);
                                potentialMovesTarget.Add(index - gridWidth);

                            }
                        }
                    }
                    // Vertical gap: index and the piece two rows down match with the slot between
                    // them, so the slot can be filled only from the left or right.
                    if (y < gridHeight - 2 && PieceCanMatch(pieceArray[index], pieceArray[index + 2 * gridWidth]) && pieceArray[index + gridWidth] != null && !cellArray[index + gridWidth].IsBlocked() && !pieceArray[index + gridWidth].isTowerHazard)
                    {
                        if (x < gridWidth - 1 && PieceCanMatch(pieceArray[index], pieceArray[index + gridWidth + 1]) && !cellArray[index + gridWidth + 1].IsBlocked() && !pieceArray[index + gridWidth + 1].isTowerHazard && !cellArray[index + gridWidth].HasRightDriftWood())
                        {
                            potentialMovesSelect.Add(index + gridWidth + 1);
                            potentialMovesTarget.Add(index + gridWidth);
                        }
                        if (x > 0 && PieceCanMatch(pieceArray[index], pieceArray[index + gridWidth - 1]) && !cellArray[index + gridWidth - 1].IsBlocked() && !pieceArray[index + gridWidth - 1].isTowerHazard && !cellArray[index + gridWidth - 1].HasRightDriftWood())
                        {
                            potentialMovesSelect.Add(index + gridWidth - 1);
                            potentialMovesTarget.Add(index + gridWidth);
                        }
                    }
                }
            }
        }
        // Special swaps are offered only when no ordinary three-in-a-row move was found.
        if (potentialMovesSelect.Count == 0)
        {
            AddPotentialSpecialMove(potentialMovesSelect, potentialMovesTarget);
            if (potentialMovesSelect.Count == 0)
            {
                return new int[] { -1, -1 };
            }
        }
        // Random.Range with int arguments excludes the upper bound, so any listed candidate can be
        // chosen. A move listed by more than one pattern is more likely to be picked.
        int moveIndex = UnityEngine.Random.Range(0, potentialMovesSelect.Count);
        return new int[] { potentialMovesSelect[moveIndex], potentialMovesTarget[moveIndex] };
    }
    /// <summary>
    /// Adds swaps where a special piece is the select and a neighbour is the target. A color
    /// remover pairs with any piece PieceCanMatchWithColorRemover accepts, and a line remover or
    /// bomb pairs with another line remover or bomb. Down and right neighbours are checked for both
    /// kinds. Up and left are checked only for color removers, and only when the neighbour is not
    /// itself a color remover. So pairs of two line removers or bombs, and pairs of two color
    /// removers, are listed from the upper or left piece, while a color remover next to another
    /// piece is found from whichever side it sits.
    /// </summary>
    private void AddPotentialSpecialMove(List<int> potentialMovesSelect, List<int> potentialMovesTarget)
    {
        for (int y = 0; y < gridHeight; y++)
        {
            for (int x = 0; x < gridWidth; x++)
            {
                int index = GetIndexFromCoordinates(x, y);
                if (pieceArray[index] != null && !cellArray[index].IsBlocked())
                {
                    bool isColorRemover = pieceArray[index].isColorRemover;
                    bool isLineOrBomb = PieceIsLineRemoverOrBomb(pieceArray[index]);
                    if (isColorRemover || isLineOrBomb)
                    {
                        // Vertical swap: the lower cell's bottom drift wood is tested, as in
                        // FindSuggestedMove.
                        if (y < gridHeight - 1 && pieceArray[index + gridWidth] != null && !cellArray[index + gridWidth].IsBlocked() && !cellArray[index + gridWidth].HasBottomDriftWood())
                        {
                            if ((isColorRemover && PieceCanMatchWithColorRemover(pieceArray[index + gridWidth])) || 
                                (isLineOrBomb && PieceIsLineRemoverOrBomb(pieceArray[index + gridWidth])))
                            {
                                potentialMovesSelect.Add(index);
                                potentialMovesTarget.Add(index + gridWidth);
                            }
                        }
                        if (x < gridWidth - 1 && pieceArray[index + 1] != null && !cellArray[index + 1].IsBlocked() && !cellArray[index].HasRightDriftWood())
                        {
                            if ((isColorRemover && PieceCanMatchWithColorRemover(pieceArray[index + 1])) ||
                                (isLineOrBomb && PieceIsLineRemoverOrBomb(pieceArray[index + 1])))
                            {
                                potentialMovesSelect.Add(index);
                                potentialMovesTarget.Add(index + 1);
                            }
                        }
                        // These terms require isColorRemover, so a line remover or bomb only pairs
                        // downward and to the right.
                        if (y > 0 && pieceArray[index - gridWidth] != null && !cellArray[index - gridWidth].IsBlocked() && !cellArray[index].HasBottomDriftWood() && isColorRemover && PieceCanMatchWithColorRemover(pieceArray[index - gridWidth]) && !pieceArray[index - gridWidth].isColorRemover)
                        {
                            potentialMovesSelect.Add(index);
                            potentialMovesTarget.Add(index - gridWidth);
                        }
                        // Left neighbour: the left cell's right drift wood guards this swap.
                        if (x > 0 && pieceArray[index - 1] != null && !cellArray[index - 1].IsBlocked() && !cellArray[index - 1].HasRightDriftWood() && isColorRemover && isColorRemover && PieceCanMatchWithColorRemover(pieceArray[index - 1]) && !pieceArray[index - 1].isColorRemover)
                        {
                            potentialMovesSelect.Add(index);
                            potentialMovesTarget.Add(index - 1);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// True when checkPiece exists, is not Unmatching and has the same PieceType as mainPiece.
    /// mainPiece is dereferenced without a check, so callers pass a non-null piece.
    /// </summary>
    private bool PieceCanMatch(PieceObject mainPiece, PieceObject checkPiece)
    {
        if (checkPiece == null)
        {
            return false;
        }

        PieceObject.ePieceType myType = mainPiece.PieceType;
        PieceObject.ePieceType otherPieceType = checkPiece.PieceType;
        if (otherPieceType == PieceObject.ePieceType.Unmatching)
        {
            return false;
        }
        return myType == otherPieceType;
    }
    /// <summary>
    /// A missing piece counts as neither a line remover nor a bomb.
    /// </summary>
    private bool PieceIsLineRemoverOrBomb(PieceObject piece)
    {
        if (piece == null)
        {
            return false;
        }
        return piece.isLineRemover || piece.isBomb;
    }
    /// <summary>
    /// A color remover pairs with any matchable piece that is not a tower hazard, and with another
    /// color remover regardless of those tests. There is no null check, so callers test for null
    /// first.
    /// </summary>
    private bool PieceCanMatchWithColorRemover(PieceObject piece)
    {
        return (piece.PieceType != PieceObject.ePieceType.Unmatching && !piece.isTowerHazard) || piece.isColorRemover;
    }
    #endregion
    #region Shuffling
    /// <summary>
    /// Permutes only the pieces sitting in cells whose ShouldShuffle is true, and leaves other
    /// pieces where they are. The first pass lifts those pieces out of pieceArray and records their
    /// positions, so there are exactly as many free positions as pieces. The second pass gives each
    /// piece a random remaining position and then removes that position, so every recorded position
    /// receives exactly one piece. ShuffleToPosition receives the world position and timeToShuffle,
    /// while pieceArray is updated immediately.
    /// </summary>
    private void ShuffleBoard(float timeToShuffle)
    {
        List<PieceObject> piecesToShuffle = new List<PieceObject>();
        List<GridPosition> freePositions = new List<GridPosition>();
        for (int i = 0; i < gridHeight; i++)
        {
            for (int j = 0; j < gridWidth; j++)
            {
                int index = i * gridWidth + j;
                Cell cell = GetCellForCoordinates(j, i);
                if (cell.ShouldShuffle())
                {
                    PieceObject piece = GetPieceForCoordinates(j, i);
                    if (piece != null)
                    {
                        piecesToShuffle.Add(piece);
                        freePositions.Add(new GridPosition(j, i));
                        this.pieceArray[index] = null;
                    }
                }
            }
        }
        for (int i = 0; i < piecesToShuffle.Count; i++)
        {
            int positionIndex = Random.Range(0, freePositions.Count);
            GridPosition gridPosition = freePositions[positionIndex];
            piecesToShuffle[i].ShuffleToPosition(gridPosition, GetCellPositionForCoordinates(gridPosition.x, gridPosition.y), timeToShuffle);
            this.pieceArray[gridPosition.y * gridWidth + gridPosition.x] = piecesToShuffle[i];
            freePositions.RemoveAt(positionIndex);
        }
    }
    #endregion
    #region Hint
    /// <summary>
    /// Stops the coroutine by name and the pulsing on both hint pieces, then nulls them so a later
    /// call skips them.
    /// </summary>
    public void StopMoveHint()
    {
        StopCoroutine("ShowMoveHint");
        if (hintPieceOne != null)
        {
            hintPieceOne.StopPulsingObject();
            hintPieceOne = null;
        }
        if (hintPieceTwo != null)
        {
            hintPieceTwo.StopPulsingObject();
            hintPieceTwo = null;
        }
    }
    #endregion
    #region Undo
    /// <summary>
    /// -1 means no snapshot yet, so the first SaveState stores at index 0.
    /// </summary>
    public void ResetUndo()
    {
        states.Clear();
        currentState = -1;
    }
    /// <summary>
    /// Stores a snapshot of the grid as level JSON, plus the score, at currentState + 1 and drops
    /// every later entry, so saving after undos discards the redo branch. Example: with five states
    /// (0 to 4) and currentState 1 after undos, saving makes currentState 2 and inserts at 2,
    /// giving six entries. RemoveRange(3, 3) then leaves entries 0 to 2.
    /// </summary>
    public void SaveState()
    {
        currentState++;
        GridManagerState gridManagerState = new GridManagerState();
        gridManagerState.levelData = GridSaving.GetLevelJSON(GridWidth, GridHeight, spawnerArray, cellArray, pieceArray, winConditions, numberOfColorsEnabled, fixedColors);
        gridManagerState.score = ScoreManager.Instance.Score;
        gridManagerState.stateNumber = currentState;
        states.Insert(currentState, gridManagerState);
        //Clears redos that would now be invalid
        if (states.Count > currentState)
        {
            //Clear anything after currentState
            states.RemoveRange(currentState + 1, (states.Count - currentState) - 1);
        }
    }
    /// <summary>
    /// Rebuilds the level from the snapshot JSON through LoadLevelFromData, then hands the stored
    /// score to ScoreManager.
    /// </summary>
    private void LoadFromState(GridManagerState state)
    {
        //Recreate the level data
        LevelDataStruct levelData = GridSaving.GetLevelDataFromJSON(state.levelData);
        //Load this level
        LoadLevelFromData(levelData, true);
        ScoreManager.Instance.AddFixedValueToScoreAndAnimate(state.score, Vector2.zero, Color.white);
    }
    /// <summary>
    /// Steps back one snapshot. Each step back grants one move and a time bonus of 5 through
    /// levelWinCheck, and RedoState takes them away again. At currentState 0 the index drops to -1,
    /// nothing loads and the clamp restores 0, so the first snapshot is a floor.
    /// </summary>
    public void UndoState()
    {
        currentState--;
        if (currentState >= 0)
        {
            levelWinCheck.AddMoveBonus(1);
            levelWinCheck.AddTimeBonus(5);
            GridManagerState state = states[currentState];
            LoadFromState(state);
        }
        currentState = Mathf.Max(0, currentState);
    }
    /// <summary>
    /// Steps forward one snapshot. Past the last snapshot nothing loads and the index is clamped to
    /// Count - 1. With an empty list, Count - 1 is -1, the same value ResetUndo uses for an empty
    /// stack.
    /// </summary>
    public void RedoState()
    {
        currentState++;
        if (currentState < states.Count)
        {
            levelWinCheck.AddMoveBonus(-1);
            levelWinCheck.AddTimeBonus(-5);
            GridManagerState state = states[currentState];
            LoadFromState(state);
        }
        currentState = Mathf.Min(currentState, states.Count - 1);
    }
    #endregion

    #region Check Matches
    public bool CanMakeMove
    {
        get { return m_canMakeMove; }
        set { m_canMakeMove = value; }
    }
    public bool PieceIsSelected { get; set; }
    /// <summary>
    /// True only while the level-end bonus is starting or running.
    /// </summary>
    public bool ShellShockModeActive
    {
        get
        {
            return gameState == LevelCompleteCheck.GameState.LevelEndBonusInProgress || gameState == LevelCompleteCheck.GameState.LevelEndBonusStart;
        }
    }
    public bool ClearingSpecialsActive { get; set; }
    public bool SpreadingHazardWasMatchedThisTurn { get; set; }
    public int NumberOfMovesMade { get; set; }   //The total number of swaps that have been made, excluding undos

    /// <summary>
    /// Runs one full match pass and flags runs in each direction. The two lists are unioned so a
    /// piece in both a row and a column run, as in an L or T shape, appears once in allMatches.
    /// Collectables and adjacency effects run before specials are created, and the separate
    /// horizontal and vertical lists feed the conversions. Newly created specials are left out of
    /// HandleMatchedPieces so they stay on the board, but the returned list still includes them.
    /// swappee and swapper go only to the color remover and line remover conversions.
    /// </summary>
    public List<PieceObject> CheckForCompleteMatches(PieceObject swappee = null, PieceObject swapper = null)
    {
        List<PieceObject> horizontalMatches = new List<PieceObject>();
        List<PieceObject> verticalMatches = new List<PieceObject>();
        // The counters are rebuilt from scratch by UpdatePieceCounters during the scan below.
        ResetPieceCounters();

        //Collect all the matches
        for (int j = 0; j < gridHeight; j++)
        {
            for (int i = 0; i < gridWidth; i++)
            {
                CheckForMatches(i, j, ref verticalMatches, ref horizontalMatches);
                //Count up the special pieces for auto end of level powerup usage
                UpdatePieceCounters(i, j);
            }
        }

        //Combine the matches
        List<PieceObject> allMatches = new List<PieceObject>(verticalMatches);
        allMatches = allMatches.Union(horizontalMatches).ToList();

        //Upgrade pieces based on matches
        foreach (var match in allMatches)
        {   //Collect collectables
            // Collectables in a cell with a front hazard are not collected.
            Cell cell = GetCellForCoordinates(match.GridCoords.x, match.GridCoords.y);
            if (cell != null && cell.FrontHazard == null)
            {
                CollectCollectables(match);
            }

            // Matched pieces for which HasFrontHazard holds do not affect neighbouring hazards.
            if (!TorriRo.Singleton<GridManager>.Instance.HasFrontHazard(match))
            {
                //Check adjacency to special pieces
                ProcessAdjacentMatches(match, stackableHazards);
                ProcessAdjacentMatches(match, breakingHazards);
                ProcessAdjacentMatches(match, oysterPearls);
                ProcessAdjacentMatches(match, spawningHazards);
                ProcessAdjacentMatches(match, colorSpawningHazards);
                ProcessAdjacentMatches(match, explodingHazards);
                ProcessAdjacentMatches(match, spreadingHazards);
                ProcessAdjacentMatches(match, turtleHazards);

                // Bonfires are triggered only by pieces that are not lit.
                if (!match.isLit)
                {
                    ProcessAdjacentMatches(match, bonfires);
                }
            }
        }
        //Turn matches into special pieces
        List<PieceObject> newColors = FindAndConvertColorRemovers(horizontalMatches, verticalMatches, swappee, swapper);
        // Bomb conversion is not given the swapped pair, unlike the other two conversions.
        List<PieceObject> newBombs = FindAndConvertBombs(horizontalMatches, verticalMatches);
        List<PieceObject> newLines = FindAndConvertLineRemovers(horizontalMatches, verticalMatches, swappee, swapper);
        List<PieceObject> piecesToMatch = new List<PieceObject>(allMatches);
        //Dont match these newly created specials
        piecesToMatch.RemoveAll(p => newBombs.Contains(p));
        piecesToMatch.RemoveAll(p => newColors.Contains(p));
        piecesToMatch.RemoveAll(p => newLines.Contains(p));

        //Actually handle the matches
        HandleMatchedPieces(piecesToMatch);
        return allMatches;
    }
    /// <summary>
    /// Starting at (x, y), looks for a run of at least three settled pieces of the same type to the
    /// right and another run downward. Each run is extended until the type changes, a piece is
    /// unsettled or already flagged, or the edge is reached. The flags on the center piece are
    /// cleared on each visit. A piece partway through a run flagged from its left or above still
    /// finds its next neighbour flagged, because that flag is cleared only when the neighbour is
    /// visited, so no second run starts there. Example: a row run at x 0 to 3 is flagged from x 0,
    /// and visiting x 1 finds x 2 still flagged and stops.
    /// </summary>
    private void CheckForMatches(int x, int y, ref List<PieceObject> verticalMatches, ref List<PieceObject> horizontalMatches)
    {
        int index = GetIndexFromCoordinates(x, y);
        PieceObject centerPiece = GetPieceForCoordinates(x, y);
        if (centerPiece != null && centerPiece.HasSettled)
        {
            centerPiece.HasBeenMatchedForPowerup = false;
            centerPiece.HasBeenMatchedVertically = false;
            centerPiece.HasBeenMatchedHorizontally = false;
            PieceObject.ePieceType myType = centerPiece.PieceType;
            //Dont match unmatching pieces
            if (centerPiece.PieceType == PieceObject.ePieceType.Unmatching)
            {
                return;
            }
            // x + 2 < gridWidth keeps both right neighbours on this row.
            if (x + 2 < gridWidth)   //Check Horitzontally
            {   //Gather the two pieces to the right
                PieceObject right1 = GetPieceForCoordinates(x + 1, y);
                PieceObject right2 = GetPieceForCoordinates(x + 2, y);
                //They must be in existance
                if (right1 != null && right2 != null && !centerPiece.HasBeenMatchedHorizontally && !right1.HasBeenMatchedHorizontally && !right2.HasBeenMatchedHorizontally && !centerPiece.HasBeenMatched && !right1.HasBeenMatched && !right2.HasBeenMatched)
                {   //They must match
                    if (myType == right1.PieceType && myType == right2.PieceType && right1.HasSettled && right2.HasSettled)
                    {   //Now theyre guaranteed, flag them all as being matched
                        FlagHorizontalMatch(centerPiece, horizontalMatches);
                        FlagHorizontalMatch(right1, horizontalMatches);
                        FlagHorizontalMatch(right2, horizontalMatches);
                        int chainIndex = index + 3;
                        bool chainContinues = true;
                        // chainIndex % gridWidth == 0 means the next index is the first column of
                        // the following row, so the run stops at the row end. With width 8 and x
                        // 4, chainIndex starts at column 7 and the next step is a multiple of 8.
                        while (chainContinues && chainIndex % gridWidth != 0)
                        {
                            PieceObject chain = pieceArray[chainIndex];
                            if (chain != null && myType == chain.PieceType && chain.HasSettled && !chain.HasBeenMatchedHorizontally && !chain.HasBeenMatched)
                            {
                                chainContinues = true;
                                FlagHorizontalMatch(chain, horizontalMatches);
                            }
                            else
                            {
                                chainContinues = false;
                            }
                            chainIndex++;
                        }
                    }
                }
            }
            if (y + 2 < gridHeight)   //Check Vertically
            {   //Gather the two pieces below
                PieceObject below1 = GetPieceForCoordinates(x, y + 1);
                PieceObject below2 = GetPieceForCoordinates(x, y + 2);
                //They must be in existance
                if (below1 != null && below2 != null && !centerPiece.HasBeenMatchedVertically && !below1.HasBeenMatchedVertically && !below2.HasBeenMatchedVertically && !centerPiece.HasBeenMatched && !below1.HasBeenMatched && !below2.HasBeenMatched)
                {   //They must match
                    if (myType == below1.PieceType && myType == below2.PieceType && below1.HasSettled && below2.HasSettled)
                    {   //Now theyre guaranteed, flag them all as being matched
                        FlagVerticalMatch(centerPiece, verticalMatches);
                        FlagVerticalMatch(below1, verticalMatches);
                        FlagVerticalMatch(below2, verticalMatches);
                        int chainIndex = index + 3 * gridWidth;
                        bool chainContinues = true;
                        // Vertical runs end at the bottom row, once the index steps past
                        // pieceArray.Count.
                        while (chainContinues && chainIndex < pieceArray.Count)
                        {
                            PieceObject chain = pieceArray[chainIndex];
                            if (chain != null && myType == chain.PieceType && chain.HasSettled && !chain.HasBeenMatchedVertically && !chain.HasBeenMatched)
                            {
                                chainContinues = true;
                                FlagVerticalMatch(chain, verticalMatches);
                            }
                            else
                            {
                                chainContinues = false;
                            }
                            chainIndex += gridWidth;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sets the flag that stops the piece from starting or joining another horizontal run in this
    /// pass.
    /// </summary>
    private void FlagHorizontalMatch(PieceObject piece, List<PieceObject> horizontalMatches)
    {
        horizontalMatches.Add(piece);
        piece.HasBeenMatchedHorizontally = true;
    }
    private void FlagVerticalMatch(PieceObject piece, List<PieceObject> verticalMatches)
    {
        verticalMatches.Add(piece);
        piece.HasBeenMatchedVertically = true;
    }
    /// <summary>
    /// countedForLevelCompleation stays set on the piece, so repeat calls for the same piece
    /// collect it only once.
    /// </summary>
    private void CollectCollectables(PieceObject p)
    {
        //Never collect twice
        if (!p.countedForLevelCompleation)
        {
            GridManager.Instance.CollectPiece(p.collectableType);
            p.countedForLevelCompleation = true;
        }
    }
    /// <summary>
    /// Each hazard in list that lies one step from match (Manhattan distance 1) and passes
    /// CanBeMatchedAdjacent at that moment is handled on its own. A hazard beside several matched
    /// pieces is visited once per neighbour, and CanBeMatchedAdjacent is tested again each time.
    /// </summary>
    private void ProcessAdjacentMatches(PieceObject match, List<PieceObject> list)
    {
        foreach (var item in list)
        {
            if (ManhattanDistanceBetween(match.GridCoords, item.GridCoords) == 1 && item.CanBeMatchedAdjacent())
            {
                TorriRo.Singleton<GridManager>.Instance.HandleMatchedPieces(new List<PieceObject> { item });
            }
        }
    }
    #endregion

    #region Combos
    /// <summary>
    /// Resolves a swap of two pieces as a special combo and returns true when one applied. It
    /// returns false when either piece is null, either has a front hazard, or the pair fits no
    /// case. The pair cases come before the single color remover cases, so a color remover swapped
    /// with a line remover or bomb takes the conversion route rather than plain color matching. The
    /// single color remover cases only need a partner that is not a color remover and not
    /// Unmatching.
    /// </summary>
    public bool CheckForCombo(PieceObject swapper, PieceObject swappee)
    {   //Dont allow combos between hazards
        if (swapper != null && swappee != null)
        {
            if (TorriRo.Singleton<GridManager>.Instance.HasFrontHazard(swapper) || TorriRo.Singleton<GridManager>.Instance.HasFrontHazard(swappee))
            {
                return false;
            }
        }
        if (swapper == null || swappee == null)
        {
            return false;
        }
        //Simple
        if (swapper.isBomb && swappee.isBomb)
        {
            swapper.ConvertToBasic();   //The exploding xl bomb effect is preserved
            swapper.BaseScore = GameConstants.Scoring.BombScore;
            // swapper becomes a basic piece scored as a bomb, and swappee's explosion radius is
            // set to 2 before both are matched together.
            swappee.explosionRadius = 2;
            MatchComboPieces(swapper, swappee);
            return true;
        }
        //Simple
        if (swapper.isLineRemover && swappee.isLineRemover)
        {
            swapper.ConvertToBasic();
            swapper.BaseScore = GameConstants.Scoring.LineRemoverScore;
            // Combining both direction flags makes swappee clear its row and its column.
            swappee.direction = PieceObject.eLineRemoverDirection.Vertical | PieceObject.eLineRemoverDirection.Horizontal;
            MatchComboPieces(swapper, swappee);
            return true;
        }
        //Semi simple
        if ((swappee.isColorRemover && swapper.isLineRemover) || (swapper.isColorRemover && swappee.isLineRemover))
        {
            // ConvertColorToLineRemover takes the line remover's type. The returned pieces plus
            // the swapped pair go to HandleMatchedPieces in one call together with that type.
            PieceObject.ePieceType pieceType;
            if (swapper.isLineRemover)
            {
                pieceType = swapper.PieceType;
            }
            else
            {
                pieceType = swappee.PieceType;
            }
            List<PieceObject> convertedPieces = ConvertColorToLineRemover(pieceType);
            convertedPieces.Add(swappee);
            convertedPieces.Add(swapper);           
            HandleMatchedPieces(convertedPieces, pieceType);
            return true;
        }
        //Semi simple
        if ((swappee.isColorRemover && swapper.isBomb) || (swapper.isColorRemover && swappee.isBomb))
        {
            // Same route as the line remover combo, with the bomb supplying the type.
            PieceObject.ePieceType pieceType;
            if (swapper.isBomb)
            {
                pieceType = swapper.PieceType;
            }
            else
            {
                pieceType = swappee.PieceType;
            }
            List<PieceObject> convertedPieces = ConvertColorToBombs(pieceType);
            convertedPieces.Add(swappee);
            convertedPieces.Add(swapper);
            HandleMatchedPieces(convertedPieces, pieceType);
            return true;
        }
        //Semi simple
        if ((swappee.isBomb && swapper.isLineRemover) || (swapper.isBomb && swappee.isLineRemover))
        {
            // Whichever piece is the line remover supplies the direction. swappee always ends as a
            // line remover with the combo range, whichever of the two was the bomb. After the pair
            // is matched, swappee is passed to HandleMatchedPieces once more on its own.
            PieceObject.eLineRemoverDirection direction;
            if (swapper.isLineRemover)
            {
                direction = swapper.direction;
            }
            else
            {
                direction = swappee.direction;
            }
            swapper.ConvertToBasic();
            swapper.BaseScore = 100;
            swappee.ConvertToLineRemover(direction);
            swappee.range = GameConstants.Grid.LineRemoverBombComboRange;
            MatchComboPieces(swapper, swappee);
            HandleMatchedPieces(new List<PieceObject>() { swappee });
            return true;
        }
        // The color remover takes the partner's type, and both go to HandleMatchedPieces with that
        // type.
        if (swapper.isColorRemover && !swappee.isColorRemover && swappee.PieceType != PieceObject.ePieceType.Unmatching)
        {
            SoundController.Instance.PlayClipImmediately(SoundController.ClipName.RainbowShellUsed);
            swapper.SetPieceType(swappee.PieceType);
            ShowRainbowEffect(swapper);
            HandleMatchedPieces(new List<PieceObject>() { swappee, swapper }, swappee.PieceType);
            return true;
        }
        if (swappee.isColorRemover && !swapper.isColorRemover && swapper.PieceType != PieceObject.ePieceType.Unmatching)
        {
            SoundController.Instance.PlayClipImmediately(SoundController.ClipName.RainbowShellUsed);
            swappee.SetPieceType(swapper.PieceType);
            ShowRainbowEffect(swappee);
            HandleMatchedPieces(new List<PieceObject>() { swappee, swapper }, swapper.PieceType);
            return true;
        }
        // With two color removers, every non-null piece that is not Unmatching is gathered, plus
        // the two swapped pieces. The gathered pieces other than the pair have their BaseScore
        // doubled, and each piece gets a radial effect. Clearing waits 0.6 seconds, the length of
        // the radial's grow phase, while the method returns true at once.
        if (swapper.isColorRemover && swappee.isColorRemover)
        {
            var piecesToClear = new List<PieceObject>();
            foreach (var piece in pieceArray)
            {
                if (piece != null && (piece.PieceType != PieceObject.ePieceType.Unmatching || piece == swappee || piece == swapper))
                {
                    if (piece != swappee && piece != swapper)
                    {
                        //Double their score since they are grouped together
                        piece.BaseScore *= 2;
                    }
                    piecesToClear.Add(piece);
                    AddRainbowRadial(piece);
                }
            }
            SoundController.Instance.PlayClipImmediately(SoundController.ClipName.RainbowShellUsed);
            ShowRainbowEffect(swappee);
            ShowRainbowEffect(swapper);
            this.DelayedAction(0.6f, () => {
                HandleMatchedPieces(piecesToClear);
            } );

            return true;
        }
        return false;
    }
    /// <summary>
    /// Spawns a new copy of the rainbow shell particle system at the piece, shifted 0.6 along
    /// negative z.
    /// </summary>
    private void ShowRainbowEffect(PieceObject rainbowShell)
    {
        Vector3 where = rainbowShell.transform.position;
        where.z -= 0.6f;
        var partSys = Singleton<ParticleManager>.Instance.pieceEffects.rainbowShellEffect;
        ParticleSystem rainbowEffect = Object.Instantiate(partSys);
        rainbowEffect.transform.position = where;
    }

    /// <summary>
    /// Takes an effect object from ParticleManager, starts it at scale 0.01 and stops any tweens
    /// already on it. It grows to full size over 0.6 seconds, then shrinks back to 0.01 over 0.5
    /// seconds from the oncomplete callback, and the rotation spans the whole 1.1 seconds. iTween's
    /// RotateBy amount counts whole turns, so z 1 is one full revolution.
    /// </summary>
    private static void AddRainbowRadial(PieceObject p)
    {
        Vector3 where = p.transform.position;
        where.z += 0.1f;
        GameObject rainbowExplosion = Singleton<ParticleManager>.Instance.GetRainbowEffect();
        rainbowExplosion.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        iTween.Stop(rainbowExplosion);
        float time = 0.6f;
        iTween.RotateBy(rainbowExplosion, iTween.Hash("time", time + 0.5f, "amount", new Vector3(0, 0, 1), "easetype", iTween.EaseType.linear));
        iTween.ScaleTo(rainbowExplosion, iTween.Hash("time", time, "scale", Vector3.one, "oncomplete", new System.Action<object>((object _) => {
            iTween.ScaleTo(rainbowExplosion, iTween.Hash("time", 0.5f, "scale", new Vector3(0.01f, 0.01f, 0.01f)));
        } )));
        rainbowExplosion.transform.position = where;
    }
    /// <summary>
    /// Passes both pieces in one HandleMatchedPieces call.
    /// </summary>
    private void MatchComboPieces(PieceObject swapper, PieceObject swappee)
    {
        List<PieceObject> combo = new List<PieceObject>() { swapper, swappee };
        HandleMatchedPieces(combo);
    }
    #endregion
}
