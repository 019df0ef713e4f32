/*
 * Handles what follows a swap on the match-three grid: it turns long and crossing runs into
 * special pieces, starts removal and scoring of matched pieces, and settles the board between
 * turns. PostMoveAnimation runs after a swap. It either accepts a combo, undoes a swap that made
 * no match, or starts the match phase. PostMovementCheck then handles refill, scoring and cascade
 * checks in repeated passes, and once nothing is left to match it runs the per-turn hazard updates
 * and AllPiecesStoppedMoving. The flags matchInProgress, latePiecesCanUpdate, boardIsDirty and
 * postMoveCheking, plus the piecesToScore queue, carry a turn from one step to the next. Grid
 * counters and a tutorial that restricts which swap is allowed complete the file.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TorriRo;
using SimpleJSON;
using System;
using UnityEngine.SceneManagement;

public partial class GridManager : TorriRo.Singleton<GridManager>
{
    #region Piece Manipulaiton

    /// <summary>
    /// Scans both match lists for runs of the line-remover length and converts one piece of each
    /// run into a line remover. A horizontal run yields a vertical remover and a vertical run a
    /// horizontal one. Each converted piece adds its base score, is checked for hazards and is
    /// returned.
    /// </summary>
    private List<PieceObject> FindAndConvertLineRemovers(List<PieceObject> horizontalMatches, List<PieceObject> verticalMatches, PieceObject swap1, PieceObject swap2)
    {
        List<PieceObject> newLines = new List<PieceObject>();

        // The horizontal pass runs first and marks its pieces at once, so those pieces already
        // break runs when the vertical list is scanned.
        CheckForMatchOfLength(horizontalMatches, swap1, swap2, PieceObject.eLineRemoverDirection.Horizontal, GameConstants.Grid.ChainLengthForLineRemover, 
            delegate (PieceObject piece, List<PieceObject> piecesInMatch)
            {
                if (piece != null)
                {
                    ScoreManager.Instance.AddToScore(piece.BaseScore);
                    piece.ConvertToLineRemover(PieceObject.eLineRemoverDirection.Vertical);
                    CheckForHazards(piece);
                    newLines.Add(piece);
                }
                // Sits outside the null check, so a run whose chosen piece was rejected still has
                // its pieces marked and cannot feed a later powerup search.
                MarkPiecesAsUsedInPowerup(piecesInMatch);
            });

        CheckForMatchOfLength(verticalMatches, swap1, swap2, PieceObject.eLineRemoverDirection.Vertical, GameConstants.Grid.ChainLengthForLineRemover, 
            delegate (PieceObject piece, List<PieceObject> piecesInMatch)
            {
                if (piece != null)
                {
                    ScoreManager.Instance.AddToScore(piece.BaseScore);
                    piece.ConvertToLineRemover(PieceObject.eLineRemoverDirection.Horizontal);
                    CheckForHazards(piece);
                    newLines.Add(piece);
                }
                MarkPiecesAsUsedInPowerup(piecesInMatch);
            });

        return newLines;
    }

    /// <summary>
    /// Same scan as for line removers, but with the color-remover run length and no change of
    /// direction. Here a run's pieces are only marked as used when a piece was chosen to convert,
    /// so a run whose pick was rejected leaves its pieces unmarked.
    /// </summary>
    private List<PieceObject> FindAndConvertColorRemovers(List<PieceObject> horizontalMatches, List<PieceObject> verticalMatches, PieceObject swap1, PieceObject swap2)
    {
        List<PieceObject> newColors = new List<PieceObject>();

        CheckForMatchOfLength(horizontalMatches, swap1, swap2, PieceObject.eLineRemoverDirection.Horizontal, GameConstants.Grid.ChainLengthForColorRemovers, 
            delegate (PieceObject piece, List<PieceObject> piecesInMatch)
            {
                if (piece != null)
                {
                    ScoreManager.Instance.AddToScore(piece.BaseScore);
                    piece.ConvertToColorRemover();
                    CheckForHazards(piece);
                    newColors.Add(piece);
                    
                    MarkPiecesAsUsedInPowerup(piecesInMatch);
                }
            });

        CheckForMatchOfLength(verticalMatches, swap1, swap2, PieceObject.eLineRemoverDirection.Vertical, GameConstants.Grid.ChainLengthForColorRemovers, 
            delegate (PieceObject piece, List<PieceObject> piecesInMatch)
            {
                if (piece != null)
                {
                    ScoreManager.Instance.AddToScore(piece.BaseScore);
                    piece.ConvertToColorRemover();
                    CheckForHazards(piece);
                    newColors.Add(piece);
                    
                    MarkPiecesAsUsedInPowerup(piecesInMatch);
                }
            });
        return newColors;
    }

    /// <summary>
    /// Turns each plain piece that appears in both match lists into a bomb, which is where a
    /// horizontal and a vertical run cross. Both lists need at least three pieces, otherwise an
    /// empty list is returned and nothing is converted.
    /// </summary>
    private List<PieceObject> FindAndConvertBombs(List<PieceObject> horizontalMatches, List<PieceObject> verticalMatches)
    {
        List<PieceObject> newBombs = new List<PieceObject>();
        if (horizontalMatches.Count < 3 || verticalMatches.Count < 3)
        {
            return newBombs;
        }

        foreach (PieceObject hmatch in horizontalMatches)
        {
            // Pieces that are already special are skipped on either side, so an existing bomb,
            // line remover or color remover at a crossing is not converted again.
            if (hmatch.isBomb || hmatch.isLineRemover || hmatch.isColorRemover)
            {
                continue;
            }
            foreach (PieceObject vmatch in verticalMatches)
            {
                if (vmatch.isBomb || vmatch.isLineRemover || vmatch.isColorRemover)
                {
                    continue;
                }
				
					// Pieces are compared by reference. Example: row run (2,5),(3,5),(4,5) and
					// column run (3,4),(3,5),(3,6) share only the piece at (3,5), which becomes
					// the bomb.
					if (hmatch == vmatch)
					{
						newBombs.Add(hmatch);
						hmatch.ConvertToBomb();
						// Setting the flag directly makes any later CheckForMatchOfLength scan
						// treat this piece as a break in a run.
						hmatch.HasBeenMatchedForPowerup = true;
						CheckForHazards(hmatch);
						
						ScoreManager.Instance.AddToScore(hmatch.BaseScore);
					}
				
				
            }
        }


        return newBombs;
    }

    /// <summary>
    /// Flags each piece of a found run so CheckForMatchOfLength skips it and ends any run at it.
    /// </summary>
    private void MarkPiecesAsUsedInPowerup(List<PieceObject> piecesInMatch)
    {
        foreach (var piece in piecesInMatch)
        {
            piece.HasBeenMatchedForPowerup = true;
        }
    }

    /// <summary>
    /// Callback for CheckForMatchOfLength: piece is the one chosen to become the powerup, or null
    /// when none qualified, and piecesInMatch is the run. That list is the scanner's working buffer
    /// and is cleared when the next run starts, so a callback needing it later must copy it.
    /// </summary>
    delegate void ChainFoundDelegate(PieceObject piece, List<PieceObject> piecesInMatch);

    /// <summary>
    /// Walks the list in order, tracking a run of same-type pieces whose coordinate along the given
    /// direction steps by one from the run's first piece. When the run length equals
    /// targetLineLength, chainFound is called and the next unused piece starts a fresh run. Only
    /// runs whose pieces appear in increasing coordinate order are found.
    /// </summary>
    void CheckForMatchOfLength(List<PieceObject> matches, PieceObject swap1, PieceObject swap2, PieceObject.eLineRemoverDirection direction,
        int targetLineLength, ChainFoundDelegate chainFound)
    {
        PieceObject startingPiece = null;
        PieceObject swapSpecial = null;
        List<PieceObject> listOfMatches = new List<PieceObject>();
        int currentChainLength = 1;
        // Starts true and is only cleared when a swapped piece in a run is already a bomb or line
        // remover. Nothing resets it, so it stays false for the rest of the scan.
        bool ignoreSwapSpecial = true;

        foreach (PieceObject piece in matches)
        {
            // With three or fewer pieces in the list nothing is scanned, so only matches of four
            // or more can produce a powerup. The count does not change inside the loop.
            if (matches.Count > 3)
            {
                // A piece already used by another powerup ends the current run, and the next
                // unused piece starts a new one.
                if (piece.HasBeenMatchedForPowerup)
                {
                    startingPiece = null;
                    continue;
                }
                if (startingPiece == null)
                {
                    startingPiece = piece;
                    currentChainLength = 1;
                    listOfMatches.Clear();
                    listOfMatches.Add(piece);

                }
                else
                {
                    // Horizontal example: a run starting at x=2 with length 3 expects its next
                    // piece at x=5. A piece at x=6 fails this test and restarts the run from
                    // itself.
                    bool isNextContinguousPiece = false;
                    if (direction == PieceObject.eLineRemoverDirection.Horizontal)
                    {
                        isNextContinguousPiece = (piece.GridCoords.x == startingPiece.GridCoords.x + currentChainLength);
                    }
                    else
                    {
                        isNextContinguousPiece = (piece.GridCoords.y == startingPiece.GridCoords.y + currentChainLength);
                    }

                    if (isNextContinguousPiece && (piece.PieceType == startingPiece.PieceType))
                    {
                        currentChainLength++;
                        listOfMatches.Add(piece);

                        // A swapped piece inside the run is recorded as the preferred piece to
                        // convert. If it is already a bomb or line remover, continue skips the
                        // length check for this piece, so reaching the target length exactly on it
                        // does not report the run.
                        if (piece == swap1)
                        {
                            swapSpecial = swap1;
                            if (piece.isBomb || piece.isLineRemover)
                            {
                                ignoreSwapSpecial = false;
                                continue;
                            }
                        }

                        if (piece == swap2)
                        {
                            swapSpecial = swap2;
                            if (piece.isBomb || piece.isLineRemover)
                            {
                                ignoreSwapSpecial = false;
                                continue;
                            }
                        }

                        if (currentChainLength == targetLineLength)
                        {
                            // Keeps the recorded swapped piece only while no special swap was
                            // seen. Otherwise it falls back to the run's first piece, or to null
                            // if that piece is a bomb or line remover. Example: target 4, run at
                            // x=1..4 with the swapped piece at x=3, so the piece at x=3 is
                            // converted.
                            if (swapSpecial == null || !ignoreSwapSpecial)
                            {
                                swapSpecial = startingPiece;
                                if (swapSpecial.isBomb || swapSpecial.isLineRemover)
                                {
                                    swapSpecial = null;
                                }
                            }
                            chainFound(swapSpecial, listOfMatches);
                            // Clearing the start makes the next piece open a new run, and the
                            // buffer passed to chainFound is cleared at that point.
                            startingPiece = null;
                        }
                    }
                    else
                    {
                         // A gap or a change of type restarts the run at this piece rather than
                         // dropping it.
                         startingPiece = piece;
                        currentChainLength = 1;
                        listOfMatches.Clear();
                        listOfMatches.Add(piece);
                    }
                }
            }
        }
    }
	
	/// <summary>
	/// Turns each piece of the given color in basicPieces into a line remover with a random
	/// direction, leaving existing bombs and line removers unchanged. Every piece of that color,
	/// converted or not, is returned.
	/// </summary>
	private List<PieceObject> ConvertColorToLineRemover(PieceObject.ePieceType color)
	{	
		// The direction is picked by random index over all values defined by the direction enum,
		// using a fresh Random per call.
		var rand = new System.Random();
		var randomArrayofDirections = Enum.GetValues(typeof(PieceObject.eLineRemoverDirection));
		
		List<PieceObject> listOfConvertedPieces = new List<PieceObject>();
		foreach (var p in basicPieces)
		{
			if (p == null)
			{
				continue;
			}
			
			if (p.PieceType == color)
			{
				if (!p.isLineRemover && !p.isBomb)
				{

					PieceObject.eLineRemoverDirection direction = (PieceObject.eLineRemoverDirection)randomArrayofDirections.GetValue(rand.Next(randomArrayofDirections.Length));
					p.ConvertToLineRemover(direction);
				}
				listOfConvertedPieces.Add(p);
			}
		}

		return listOfConvertedPieces;
	}
	
	/// <summary>
	/// Turns each piece of the given color in basicPieces into a bomb, leaving existing bombs and
	/// line removers unchanged, and returns every piece of that color.
	/// </summary>
	private List<PieceObject> ConvertColorToBombs(PieceObject.ePieceType color)
	{
		List<PieceObject> listOfConvertedPieces = new List<PieceObject>();
		foreach (var p in basicPieces)
		{
			if (p == null)
			{
				continue;
			}
			
			if (p.PieceType == color)
			{
				if (!p.isLineRemover && !p.isBomb)
				{
					p.ConvertToBomb();
				}
				listOfConvertedPieces.Add(p);
			}
		}
		return listOfConvertedPieces;
	}

    /// <summary>
    /// Starts removal of each matched piece in grid order and queues each for scoring. When
    /// colorToRemoveAllOf names a color rather than the default Unmatching, every piece of that
    /// color is appended to piecesMatched, so the caller's list grows too. Every removal in such a
    /// call waits 0.6 s, except pieces of that color flagged willBeRemovedByBeachBall, which go at
    /// once.
    /// </summary>
    public void HandleMatchedPieces(List<PieceObject> piecesMatched, PieceObject.ePieceType colorToRemoveAllOf = PieceObject.ePieceType.Unmatching)
    {
        for (int i = 0; i < pieceArray.Count; i++)
        {
            var piece = pieceArray[i];
            if (piece != null)
            {
                var extraPieceDelay = 0f;

                if (colorToRemoveAllOf != PieceObject.ePieceType.Unmatching)
                {
                    extraPieceDelay = 0.6f;
                    if (piece.PieceType == colorToRemoveAllOf)
                    {
						if (piece.willBeRemovedByBeachBall)
						{
							extraPieceDelay = 0f;
						}
                        if (!piece.isColorRemover)
                        {
                            // The removed color's pieces score double unless they are color
                            // removers, so a base score of 10 becomes 20.
                            piece.BaseScore = piece.BaseScore*2;
                        }
                        if (!piece.isBomb && !piece.isLineRemover && !piece.willBeRemovedByBeachBall)
                        {
                            AddRainbowRadial(piece);
                        }
                        // A piece already in the list may be added again. Each grid slot is
                        // visited once, so it is still only removed and queued once here.
                        piecesMatched.Add(piece);
                    }
                }
                if (piecesMatched.Contains(piece))
                {
					// The coroutine runs on the piece itself, so it stops if that piece's object
					// is destroyed or deactivated.
					piece.StartCoroutine(piece.MatchPieceAfterDelay(extraPieceDelay, false));
                    piecesToScore.Add(new PieceScore(piece));
                }
            }
        }
        
    }

    /// <summary>
    /// Ends the match phase that PostMoveAnimation, PostMovementCheck and LatePieceCheck start
    /// before waiting matchDelay.
    /// </summary>
    public void CommitMatches(List<PieceObject> matchedPieces)
    {
        matchInProgress = false;
        
        
    }

    /// <summary>
    /// Turns the queued piecesToScore into one animated score at a position and color computed from
    /// the queued pieces, then clears the queue. The multiplier only rises when the animated score
    /// is positive, and the level goal is told a chain was matched. With an empty queue nothing
    /// happens.
    /// </summary>
    public void ScorePieces()
    {
        if (piecesToScore.Count == 0)
        {
            return;
        }

        Vector2 position = GetAveragePositionOfMatches(piecesToScore);
        Color color = GetModalColorOfMatches(piecesToScore);

        int score = ScoreManager.Instance.AnimateScore(position, color);

		// Count is already known to be non-zero here, so only the score decides.
		if (piecesToScore.Count > 0 && score > 0)
		{
			ScoreManager.Instance.IncrementMultiplier();
		}

        // levelWinCheck is optional. Without it no goal is updated.
        if (levelWinCheck != null)
        {
            levelWinCheck.MatchedChain();
        }

        piecesToScore.Clear();
    }

    #endregion

    /// <summary>
    /// Runs after two pieces swap. It blocks input and waits for the swap time, then treats a combo
    /// of the two pieces as a match of just those two. Otherwise it searches for full matches and
    /// undoes a swap that made none. On a match it notifies the level goal, waits matchDelay,
    /// dirties the board, checks bottom collectables for both pieces, ends the match phase and
    /// counts the move.
    /// </summary>
    IEnumerator PostMoveAnimation(PieceObject swappee, PieceObject swapper)
    {
        CanMakeMove = false;

        yield return new WaitForSeconds(swapMoveTime);
        bool hasCombo = CheckForCombo(swapper, swappee);
        List<PieceObject> matchedPieces;
        if (hasCombo)
        {
            yield return new WaitForSeconds(matchDelay);
			
            matchedPieces = new List<PieceObject>(){swappee, swapper};
            // Lets PostMovementCheck run the hazard turn once this move's cascades have settled.
            latePiecesCanUpdate = true;
        }
        else
        {
            matchedPieces = CheckForCompleteMatches(swappee, swapper);
            
            if (matchedPieces.Count == 0)
            {
                UndoPiecesSwap(swappee, swapper);
                
                // An undone swap is not a turn, so hazards must not advance for it.
                latePiecesCanUpdate = false;
                yield break;
            }
            swapInProgress = true;
            latePiecesCanUpdate = true;
            // Reset on each accepted normal swap. While it stays false, spreading hazard
            // generators get their update in PostMovementCheck.
            SpreadingHazardWasMatchedThisTurn = false;
        }

        swapInProgress = false;

        if (levelWinCheck != null)
        {
            levelWinCheck.CompletedMatch();
        }

        matchInProgress = true;

        yield return new WaitForSeconds(matchDelay);

        SetBoardIsDirty();

        swappee.CheckBottomCollectableRemoval();
        swapper.CheckBottomCollectableRemoval();
        CommitMatches(matchedPieces);
        // Counted only for accepted moves. AllPiecesStoppedMoving lets spreading hazards spread
        // only once this is above zero.
        NumberOfMovesMade++;
    }

    /// <summary>
    /// One settle pass over the board. It refills the grid and scores what was queued. A portal
    /// transfer or diagonal fall ends the pass with the board dirty, and unsettled pieces end it
    /// quietly. On a settled board it looks for cascaded matches, and when there are none it gives
    /// hazards their turn if allowed, then ends the turn if nothing dirtied the board.
    /// </summary>
    IEnumerator PostMovementCheck()
    {
        // postMoveCheking stops a second pass starting while one is suspended on a yield. Every
        // exit after it is set clears it again.
        if (postMoveCheking)
        {
            yield break;;
        }
		postMoveCheking = true;
		
        // Cleared before the work so anything below that dirties the board again is seen by the
        // final check.
        boardIsDirty = false;

        ApplyGravityAndSpawnPieces();

        ScorePieces();
        
        if (CheckAllPortals())
        {
            SetBoardIsDirty();
            postMoveCheking = false;
            yield break;;
        }
		
		if (CheckForDiagonalFallingPieces())
		{
			SetBoardIsDirty();
            postMoveCheking = false;
			yield break;
		}

        // Matches are only searched once every piece has settled.
        if (!AreAllPiecesSettled())
        {
			postMoveCheking = false;
            yield break;
        }

        // A cascade involves no swapped pieces, so both are passed as null.
        List<PieceObject> matchedPieces = CheckForCompleteMatches(null, null);
        if (matchedPieces.Count > 0)
        {
            matchInProgress = true;
            yield return new WaitForSeconds(matchDelay);
            CommitMatches(matchedPieces);
        }
        else
        {
            if (latePiecesCanUpdate)
            {
                bool callLateCheck = false;
                if (UpdatePiecesNearBonfires())
                {
                    // Gives the bonfire changes 0.8 s before the next step.
                    yield return new WaitForSeconds(0.8f);
                }

                if (gameState != LevelCompleteCheck.GameState.None)
                {
                    yield return StartCoroutine(LatePieceCheck());
                }

                // Cleared before the hazard updates so hazards advance only once per accepted
                // move, even though this pass repeats.
                latePiecesCanUpdate = false;

                if (AmountOfCurrentHazards > 0)
                {
                    UpdateCurrents();
                    callLateCheck = true;
                }

                if (UpdateWhirlpools())
                {
                    callLateCheck = true;
                    boardIsDirty = true;
                }

                if (AmountOfSwappingHazards > 0)
                {
                    bool pieceWasMoved = UpdateSwappingPieces();
                    if (pieceWasMoved)
                    {
                        callLateCheck = true;
                    }
                }

                if (AmountOfTurtleHazards > 0)
                {
                    UpdateTurtlePieces();
                }

                if (AmountOfColorChangingHazards > 0)
                {
                    UpdateColorChangingHazards();
                    callLateCheck = true;
                }

                if (AmountOfSpreadingHazardGenerators > 0 && !SpreadingHazardWasMatchedThisTurn)
                {
                    UpdateSpreadingHazardGenerators();
                    callLateCheck = true;
                }

                // Currents, whirlpools, swaps, color changes and spreading can create new matches,
                // so one more delayed match check runs.
                if (callLateCheck)
                {
                    yield return StartCoroutine(LatePieceCheck());
                }

                DecrementExplodingHazardCounters();
            }

            // Only a board nothing has dirtied since the start of this pass ends the turn and
            // snaps pieces onto their cells.
            if (!boardIsDirty)
            {
                AllPiecesStoppedMoving();
                ForceAllPiecesIntoPlace();
            }
        }
		postMoveCheking = false;
    }
	
	/// <summary>
	/// Places each piece exactly on its cell's world position while keeping the piece's own z
	/// value.
	/// </summary>
	private void ForceAllPiecesIntoPlace()
	{
		for (int i = 0; i < pieceArray.Count; i++)
		{
			if (pieceArray[i] != null)
			{
				var cell = GridManager.Instance.GetCellForCoordinates(pieceArray[i].GridCoords.x, pieceArray[i].GridCoords.y);
				if (cell != null)
				{
					Vector3 position = cell.transform.position;
					position.z = pieceArray[i].transform.position.z;
					pieceArray[i].transform.position =position;
				}
			}
		}	
	}

    /// <summary>
    /// Waits swapMoveTime, then checks the whole board for matches. A match blocks input, waits
    /// matchDelay, ends the match phase and dirties the board. With no match, input is allowed
    /// again unless the level has completed.
    /// </summary>
    IEnumerator LatePieceCheck()
    {
        yield return new WaitForSeconds(swapMoveTime);

        List<PieceObject> matchedPieces = CheckForCompleteMatches(null, null);
        if (matchedPieces.Count > 0)
        {
            CanMakeMove = false;
            matchInProgress = true;
            yield return new WaitForSeconds(matchDelay);
            CommitMatches(matchedPieces);
            SetBoardIsDirty();
            swapInProgress = false;
            yield break;
        }
        CanMakeMove = !LevelHasCompleted;
    }

    /// <summary>
    /// End-of-turn handling once the board is still. It triggers gravity above each bottom-row
    /// cell, then lets bonfires act, and lets spreading hazards spread after the first move. If
    /// neither changed anything, the multiplier resets and end conditions are invoked. Otherwise
    /// the board is marked dirty instead. State is saved in both cases.
    /// </summary>
    void AllPiecesStoppedMoving()
    {
        for (int cx = 0; cx < gridWidth; cx++)
        {
            TriggerGravityOnAbovePieces(cx, 0);
        }

        bool spreadingHazardsSpread = false;
        bool piecesNearBonfiresUpdated = UpdatePiecesNearBonfires();

        if (AmountOfSpreadingHazards > 0 && NumberOfMovesMade > 0)
        {
            spreadingHazardsSpread = UpdateSpreadingHazards();
        }
        
        if (!piecesNearBonfiresUpdated && !spreadingHazardsSpread)
        {
            ScoreManager.Instance.ResetMultiplier();
            InvokeEndConditions();
        }
        else
        {
            boardIsDirty = true;
        }

        SaveState();
    }
	

	

	
    //================================================================================================
    // Level Information
    //================================================================================================

    #region Level Information

    public int numberOfBombs
    {
        // Each of these counters is computed by scanning the whole grid on every read, and
        // assigning to one has no effect.
        get
        {
            return BombCount();
        }
        protected set
        {
        }
    }

    public int numberOfReds
    {
        get
        {
            return CountColor(PieceObject.ePieceType.Red);
        }
        protected set
        {
        }
    }

    public int numberOfBlues
    {
        get
        {
            return CountColor(PieceObject.ePieceType.Blue);
        }
        protected set
        {
        }
    }

    public int numberOfGreens
    {
        get
        {
            return CountColor(PieceObject.ePieceType.Green);
        }
        protected set
        {
        }
    }

    public int numberOfYellows
    {
        get
        {
            return CountColor(PieceObject.ePieceType.Yellow);
        }
        protected set
        {
        }
    }

    public int numberOfOranges
    {
        get
        {
            return CountColor(PieceObject.ePieceType.Orange);
        }
        protected set
        {
        }
    }

    public int numberOfPurples
    {
        get
        {
            return CountColor(PieceObject.ePieceType.Purple);
        }
        protected set
        {
        }
    }

    public int numberOfVerticalRemovers
    {
        get
        {
            return CountRemovers(PieceObject.eLineRemoverDirection.Vertical);
        }
        protected set
        {
        }
    }

    public int numberOfHorizontalRemovers
    {
        get
        {
            return CountRemovers(PieceObject.eLineRemoverDirection.Horizontal);
        }
        protected set
        {
        }
    }

    public int numberOfColorRemovers
    {
        get
        {
            return CountColorRemovers();
        }
        protected set
        {
        }
    }

    /// <summary>
    /// The grid is stored row by row, so the piece at (cx, cy) sits at index cy * gridWidth + cx.
    /// On a 9-wide grid (3, 2) is index 21. Empty cells are null and skipped.
    /// </summary>
    private int BombCount()
    {
        int count = 0;
        for (int cy = 0; cy < gridHeight; cy++)
        {
            for (int cx = 0; cx < gridWidth; cx++)
            {
                int pieceCoordinate = cy * gridWidth + cx;
                if (pieceArray[pieceCoordinate] == null)
                {
                    continue;
                }

                if (pieceArray[pieceCoordinate].isBomb)
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Counts every non-null piece whose PieceType equals color, whatever special kind it is.
    /// </summary>
    private int CountColor(PieceObject.ePieceType color)
    {
        int count = 0;
        for (int cy = 0; cy < gridHeight; cy++)
        {
            for (int cx = 0; cx < gridWidth; cx++)
            {
                int pieceCoordinate = cy * gridWidth + cx;
                if (pieceArray[pieceCoordinate] == null)
                {
                    continue;
                }

                if (pieceArray[pieceCoordinate].PieceType ==  color)
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Only line removers are counted, grouped by their direction field.
    /// </summary>
    private int CountRemovers(PieceObject.eLineRemoverDirection removerDirection)
    {
        int count = 0;
        for (int cy = 0; cy < gridHeight; cy++)
        {
            for (int cx = 0; cx < gridWidth; cx++)
            {
                int pieceCoordinate = cy * gridWidth + cx;
                if (pieceArray[pieceCoordinate] == null)
                {
                    continue;
                }

                if (!pieceArray[pieceCoordinate].isLineRemover)
                {
                    continue;
                }

                if (pieceArray[pieceCoordinate].direction ==  removerDirection)
                {
                    count++;
                }
            }
        }

        return count;
    }

    private int CountColorRemovers()
    {
        int count = 0;
        for (int cy = 0; cy < gridHeight; cy++)
        {
            for (int cx = 0; cx < gridWidth; cx++)
            {
                int pieceCoordinate = cy * gridWidth + cx;
                if (pieceArray[pieceCoordinate] == null)
                {
                    continue;
                }

                if (pieceArray[pieceCoordinate].isColorRemover)
                {
                    count++;
                }
            }
        }

        return count;
    }
    #endregion

    #region Tutorial

    /// <summary>
    /// Setting it to false starts the hint timer, even when it was already false.
    /// </summary>
    public bool TutorialIsActive
    {
        get
        {
            return _tutorialIsActive;
        }

        set
        {
            _tutorialIsActive = value;
            if (!_tutorialIsActive)
            {
                StartHintTimer();
            }
        }
    }

    public bool TutorialRequiresSpecificMove
    {
        get;
        set;
    }

    public GridPosition TutorialSpecificPieceCoords
    {
        get;
        set;
    }

    public PieceObject.eMoveDirection TutorialMoveDirection
    {
        get;
        set;
    }

    public bool TutorialHonouredSpecificMove
    {
        get;
        set;
    }

    /// <summary>
    /// True for the tutorial piece itself or for the cell it must move into. Down lowers y and Up
    /// raises it by one, and Left and Right shift x. Example: piece (4, 3) moving Up accepts pieces
    /// at (4, 3) and (4, 4). p is dereferenced, so it must not be null.
    /// </summary>
    public bool PieceIsWanted(PieceObject p)
    {
        bool sameX = p.GridCoords.x == TutorialSpecificPieceCoords.x;
        bool sameY = p.GridCoords.y == TutorialSpecificPieceCoords.y;
        if (sameX && sameY) {
            return true;
        }

        // A new position is built so shifting it leaves TutorialSpecificPieceCoords unchanged.
        GridPosition movementCoord = new GridPosition(TutorialSpecificPieceCoords.x, TutorialSpecificPieceCoords.y);
        switch (TutorialMoveDirection)
        {
            case PieceObject.eMoveDirection.Down:
            {
                movementCoord.y -= 1;
            }
            break;
            case PieceObject.eMoveDirection.Up:
            {
                 movementCoord.y += 1;
            }
            break;
            case PieceObject.eMoveDirection.Left:
            {
                 movementCoord.x -= 1;
            }
            break;
            case PieceObject.eMoveDirection.Right:
            {
                movementCoord.x += 1;
            }
            break;
        }

        bool otherMatchX = p.GridCoords.x == movementCoord.x;
        bool otherMatchY = p.GridCoords.y == movementCoord.y;
        if (otherMatchX && otherMatchY)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Creates the finger at the tutorial piece's cell with z set to -2, and sets an end point one
    /// cell spacing away in the move direction. Vertical moves rotate the finger by 90 degrees.
    /// FadeInTutorial, MoveTutorial and FadeOutTutorial then chain into a loop: fade in at the
    /// start, slide for 2 s after 0.5 s, fade out, and repeat.
    /// </summary>
    public void AnimateTutorial()
    {

        Vector3 startingPosition = GetCellPositionForCoordinates(TutorialSpecificPieceCoords.x, TutorialSpecificPieceCoords.y);
        startingPosition.z = -2;
        tutorialStartPosition = startingPosition;
        tutorialEndPosition = startingPosition;

        tutorialFinger = Instantiate(tutorialFingerPrefab);
        tutorialFinger.transform.parent = gameObject.transform;
        tutorialFinger.transform.localPosition = startingPosition;

        switch (TutorialMoveDirection)
        {
            case PieceObject.eMoveDirection.Down:
            {
                tutorialEndPosition.y -= GetCellSpacing();
                tutorialFinger.transform.localEulerAngles = new Vector3(0, 0, 90);
            }
            break;
            case PieceObject.eMoveDirection.Up:
            {
                tutorialEndPosition.y += GetCellSpacing();
                tutorialFinger.transform.localEulerAngles = new Vector3(0, 0, 90);
            }
            break;
            case PieceObject.eMoveDirection.Left:
            {
                tutorialEndPosition.x -= GetCellSpacing();
            }
            break;
            case PieceObject.eMoveDirection.Right:
            {
                tutorialEndPosition.x += GetCellSpacing();
            }
            break;
        }

        FadeInTutorial();
    }

    void MoveTutorial()
    {

        // iTween calls FadeOutTutorial on this GameObject by name when the move ends, so that
        // method must keep its name.
        iTween.MoveTo(tutorialFinger, iTween.Hash("position",tutorialEndPosition,"delay", 0.5f, "time",2f,"oncompletetarget",gameObject,"oncomplete","FadeOutTutorial"));
    }

    void FadeOutTutorial()
    {
        AViTween.FadeTo(tutorialFinger, 0, 0.2f, 0, FadeInTutorial, iTween.LoopType.none, iTween.EaseType.easeOutExpo);
    }

    private void FadeInTutorial()
    {
        // The finger is reset to the start before each fade-in, which restarts the loop from the
        // tutorial piece's cell.
        tutorialFinger.transform.position = tutorialStartPosition;
        AViTween.FadeFrom(tutorialFinger, 0, 1, 0.2f, 0, MoveTutorial, iTween.LoopType.none);
    }

    /// <summary>
    /// Outside a tutorial every swap is allowed. During one, a swap passes only when a specific
    /// move is required and both pieces are the tutorial piece or its target cell. A passing swap
    /// records that the move was honoured, hides the speech and destroys the finger. Any other swap
    /// is refused.
    /// </summary>
    private bool CheckIfTutorialPermitsMove(GridPosition coords1, GridPosition coords2)
    {
        if (!TutorialIsActive) {
            return true;
        }

        PieceObject p1 = GetPieceForCoordinates(coords1.x, coords1.y);
        PieceObject p2 = GetPieceForCoordinates(coords2.x, coords2.y);

        if (TutorialRequiresSpecificMove && PieceIsWanted(p1) && PieceIsWanted(p2))
        {
            TutorialHonouredSpecificMove = true;
            StartCoroutine(StoryManager.Instance.HideSpeechToSeeMove());
            Destroy (tutorialFinger);
            return true;
        }
        else
        {
            return false;
        }
    }

    #endregion

    #region Save State & Quit Handling

    /// <summary>
    /// Holds a saved grid snapshot: a state number, the level data as JSON and the score. ToString
    /// prints all three, and reads levelData, so that field must be set first.
    /// </summary>
    private class GridManagerState
    {
        public int stateNumber;
        public JSONNode levelData;
        public int score;

        public override string ToString ()
        {
            return string.Format ("[GridManagerState] {0} {1} : {2}", stateNumber, score, levelData.ToString());
        }
    }

    #endregion
}
