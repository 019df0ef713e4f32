/*
 * Runs the board's gravity, loads and starts levels, and handles in-level boosters for the grid
 * manager. Cells and pieces live in two flat row-major lists, cellArray and pieceArray, where
 * index = y * gridWidth + x and row 0 is the bottom, since pieces fall toward lower rows. The
 * gravity passes move a piece's slot in pieceArray as soon as StartFallingWithTarget accepts a
 * target, so the array already shows where the piece is going while it is still animating. A level
 * starts in this order: StartWithLevel loads the data through LoadAndPlayLevel and
 * LoadLevelFromData, BeginLevel hides the pieces, and the instruction banner's continue handler
 * runs AnimatePiecesIn, which ends by resuming the game. Boosters are armed elsewhere in
 * activeBoost and take effect on the next piece passed to CheckForAndActivateBoost.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using TorriRo;
using TorriRo.Extensions;

/// <summary>
/// Grid manager.
/// This class controls everything in the game, grid, pieces, cells, pairs, begin, end, etc.
/// </summary>
public partial class GridManager : Singleton<GridManager> 
{
    #region Getters and Helpers

    /// <summary>
    /// Lets settled pieces slide down-left or down-right into empty cells, then drop straight down
    /// as far as they can. Returns true when any diagonal spot was found, even if the piece then
    /// refused the falling target.
    /// </summary>
    public bool CheckForDiagonalFallingPieces()
    {   
        // search for a diagonal spot to place a falling piece
        bool foundDiagonalSpot = false;
        // Row 0 is skipped because a piece on the bottom row has no row below it to slide into.
        for(int row = 1; row < gridHeight; row++)
        {
            for(int column = 0; column < gridWidth; column++)
            {
                int currentIndex = 
                    TorriRo.Singleton<GridManager>.Instance.GetIndexFromCoordinates(column,row);

                // check overlaps
                if(!cellArray[currentIndex].CellIsEnabled() 
                    || cellArray[currentIndex].IsBlocked() 
                    || PortalBlocking(column, row) 
                    || pieceArray[currentIndex] == null
                    || (pieceArray[currentIndex].HasSettled == false && pieceArray[currentIndex].AwaitingDiagonalTrigger == false)){
                    // Skips disabled or blocked cells, cells on a downward portal link, empty
                    // cells, and pieces still moving that are not flagged as awaiting a diagonal
                    // trigger.
                    continue;
                }
                
                // there is a piece that has settled at this position
                // precalculate diagonal points
                int diagonalLeftIndex = ((row - 1) * gridWidth) + column - 1;
                int diagonalDownIndex = ((row - 1) * gridWidth) + column;
                int diagonalRightIndex = ((row - 1) * gridWidth) + column + 1;
                int doubleRightIndex = (row) * gridWidth + column + 1;
                int doubleLeftIndex = (row) * gridWidth + column - 1;
                
                // check right diagonal
                bool diagonalRightEmpty = false;
                bool diagonalLeftEmpty = false;
                // The column < gridWidth - 1 guard keeps diagonalRightIndex and doubleRightIndex
                // from wrapping onto the next row.
                if(column < gridWidth - 1 && cellArray[diagonalRightIndex].CellIsEnabled()
                    && pieceArray[diagonalRightIndex] == null)
                {
                    diagonalRightEmpty = true;

                    // Each pair of driftwood edges that meets at the shared corner of the 2x2
                    // block walls off the diagonal path, so the right spot is rejected.
                    if(cellArray[currentIndex].HasBottomDriftWood() && cellArray[currentIndex].HasRightDriftWood()
						|| cellArray[doubleRightIndex].HasBottomDriftWood() && cellArray[diagonalDownIndex].HasRightDriftWood()
                        || cellArray[currentIndex].HasBottomDriftWood() && cellArray[doubleRightIndex].HasBottomDriftWood()
                        || cellArray[doubleRightIndex].HasRightDriftWood() && cellArray[diagonalDownIndex].HasRightDriftWood()
                        || cellArray[diagonalDownIndex].HasRightDriftWood() && cellArray[currentIndex].HasRightDriftWood())
                    {
                        diagonalRightEmpty = false;
                    }

                    // make sure there is not an unsettled piece above this spot
                    int diagonalIndex = column + 1;
                    // Scans the target column from this row upward. If a piece there has not
                    // settled yet, it is still falling into that spot, so the diagonal move would
                    // collide with it.
                    for(int newRow = row; newRow < gridHeight; newRow++)
                    {
                        PieceObject pieceToCheck = GetPieceForCoordinates(diagonalIndex, newRow);
                        if(pieceToCheck != null && pieceToCheck.HasSettled == false){
                            diagonalRightEmpty = false;
                            break;
                        }
                    }
                }
                
                // check left diagonal
                if(column > 0 && cellArray[diagonalLeftIndex].CellIsEnabled()
                    && pieceArray[diagonalLeftIndex] == null)
                {
                    diagonalLeftEmpty = true;
                    // These are the same corner-wall checks mirrored to the left. Four pairs are
                    // tested here, while the right side tests five.
                    if(cellArray[currentIndex].HasBottomDriftWood() && cellArray[doubleLeftIndex].HasRightDriftWood()
                        || cellArray[doubleLeftIndex].HasBottomDriftWood() && cellArray[diagonalLeftIndex].HasRightDriftWood()
						|| cellArray[currentIndex].HasBottomDriftWood() && cellArray[doubleLeftIndex].HasBottomDriftWood()
                        || cellArray[doubleLeftIndex].HasRightDriftWood() && cellArray[diagonalLeftIndex].HasRightDriftWood()) 
                    {
                        diagonalLeftEmpty = false;
                    }

                    // make sure there is not an unsettled piece above this spot
                    int diagonalIndex = column - 1;
                    // Scans the left target column upward so a piece already falling down it keeps
                    // priority over the diagonal slide.
                    for(int newRow = row; newRow < gridHeight; newRow++)
                    {
                        PieceObject pieceToCheck = GetPieceForCoordinates(diagonalIndex, newRow);
                        if(pieceToCheck != null && pieceToCheck.HasSettled == false){
                            diagonalLeftEmpty = false;
                            break;
                        }
                    }
                }
                
                // found a place for the piece to go
                if(diagonalLeftEmpty || diagonalRightEmpty)
                {
                    // When both diagonals are free, the left one wins.
                    int diagonalColumn = diagonalLeftEmpty ? column - 1 : column + 1;
                    int diagonalRow = row - 1;
                    
                    bool keepGoing = true;

                    PieceObject pieceToTest = GetPieceForCoordinates(diagonalColumn, diagonalRow);
                    Cell cellToTest = GetCellForCoordinates(diagonalColumn, diagonalRow);
                    // If the diagonal cell itself has driftwood on its bottom, the piece stops
                    // there and does not drop any further.
                    if(pieceToTest == null && cellToTest.CellIsEnabled() 
                        && cellToTest.HasBottomDriftWood())
                    {
                        keepGoing = false; // we cannot drop any lower since this spot has driftwood on its bottom
                    }
                    
                    // Drops one row at a time while the cell below is empty, enabled and has no
                    // bottom driftwood. Example: the target starts at row 3, rows 2 and 1 are
                    // empty, and row 0 holds a piece, so the piece ends at row 1.
                    while(diagonalRow > 0 && keepGoing){
                        keepGoing = false;
                        pieceToTest = GetPieceForCoordinates(diagonalColumn, diagonalRow - 1);
                        cellToTest = GetCellForCoordinates(diagonalColumn, diagonalRow - 1);
                        if(pieceToTest == null && cellToTest.CellIsEnabled() && !cellToTest.HasBottomDriftWood()){
                            diagonalRow--;
                            keepGoing = true;
                        }
                    }

                    Vector3 pos = GetCellPositionForCoordinates(diagonalColumn, diagonalRow);
                    // The array slot moves only if the piece accepted the target. Otherwise the
                    // piece stays at its current index.
                    if(pieceArray[currentIndex].StartFallingWithTarget(new Vector2(pos.x, pos.y), new GridPosition(diagonalColumn, diagonalRow))){
                        int diagonalIndex = TorriRo.Singleton<GridManager>.Instance.GetIndexFromCoordinates(diagonalColumn,diagonalRow);
                        MovePieceIntoEmptyIndex(currentIndex, diagonalIndex);
                    }
                    
                    // check above our current piece and trigger it to fall into our empty spot
                    TriggerGravityOnAbovePieces(column, row);
                    foundDiagonalSpot = true;
                }
            }
        }

        return foundDiagonalSpot;
    }

    /// <summary>
    /// Fills each empty, usable cell from bottom to top with the nearest piece above it in the same
    /// column. Because the array updates right away, a vacated cell is refilled later in the same
    /// pass. Example: pieces at rows 2 and 4 with rows 0, 1 and 3 empty. Row 0 pulls the piece from
    /// row 2, then row 1 finds rows 2 and 3 empty and pulls the piece from row 4.
    /// </summary>
    public void ApplyGravitySimulation()
    {
        // search for spots to drop piece vertically
        for(int column = 0; column < gridWidth; column++)
        { 
            // The top row is left out because there is nothing above it to pull down.
            for(int row = 0; row < gridHeight - 1; row++)
            {
                int currentIndex = (row * gridWidth) + column;
                Cell currentCell = GetCellForCoordinates(column, row);
                PieceObject currentPiece = GetPieceForCoordinates(column, row);
                if(currentCell.CellIsEnabled() && !currentCell.IsBlocked() 
                    && currentPiece == null && PortalBlocking(column, row) == false){
                    int lookingRow = row;
                    Cell lookingCell;
                    int lookingIndex = currentIndex;
                    bool foundPiece = false;
                    bool blocked = false;
                    
                    // Disabled cells between the gap and the piece do not stop the search, so
                    // pieces fall through holes in the board layout.
                    while(foundPiece == false && lookingRow < gridHeight - 1 && blocked == false)
                    {
                        lookingRow++;
                        lookingCell = GetCellForCoordinates(column, lookingRow);
                        lookingIndex += gridWidth;
                        
                        // The blocking test applies to the cell where a piece is found. A piece
                        // inside a blocked cell, sitting on bottom driftwood, or on a portal link
                        // stays put and ends the search for this gap.
                        blocked = lookingCell.IsBlocked() || lookingCell.HasBottomDriftWood() 
                            || PortalBlocking(column, lookingRow);
                        
                        // lookingCell exists but is not null and there is actually a shell there
                        if(lookingCell.CellIsEnabled() && blocked == false 
                            && pieceArray[lookingIndex] != null) 
                        {
                            Vector3 pos = GetCellPositionForCoordinates(column, row);
                            if(pieceArray[lookingIndex].StartFallingWithTarget(new Vector2(pos.x, pos.y), new GridPosition(column, row))){
                                MovePieceIntoEmptyIndex(lookingIndex, currentIndex);
                            }
                            
                            foundPiece = true;
                        }
                        
                    } 
                }
            }
        }
    }
    
    /// <summary>
    /// Returns true when cell (x, y) sits on a downward portal link, either because the cell above
    /// has a downward in-portal or the cell below has a downward out-portal. The gravity code
    /// treats such cells as outside normal falling.
    /// </summary>
    private bool PortalBlocking(int x, int y)
    {
        // The y < gridHeight - 1 bound ensures a cell above exists before it is read. The top row
        // never checks upward.
        if(x >= 0 && x < gridWidth && y + 1 >= 0 && y < gridHeight - 1)
        {
            // portals are always checked from top to bottom
            Cell aboveCell = GetCellForCoordinates(x, y + 1);
            if(aboveCell != null && aboveCell.HasInPortal() && aboveCell.GetPortalDirection() == Cell.Direction.DOWN){
                return true;
            }
        }
        
        // `current y` is `below y + 1`
        if(y - 1 >= 0 && y < gridHeight)
        {
            Cell belowCell = GetCellForCoordinates(x, y - 1);
            if(belowCell != null && belowCell.HasOutPortal() && belowCell.GetPortalDirection() == Cell.Direction.DOWN){
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Walks up the column from startingHeight, moving each piece down into the nearest enabled
    /// cell below it when that cell is empty. The array updates right away, so a whole stack shifts
    /// down by one in a single pass. Example: vacate row 2 with pieces at rows 3 and 4, and row 3
    /// moves to 2, then row 4 moves to the newly freed row 3.
    /// </summary>
    private void TriggerGravityOnAbovePieces(int column, int startingHeight)
    {   // if there is a piece above this spot, gravity needs to kick in
        for(int row = startingHeight; row < gridHeight - 1; row++)
        {
            int aboveIndex = GetIndexFromCoordinates(column, row + 1);
            int belowIndex = GetIndexFromCoordinates(column, row);
            
            if(pieceArray[aboveIndex] != null)
            {
                // A piece that is blocked, resting on bottom driftwood, or on a portal link holds
                // up everything above it, so the scan stops there.
                if(cellArray[aboveIndex].IsBlocked() || cellArray[aboveIndex].HasBottomDriftWood() 
                    || PortalBlocking(column, row)) // stop looking upwards if this piece cannot fall any further
                { 
                    break;
                }
                
                int newRow = row;
                // Disabled cells are skipped downward until an enabled one is found. If none
                // remains down to row 0, the whole scan ends.
                while(cellArray[belowIndex].CellIsEnabled() == false){  // find next open spot or empty space
                    newRow--;
                    if(newRow < 0) // return if there are no empty spaces
                    { 
                        return;
                    }
                    
                    belowIndex = GetIndexFromCoordinates(column, newRow);  
                }
                
                // If the enabled cell below is occupied, nothing moves for this piece, but the
                // scan carries on upward.
                if(pieceArray[belowIndex] == null)
                { // if this spot is open, trigger piece to fall
                    Vector3 pos = GetCellPositionForCoordinates (column,newRow);
                    if (pieceArray[aboveIndex].StartFallingWithTarget (new Vector2 (pos.x, pos.y), new GridPosition (column, newRow))) {
                        MovePieceIntoEmptyIndex (aboveIndex, belowIndex);
                    }
                } 
            }
        }
    }
    
	#region Index Coordinate Conversion Helpers
    /// <summary>
    /// Row-major conversion with no bounds check. With gridWidth 8, (3, 2) gives 19.
    /// </summary>
    public int GetIndexFromCoordinates(int x, int y)
    {
        return y * gridWidth + x;
    }

    public int GetIndexFromCoordinates(GridPosition gp)
    {
        return gp.y * gridWidth + gp.x;
    }
	#endregion
	
	#region Editing
    /// <summary>
    /// This only clears the slot. The piece's GameObject is left untouched.
    /// </summary>
    public void RemovePieceFromArray(int index)
    {
        pieceArray[index] = null;
    }
    
    /// <summary>
    /// Relies on the piece's GridCoords matching the slot it occupies in pieceArray.
    /// </summary>
    public void RemovePieceFromArray(PieceObject p){
        RemovePieceFromArray(GetIndexFromCoordinates(p.GridCoords));
    }

    /// <summary>
    /// If the slot is already filled, an error is logged but the new piece still replaces the old
    /// reference.
    /// </summary>
    public void AddPieceToArray(int index, PieceObject piece)
    {
        if(pieceArray[index] != null){
            AVDebug.LogError("Attempting to add piece into array at index that is not null!");
        }
        
        pieceArray[index] = piece;
    }
    
    /// <summary>
    /// An error is logged if either slot is empty, but the swap still goes ahead.
    /// </summary>
    public void SwapPiecesInArray(int indexOne, int indexTwo)
    {
        if(pieceArray[indexOne] == null || pieceArray[indexTwo] == null){
            AVDebug.LogError("Attempting to swap pieces but one or more of them are null!");
        }
        
        PieceObject temp = pieceArray[indexOne];
        pieceArray[indexOne] = pieceArray[indexTwo];
        pieceArray[indexTwo] = temp;
    }

    /// <summary>
    /// Copies the reference into emptyIndex and clears pieceIndex. An occupied target is logged and
    /// then overwritten.
    /// </summary>
    public void MovePieceIntoEmptyIndex(int pieceIndex, int emptyIndex)
    {
        if(pieceArray[emptyIndex] != null){
            AVDebug.LogError("Attempting to move piece into array index that is not null!");
        }
        
        pieceArray[emptyIndex] = pieceArray[pieceIndex];
        pieceArray[pieceIndex] = null;
    }
	#endregion
	
	public Cell GetCellForCoordinates(int x, int y)
	{
        // Out-of-range coordinates return null instead of wrapping into a neighbouring row through
        // the flat index.
        if(x < 0 || x > gridWidth - 1 || y < 0 || y > gridHeight - 1){
		    return null;
        }
		
		return cellArray[GetIndexFromCoordinates(x,y)];
	}
	
	/// <summary>
	/// Returns the cell's world x and y with z taken from PiecesZPosition, so pieces sit at a fixed
	/// depth relative to the grid. Out-of-range coordinates return Vector3.zero.
	/// </summary>
	public Vector3 GetCellPositionForCoordinates(int x, int y)
	{
        if(x < 0 || x > gridWidth - 1 || y < 0 || y > gridHeight - 1){
			return Vector3.zero;
        }

        int index = GetIndexFromCoordinates(x, y);
		return new Vector3(cellArray[index].transform.position.x, cellArray[index].transform.position.y, PiecesZPosition());
	}

    public PieceObject GetPieceForIndex(int index)
    {
        // The bounds check uses the list length, not the grid dimensions.
        if(index < 0 || index >= pieceArray.Count)
        {
            return null;
        }

        return pieceArray[index];
    }

	public PieceObject GetPieceForCoordinates(int x, int y)
	{
        if(x < 0 || x > gridWidth - 1 || y < 0 || y > gridHeight - 1){
            return null;
        }
		
		// This is the same row-major formula as GetIndexFromCoordinates, applied after the range
		// check.
		return pieceArray[y * gridWidth + x];
	}

    // finds the piece in the column that is the highest in position and returns its position
    public Vector3 GetHighestPiecePositionInColumn(int column)
    {
        // The -1 values mark "no piece found yet". If the column is empty they are returned as
        // they are, apart from z.
        Vector3 returnVector = new Vector3(-1,-1,-1);

        PieceObject highestPiece = null;
        // search for the highest piece in the column
        for (int index = column; index < pieceArray.Count; index += gridWidth)
        {
            if (pieceArray [index] != null)
            {
                // Stepping by gridWidth from the column index visits that column's cells from
                // bottom to top. The comparison uses world y, so pieces in mid-fall count at their
                // current height.
                if (returnVector.y == -1 || pieceArray [index].transform.position.y > returnVector.y) {
                    returnVector = pieceArray [index].transform.position;
                    highestPiece = pieceArray [index];
                }
            }
        }

        // if a piece was not found, set up so that the new piece comes from the bottom
        float retX = returnVector.x;

        if (highestPiece != null) {
            // When a piece was found, x snaps to the cell centre of its grid slot rather than the
            // piece's possibly animating x.
            retX = GetCellPositionForCoordinates (highestPiece.GridCoords.x, highestPiece.GridCoords.y).x;
        }

        return new Vector3(retX,returnVector.y,PiecesZPosition());
    }
	#endregion
	
    #region Private Methods
    private float PiecesZPosition()
    {   
        // Pieces sit one unit less in z than the grid object.
        return gameObject.transform.position.z - 1;
    }

    /// <summary>
    /// Returns the mean position of the matched pieces. An empty list returns Vector2.zero, which
    /// avoids dividing by zero.
    /// </summary>
    private static Vector2 GetAveragePositionOfMatches(List<PieceScore> matchedPieces){
        if(matchedPieces.Count == 0){
            return Vector2.zero;
        }
        
        float xtotal = 0;
        float ytotal = 0;
        
        // get average of all gameobjects
        foreach(PieceScore pieceScore in matchedPieces)
        {
            xtotal += pieceScore.Position.x;
            ytotal += pieceScore.Position.y;
        }
        
        return new Vector2(xtotal / matchedPieces.Count,ytotal / matchedPieces.Count);
    }
    
    /// <summary>
    /// Counts matched pieces per type and returns the colour of the most frequent one. A later type
    /// replaces the current pick only with a strictly higher count, so ties keep whichever the
    /// dictionary yields first. An empty list returns Red's colour.
    /// </summary>
    private static Color GetModalColorOfMatches(List<PieceScore> matchedPieces){
        Dictionary<PieceObject.ePieceType, int> colorFrequency = new Dictionary<PieceObject.ePieceType, int>();
        
        foreach(PieceScore piece in matchedPieces)
        {
            if (colorFrequency.ContainsKey(piece.PieceType))
            {
                colorFrequency[piece.PieceType]++;
            }
            else
            {
                colorFrequency[piece.PieceType] = 1;
            }
        }
        
        PieceObject.ePieceType modalType = PieceObject.ePieceType.Red;
        int maximumSeen = 0;
        foreach(var element in colorFrequency){
            if(element.Value > maximumSeen){
                modalType = element.Key;
                maximumSeen = element.Value;
            }
        }
        
        return PieceObject.ColorForType(modalType);
    }

    /// <summary>
    /// Measures the spacing lazily: a zero gridSpacing means "not measured yet". The code spawns a
    /// background cell far from the board, reads its sprite height, destroys it, and caches the
    /// height.
    /// </summary>
    public float GetCellSpacing(){
        //we don't know the cell spacing until there is a piece
        if(gridSpacing == 0){
            BackgroundCell backgroundCell = GameObject.Instantiate(cellPrefab.backgroundCellPrefab);
            backgroundCell.transform.position = new Vector3(10000000f,0,10000000f);
            gridSpacing = backgroundCell.GetComponent<tk2dSprite>().renderer.bounds.size.y;
            Destroy(backgroundCell.gameObject);
        }

        return gridSpacing;
    }
    
    /// <summary>
    /// Sum of the absolute axis differences. For example, (1, 2) and (4, 0) give 3 + 2 = 5.
    /// </summary>
    private static int ManhattanDistanceBetween(GridPosition gp1, GridPosition gp2){
        return Mathf.Abs(gp2.x - gp1.x) + Mathf.Abs(gp2.y - gp1.y);
    }
	#endregion

	#region Level Completion
    /// <summary>
    /// Forwards to levelWinCheck, which must already exist. StartWithLevel creates it.
    /// </summary>
    public void AddTimeBonus(float seconds){
        levelWinCheck.AddTimeBonus(seconds);
    }

    public void AddMoveBonus(int moves){
        levelWinCheck.AddMoveBonus(moves);
    }
    #endregion
    
    #region Level Pausing
    /// <summary>
    /// Pauses the level timer in levelWinCheck, stops any move hint, and raises GameIsPaused.
    /// </summary>
    public void PauseGame()
    {
        levelWinCheck.SetLevelPaused(true);
        StopMoveHint();
        GameIsPaused = true;
    }
    
    /// <summary>
    /// Restarts the hint timer and unpauses, then flags the board dirty so the board is looked at
    /// again after the pause.
    /// </summary>
    public void ResumeGame()
    {
        StartHintTimer();
        levelWinCheck.SetLevelPaused(false);
        GameIsPaused = false;
        SetBoardIsDirty();
    }
    #endregion
    
    #region Boosters
    // should called be the boost buttons when they are about to be selected
    public bool CheckForAndActivateBoost(PieceObject piece){

        if(activeBoost != eInLevelBoostType.None){
            ActivateBoost(piece);
            return true;
        }
        return false;
    }


    /// <summary>
    /// Applies the armed boost to the tapped piece. Each boost type accepts only certain piece
    /// kinds. On success it spends one booster from GameData (unless the button's tutorial has been
    /// shown), refreshes the button, runs the effect, records analytics and disarms the boost. A
    /// rejected piece returns early, leaving the boost armed and unrecorded.
    /// </summary>
    public void ActivateBoost(PieceObject piece){

        // Stops any running tween on the piece and resets it, so the boost effect does not fight
        // an animation already running.
        iTween.Stop (piece.gameObject, true);

        if(boostButton == null){
            AVDebug.LogError ("Why is boost button null?");
            return;
        }

        switch (activeBoost) {
        case eInLevelBoostType.RemoveSingleShell:

                if (piece.isBasic || piece.isLineRemover || piece.isBomb || piece.isColorRemover || piece.isSwappingHazard) {
                    
                    if(!boostButton.TutorialShown){
                        Singleton<GameData>.Instance.ConsumeInLevelBooster (activeBoost);
                    }
                    boostButton.UpdateAvailability();
                    
                    piece.ScoopPiece (true);

                } else {
                    AVDebug.LogWarning("This piece cannot be removed by scoop");
                    return;
                }
                break;

            case eInLevelBoostType.RemoveRow:

                if (piece.isBasic || piece.isStackableHazard || piece.isSwappingHazard || piece.isColorChangingHazard 
                    || piece.isTowerHazard || piece.isColorSpawningHazard) {
                    
                    if(!boostButton.TutorialShown){
                        Singleton<GameData>.Instance.ConsumeInLevelBooster (activeBoost);
                    }
                    boostButton.UpdateAvailability();

                    piece.RemoveRow (false);

                } else {
                    AVDebug.LogWarning("This piece cannot be removed by row remover");
                    return;
                }

                break;

            case eInLevelBoostType.RemoveColumn:

                if (piece.isBasic || piece.isStackableHazard || piece.isSwappingHazard || piece.isColorChangingHazard 
                    || piece.isTowerHazard || piece.isColorSpawningHazard)
                {
                    if(!boostButton.TutorialShown){
                        Singleton<GameData>.Instance.ConsumeInLevelBooster(activeBoost);
                    }
                    boostButton.UpdateAvailability();
                    piece.RemoveColumn (false);

                } else {
                    AVDebug.LogWarning("This piece cannot be removed by column remover");
                    return;
                }
                break;
                
            case eInLevelBoostType.RemoveSquare:
                
                if (piece.isBasic || piece.isStackableHazard || piece.isSwappingHazard || piece.isColorChangingHazard 
                    || piece.isTowerHazard || piece.isSpreadingHazard || piece.isSpreadingHazardGenerator || piece.isColorSpawningHazard)
                {   
                    if(!boostButton.TutorialShown){
                        Singleton<GameData>.Instance.ConsumeInLevelBooster(activeBoost);
                    }    
                    boostButton.UpdateAvailability();
                    piece.RemoveSquare (false);

                } else {
                    AVDebug.LogWarning("This piece cannot be removed by square remover");
                    return;
                }
                break;

            case eInLevelBoostType.RemoveColor:

                if (piece.isBasic || piece.isLineRemover || piece.isBomb || piece.isSwappingHazard 
                    || piece.isColorChangingHazard || piece.isTowerHazard)
                {
                    if(!boostButton.TutorialShown){
                        Singleton<GameData>.Instance.ConsumeInLevelBooster(activeBoost);
                    }    
                    boostButton.UpdateAvailability();

                    // The ball's travel span is the world x of a point 1.2 screen widths across,
                    // or 1.2 screen heights in landscape. The ball starts at the negative of that
                    // x, level with the tapped piece.
                    var camera = Camera.main;
                    var baseSize = camera.ScreenToWorldPoint(new Vector3(Screen.width * 1.2f, 0, 0)).x;

                    if(Singleton<OrientationManager>.Instance.GetOrientation() == OrientationManager.eDeviceOrientation.LandscapeLeft
                       || Singleton<OrientationManager>.Instance.GetOrientation() == OrientationManager.eDeviceOrientation.LandscapeRight)
                    {
                        baseSize = camera.ScreenToWorldPoint(new Vector3(Screen.height * 1.2f, 0, 0)).x;
                    }

                    Vector3 startPos = new Vector3(-baseSize, piece.transform.position.y, -1);

                    // The same duration drives both the effect lifetimes and the ball's flight, so
                    // each effect ends as the ball reaches the tapped piece.
                    float timeNeeded = TimeForBeachBallToReachPiece(piece);

                    //add beach ball particle to selected
                    foreach(PieceObject p in pieceArray){
                        if(p == null){
                            continue;
                        }

                        if(p.PieceType == piece.PieceType && !p.isBomb && !p.isLineRemover){
                            Vector3 effectPosition = p.transform.position;
                            effectPosition.z = effectPosition.z + .02f; // place in front
                            GameObject effect = GameObject.Instantiate(beachBallEffect, effectPosition, Quaternion.identity);
                            AutoDestruct destruct = effect.AddComponent<AutoDestruct>();
                            destruct.timeToDeath = timeNeeded;
                            destruct.Reset();
                            p.willBeRemovedByBeachBall = true;

                            Singleton<SoundController>.Instance.PlayNonStackedSoundClip (SoundController.ClipName.RainbowShellCreated, .1f);
                        }
                    }

                    GameObject ball = GameObject.Instantiate(beachBall, startPos, Quaternion.identity);

                    // The ball moves linearly to the tapped piece's x. On arrival, MatchColors
                    // clears the pieces and sends the ball on to the positive x of its travel
                    // span.
                    iTween.MoveTo (ball, iTween.Hash ("time", timeNeeded, "x", piece.transform.position.x, 
                                                           "easetype", iTween.EaseType.linear,
                                                           "oncomplete", (Action<object>)((obj) => { 
                                                                                                     MatchColors(piece, ball, baseSize);
                                                                                                    } )
                                                          )
                                                );

                } else {
                    AVDebug.LogWarning("This piece cannot be removed by color remover");
                    return;
                }

                break;
        }

        // track usage
        Singleton<Analytics>.Instance.RecordBoosterUsed(activeBoost, Singleton<GridManager>.Instance.CurrentLevel);

        DeactivateBoosts (true);
    }

    /// <summary>
    /// Hands the tapped piece and its type to HandleMatchedPieces, marks the board dirty, then
    /// moves the ball on for the remaining part of a two-second flight.
    /// </summary>
    private void MatchColors(PieceObject piece, GameObject ball, float targetX){
        Singleton<SoundController>.Instance.PlayNonStackedSoundClip (SoundController.ClipName.RainbowShellUsed, .1f);

        HandleMatchedPieces (new List<PieceObject>{ piece }, piece.PieceType);
        TorriRo.Singleton<GridManager>.Instance.SetBoardIsDirty ();
        
        // The remaining time is 2 seconds minus the first leg. A piece at x = 3.16 took 1.4
        // seconds to reach, so this leg lasts 0.6 seconds.
        iTween.MoveTo (ball, iTween.Hash ("time", 2f - TimeForBeachBallToReachPiece(piece), "x", targetX, 
                                               "easetype", iTween.EaseType.linear));
    }

    /// <summary>
    /// Gives a time of 1 second plus 0.8 seconds per 6.32 units of the piece's world x. Example: x
    /// = 3.16 gives 0.5 * 0.8 = 0.4, so 1.4 seconds, and x = 0 gives 1 second. A negative x
    /// shortens it below 1.
    /// </summary>
    private float TimeForBeachBallToReachPiece(PieceObject piece){
        float distance = piece.transform.position.x;
        float xSection = (distance / (6.32f));
        float overflowWeight = xSection * .8f;
        return 1f + overflowWeight;
    }

    /// <summary>
    /// Fetches the HUD lazily if it is missing, clears every boost button's selection, then disarms
    /// the active boost.
    /// </summary>
    private void DeactivateBoosts(bool boosterWasUsed = false){

        if (levelHud == null) {
            levelHud = GetMenu();
        }
        
        if (levelHud != null) {
            levelHud.DeactivateAllBoostsAndClearLastSelection(boosterWasUsed);
        }

        // deactivate everything
        activeBoost = eInLevelBoostType.None;
    }
    #endregion

    #region Level Setup
    public int CurrentLevel
    {
        get { return playingLevelNumber; }
    }

    public bool IsAnimatingPiecesIn { get; protected set; }

    /// <summary>
    /// Order matters here. A life is spent and counters are reset first, then the level loads, and
    /// levelWinCheck is created before BeginLevel and the pre-level boosts need it. Pre-level
    /// boosts are stored and applied only after the grid has loaded.
    /// </summary>
    public void StartWithLevel(int levelNumber, List<PreLevelBoostButton> preLvlBoosts = null)
    {
        Singleton<SoundController>.Instance.StreamAudioClip(SoundController.ClipName.GameBackground);
        Singleton<LivesHandler>.Instance.ConsumeALife();
        NumberOfMovesMade = 0;
        ClearingSpecialsActive = false;
        UpdateGrid();
        LoadAndPlayLevel(false, levelNumber);
        if(levelWinCheck == null){
            levelWinCheck = gameObject.AddComponent<LevelCompleteCheck>();
        }

        if(preLvlBoosts != null){
            activatedPreBoosts = preLvlBoosts;
            ApplyPreLevelBoosts(preLvlBoosts);
        }

        enabled = true;
        BeginLevel();
        ResetUndo();
    }

    /// <summary>
    /// Clears the failure and completion flags and marks pieces as settled. It then hides the
    /// pieces and pauses the level until the player dismisses the instruction banner, whose handler
    /// starts the pop-in coroutine. Without the HUD, an error is logged and the coroutine is not
    /// started.
    /// </summary>
    private void BeginLevel()
    {
        Singleton<GameData>.Instance.DidFailLastLevelAttempt = false;
        tutorialToShow = Singleton<StoryManager>.Instance.CheckForAndLoadTutorial(playingLevelNumber, false);

        levelWinCheck.CheckGameModeHudObjects(winConditions);
        Singleton<GridCameraContainer>.Instance.EnableCamera();

        IsAnimatingPiecesIn = false;
        LevelHasCompleted = false;
        GameIsPaused = false;
        piecesSettled = true;
        piecesSettledDirty = false;

        SetupAnimateInSequence();

        levelHud = GetMenu();
        if(levelHud != null)
        {
            levelWinCheck.SetLevelPaused(true);
            levelHud.instructionBanner.ShowBannerWithContinueHandler(winConditions, () => {
                StartCoroutine(AnimatePiecesIn());
            });
        }
        else
        {
            AVDebug.LogError("GridManager(Creation) : Failed to find MenuLevelHud");
        }

        StartCoroutine(DelayedUnloadUnusedAssets());
    }

    /// <summary>
    /// In level editor mode nothing is hidden. Otherwise every piece is shrunk and deactivated, and
    /// the grid is squashed flat, then scaled back to full size over 0.5 seconds after a 0.5 second
    /// delay.
    /// </summary>
    private void SetupAnimateInSequence()
    {
        if(LevelEditorMode){
            return;
        }

        IsAnimatingPiecesIn = true;

        // hide the pieces until they pop in
        Vector3 startScale = new Vector3(.001f, .001f, 1f);
        foreach(PieceObject piece in pieceArray){
            if(piece != null){
                piece.transform.localScale = startScale;
                piece.gameObject.SetActive(false);
            }
        }

        transform.localScale = new Vector3(1f, .00001f, 1f);
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", .5f, "delay", .5f, "easetype", iTween.EaseType.easeOutSine));
    }

    /// <summary>
    /// Pops pieces in on their own random delays within about one second. It then waits half a
    /// second, starts any tutorial, and resumes the game either right away or when the tutorial
    /// story finishes.
    /// </summary>
    private IEnumerator AnimatePiecesIn()
    {
        // Each entry is one piece's appear time in seconds. It is set to -1 once that piece has
        // been shown.
        piecesToAnimateTime = PopulateAnimations.GetRandomAnimationDelayTimes(pieceArray.Count, 1f, cellArray, gridWidth, gridHeight);
        Hashtable hash = iTween.Hash("scale", Vector3.one, "time", .5f, "easetype", iTween.EaseType.easeOutElastic);

        // staggered sounds while the pieces appear
        for(int i = 0; i <= 10; i++)
        {
            // Random.Range with int arguments excludes the maximum, so this picks one of four
            // consecutive pop clips starting at ShellPop1. Eleven pops are queued 0.1 seconds
            // apart.
            int randomSound = UnityEngine.Random.Range(0, 4);
            Singleton<SoundController>.Instance.PlayClipWithDelay(SoundController.ClipName.ShellPop1 + randomSound, i * .1f);
        }

        // snap every piece onto its cell
        for(int i = 0; i < pieceArray.Count; i++)
        {
            if(pieceArray[i] != null)
            {
                Cell cell = GetCellForCoordinates(pieceArray[i].GridCoords.x, pieceArray[i].GridCoords.y);
                if(cell != null)
                {
                    Vector3 pos = cell.transform.position;
                    pos.z = pieceArray[i].transform.position.z;
                    pieceArray[i].transform.position = pos;
                }
            }
        }

        float totalTime = 0f;
        bool keepGoing = true;
        while(keepGoing)
        {
            totalTime += Time.deltaTime;
            if(totalTime > 1f){
                keepGoing = false;
            }

            for(int i = 0; i < piecesToAnimateTime.Length; i++)
            {
                if(piecesToAnimateTime[i] == -1f){
                    continue;
                }

                // show everything that is left on the last pass
                if(!keepGoing || piecesToAnimateTime[i] <= totalTime)
                {
                    piecesToAnimateTime[i] = -1f;
                    PieceObject piece = pieceArray[i];
                    if(piece != null)
                    {
                        piece.gameObject.SetActive(true);
                        iTween.ScaleTo(piece.gameObject, hash);
                    }
                }
            }

            yield return new WaitForEndOfFrame();
        }

        piecesToAnimateTime = null;
        yield return new WaitForSeconds(.5f);

        if(tutorialToShow != null){
            tutorialToShow.StartStory();
        }

        IsAnimatingPiecesIn = false;

        if(TutorialIsActive)
        {
            // While a tutorial is running, resuming waits for the story to finish, so pieces and
            // timers stay paused under it.
            Singleton<StoryManager>.Instance.StoryFinishedHandler += () => {
                ResumeGame();
                levelWinCheck.SetLevelPaused(false);
            };
        }
        else
        {
            ResumeGame();
            levelWinCheck.SetLevelPaused(false);
        }
    }

    /// <summary>
    /// Records the level number, then loads its data. If no data loads, it returns without touching
    /// the current grid. A level flagged fixedColors always keeps its saved piece configuration.
    /// </summary>
    private void LoadAndPlayLevel(bool keepPieceConfiguration = false, int levelNumber = 0)
    {
        playingLevelNumber = levelNumber;

        LevelDataStruct levelData = GridSaving.LoadLevel(levelNumber);
        if(levelData == null){
            return;
        }

        keepPieceConfiguration = keepPieceConfiguration || levelData.fixedColors;
        fixedColors = keepPieceConfiguration;
        LoadLevelFromData(levelData, keepPieceConfiguration);
    }

    /// <summary>
    /// Rebuilds the board from level data. The old cells are destroyed first, because
    /// ResetAllContent replaces cellArray and would lose those references. Width and height must be
    /// set before CreateGameGrid sizes the grid and border, and cells and pieces are loaded last
    /// into the fresh lists.
    /// </summary>
    public void LoadLevelFromData(LevelDataStruct levelData, bool keepPieceConfiguration = false)
    {
        transform.localPosition = Vector3.zero;
        RemoveGameGrid();
        ResetAllContent();

        // Star thresholds reach the score bar only when a score animator exists.
        if(Singleton<ScoreManager>.Instance.scoreAnimator != null)
        {
            Singleton<ScoreManager>.Instance.Reset();
            Singleton<ScoreManager>.Instance.scoreAnimator.SetStarScores(levelData.winConditions.TargetScores.OneStar,
                                                                          levelData.winConditions.TargetScores.TwoStars,
                                                                          levelData.winConditions.TargetScores.ThreeStars,
                                                                          levelData.winConditions.TargetScores.ScoreBarLimit);
        }

        winConditions = levelData.winConditions;
        numberOfColorsEnabled = levelData.NumberOfColorsEnabled;
        gridWidth = levelData.GridWidth;
        gridHeight = levelData.GridHeight;
        createdWidth = gridWidth;
        createdHeight = gridHeight;

        CreateGameGrid();
        PrepareForPieceCreation();
        UpdateSpawners();
        LoadCellsAndPieces(levelData, keepPieceConfiguration);
    }
    #endregion

    #region Level Editing
    /// <summary>
    /// Turns cell colliders on or off so cells can be clicked while editing, and sets piece alpha
    /// to 0.5 during editing and 1 otherwise.
    /// </summary>
    private void SetGridCellsEditable(bool editable)
    {
        GridCellsEditable = editable;

        for(int index = 0; index < cellArray.Count; index++)
        {
            if(cellArray[index].collider != null){
                cellArray[index].collider.enabled = editable;
            }
        }

        // fade the pieces while the cells are being edited
        for(int index = 0; index < pieceArray.Count; index++)
        {
            if(pieceArray[index] != null)
            {
                Color color = pieceArray[index].SpriteObject.color;
                color.a = editable ? .5f : 1f;
                pieceArray[index].SpriteObject.color = color;
            }
        }
    }
    #endregion

    #region Grid Definition
    /// <summary>
    /// Destroys every child right away and starts with empty cell and piece lists. It then creates
    /// fresh container objects for cells, the border and spawners under the grid manager. It must
    /// come before CreateGameGrid, which uses borderGenerator.
    /// </summary>
    private void ResetAllContent()
    {
        this.RemoveAllChildrenImmediate();
        transform.localPosition = Vector3.zero;

        pieceArray = new List<PieceObject>();
        cellArray = new List<Cell>();

        gridObject = new GameObject();
        gridObject.name = "Grid Cells";
        gridObject.transform.parent = transform;

        borderObject = new GameObject();
        borderObject.name = "Grid Border";
        borderGenerator = borderObject.AddComponent<BorderGenerator>();
        borderObject.transform.parent = transform;

        spawnersObject = new GameObject();
        spawnersObject.name = "Piece Spawners";
        spawnersObject.transform.parent = transform;
    }

    private void RemoveGameGrid()
    {
        // cellArray is null before the first level loads, so there is nothing to remove.
        if(cellArray == null){
            return;
        }

        foreach(Cell cell in cellArray)
        {
            if(cell != null && cell.gameObject != null){
                DestroyImmediate(cell.gameObject);
            }
        }

        cellArray.Clear();
    }

    /// <summary>
    /// Builds the cells from the current gridWidth and gridHeight, adds a border of the same size,
    /// and refreshes the spawners.
    /// </summary>
    private void CreateGameGrid()
    {
        GenerateGrid();
        borderGenerator.AddBorderToGrid(gridWidth, gridHeight);
        UpdateSpawners();
    }
    #endregion
}
