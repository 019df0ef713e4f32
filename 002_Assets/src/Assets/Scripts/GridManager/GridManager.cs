/*
 * Runs a match-three board: each frame Update calls UpdateGrid, which finds or creates the
 * container objects and handles the inspector create/clear toggles, then starts PostMovementCheck
 * whenever the board is dirty and nothing else is moving. Player input arrives through
 * PerformActionOnPiece and ActivateSelectionWithPiece, is checked against bounds, tutorial rules
 * and driftwood, and ends in SwapPieces, which tweens both pieces and swaps their slots in
 * pieceArray. Cells and pieces share one row-major index, y * gridWidth + x, with row 0 at the
 * bottom. After a move, InvokeEndConditions drives the gameState machine from Playing through the
 * shell-shock bonus to the success or failure screens.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TorriRo;

public partial class GridManager : TorriRo.Singleton<GridManager>
{
	#region serialized properties

	/// <summary>
	/// createGrid and clearGrid are one-shot inspector toggles. UpdateGrid resets each to false
	/// before acting on it, so setting one causes exactly one clear or rebuild.
	/// </summary>
	[HeaderAttribute("Editor Controls")]
	[SerializeField]
	bool createGrid;
	[SerializeField]
	bool clearGrid;
	[SerializeField]
	Vector3 gridOffset;
	[SerializeField]
	float matchDelay;

	[HeaderAttribute("Level End")]
	[SerializeField]
	GameObject levelEndMessage;
	[SerializeField]
	GameObject shellShockDisplay;

	[HeaderAttribute("Grid Definition")]
	[SerializeField]
	private int gridWidth = 5;

	[SerializeField]
	private int gridHeight = 5;

	[SerializeField]
	private int numberOfColorsEnabled = 6;

	[HeaderAttribute("Timing")]
	[SerializeField]
	float hintDelay = 6.0f;
	
	[SerializeField]
	public static float swapMoveTime = 0.3f;

	[HeaderAttribute("Prefabs")]
	[SerializeField]
	Cell cellPrefab;
	
	public PieceSpawner spawnerPrefab;
	public PieceObject piecePrefab; 
	public BottomCollector bottomCollectorPrefab;
	public GameObject topMaskPrefab;
	[SerializeField]
	GameObject beachBall;
	public GameObject topMask;

	#endregion

	#region public properites
	public bool GameIsPaused { get; protected set; }

	public bool LevelHasCompleted { get; protected set; }

	public int GridWidth { get {return gridWidth; } }
	public int GridHeight { get { return gridHeight; } }
	#endregion

	private GameObject[] rowObjects;

	private GameObject borderObject;
	private GameObject gridObject;
	private GameObject spawnersObject;
	private GameObject allPieces;
	private List<PieceSpawner> spawnerArray;
	private List<Cell> cellArray;
	private List<PieceObject> pieceArray;
	private List<BottomCollector> bottomCollectors; 

	private int playingLevelNumber;

	private LevelCompleteCheck levelWinCheck;
	private WinConditions winConditions;

	private BorderGenerator borderGenerator;

	private static float pieceVerticalSpacing;

	private int createdWidth;
	private int createdHeight;

	private bool fixedColours;

	private GridPosition selectedPiecePosition;

	/// <summary>
	/// While boardIsDirty is set and no swap, shuffle, pause or match is running, Update starts
	/// PostMovementCheck on each frame.
	/// </summary>
	private bool boardIsDirty;
	private bool matchInProgress;
	private bool swapInProgress;
	private float gridSpacing;
	private bool postMoveCheking;
	private bool shuffleInProgress;

	private List<PreLevelBoostButton> activatedPreBoosts;

	#region Hints

	private float timeToShowHint;
	private PieceObject hintPieceOne;
	private PieceObject hintPieceTwo;

	#endregion

	private bool latePiecesCanUpdate;

	#region Tutorial
	[HeaderAttribute("Tutorial")]
	[SerializeField]
	GameObject tutorialFingerPrefab;

	GameObject tutorialFinger;

	MenuLevelHud levelHud;
	Story tutorialToShow;

	bool _tutorialIsActive;

	Vector3 tutorialStartPosition;
	Vector3 tutorialEndPosition;
	#endregion

	/// <summary>
	/// piecesSettled caches the last result of AreAllPiecesSettled. The cache is only recomputed
	/// while piecesSettledDirty is set, and SetBoardIsDirty sets that flag.
	/// </summary>
	private bool piecesSettled;
	private bool piecesSettledDirty;
	private float[] piecesToAnimateTime;

	/// <summary>
	/// gameState is the value that CheckEndConditions advances. lastGameState is only used by
	/// Update to log each change once.
	/// </summary>
	LevelCompleteCheck.GameState gameState;
	private bool bonusStarted;
	ShellShockDisplay shellShockAnimation;
	LevelCompleteCheck.GameState lastGameState;

	eGameEndCondition SelectedEndCondition;
	eGameModes SelectedGameMode;

	LevelEditorButtons editorButtons;
	tk2dTextMesh InputMesh;
	bool resetStringOnNextInput;
	bool excludeFormatOnActiveText;
	Action UnselectMeshAction;
	tk2dTextMesh widthText;
	tk2dTextMesh heightText;
	bool fixedColors;
	bool buttonsCreated;
	private int currentOptionsPage;
	private int currentState;

	#region Move Checking
	[SerializeField]
	[HeaderAttribute("Move Checking")]
	GameObject beachBallEffect;
	#endregion

	private List<GridManagerState> states = new List<GridManagerState>();

	[HideInInspector]
	public eInLevelBoostType activeBoost = eInLevelBoostType.None;

	[HideInInspector]
	public InLevelBoostButton boostButton;

	#region Hazard Types

	[HeaderAttribute("Hazards")]
	public List<PieceObject> basicPieces = new List<PieceObject>();
	public List<PieceObject> bottomCollectables = new List<PieceObject>();

	public List<PieceObject> stackableHazards = new List<PieceObject>();
	public List<PieceObject> bonfires = new List<PieceObject>();
	public List<PieceObject> marshmallows = new List<PieceObject>();

	public List<PieceObject> swappingHazards = new List<PieceObject>();

	public List<Cell> whirlpoolHazards = new List<Cell>();
	public List<Cell> currentHazards = new List<Cell>();

	public List<Cell> outPortalHazards = new List<Cell>();
	public List<Cell> inPortalHazards = new List<Cell>();

	public List<PieceObject> explodingHazards = new List<PieceObject>();

	public List<PieceObject> breakingHazards = new List<PieceObject>();

	public List<PieceObject> oysterPearls = new List<PieceObject>();

	public List<PieceObject> turtleHazards = new List<PieceObject>();

	public List<PieceObject> spawningHazards = new List<PieceObject>();

	public List<PieceObject> colorChangingHazards = new List<PieceObject>();

	public List<PieceObject> towerHazards = new List<PieceObject>();

	public List<PieceObject> spreadingHazards = new List<PieceObject>();
	public List<PieceObject> spreadingHazardGenerators = new List<PieceObject>();
	public List<PieceObject> colorSpawningHazards = new List<PieceObject>();

	#endregion

	#region properites
	private bool m_canMakeMove = true;
	#endregion

	/// <summary>
	/// Update keeps the grid objects in place first. In editor mode it then refreshes the editor
	/// HUD and the size labels. After that it may start the post-move check, and last it logs any
	/// state change.
	/// </summary>
	void Update()
	{
		UpdateGrid();
		if (LevelEditorMode)
		{
			UpdateEditorHud();
			widthText.text = gridWidth.ToString();
			heightText.text = gridHeight.ToString();
		}

		// These guards keep a second board check from overlapping a swap animation, a shuffle, a
		// pause or a match that is still resolving.
		if (boardIsDirty && !swapInProgress && !shuffleInProgress && !GameIsPaused && !matchInProgress)
		{
			StartCoroutine(PostMovementCheck());
		}

		if (lastGameState != gameState)
		{
			lastGameState = gameState;
			Debug.Log("State: " + lastGameState);
		}
	}

	private List<PieceScore> piecesToScore = new List<PieceScore>();

	public bool GameModeIsMoves()
	{
		// levelWinCheck must already be assigned, or this throws.
		return levelWinCheck.winConditions.EndCondition == eGameEndCondition.Moves;
	}

	public void UpdateGrid()
	{
		// The list is created empty on first use, so later index lookups find a list instead of
		// null.
		if (cellArray == null)
		{
			cellArray = new List<Cell>();
		}

		// Find or create grid border object
		if (borderObject == null)
		{
			// Lookup by name lets a container already in the scene be reused; a new child of this
			// manager is built only if none exists.
			borderObject = GameObject.Find ("Grid Border");
			if (borderObject == null)
			{
				borderObject = new GameObject();
				borderObject.name = "Grid Border";
				borderGenerator = borderObject.AddComponent<BorderGenerator>();
				borderObject.transform.parent = transform;
			}
		}

		// Find or create piece container object for moving pieces around
		if (gridObject == null)
		{
			gridObject = GameObject.Find("Grid Cells");
			if (gridObject == null) 
			{
				gridObject = new GameObject();
				gridObject.name = "Grid Cells";
				gridObject.transform.parent = transform;
			}
		}

		if (spawnersObject == null)
		{
			spawnersObject = GameObject.Find ("Piece Spawners");
			if (spawnersObject == null)
			{
				spawnersObject = new GameObject();
				spawnersObject.name = "Piece Spawners";
				spawnersObject.transform.parent = transform;
			}
		}

		if (clearGrid)
		{
			// StopMoveHint runs before the grid is removed, then all content lists are reset.
			clearGrid = false;
			StopMoveHint();
			RemoveGameGrid();
			ResetAllContent();
		}

		if (createGrid)
		{
			// A rebuild always clears first, then creates cells, generates the level and shows the
			// spawners, in that order.
			createGrid = false;
			StopMoveHint();
			RemoveGameGrid();
			ResetAllContent();
			CreateGameGrid();
			GenerateLevel();
			SetSpawnersVisible(true);
		}
	}

	public void SetBoardIsDirty()
	{
		// Both flags are set: the next Update runs the post-move check, and the next
		// AreAllPiecesSettled rescans instead of returning its cached value.
		boardIsDirty = true;
		piecesSettledDirty = true;
	}

	void TidyHud()
	{
		// Clears the per-piece time labels and the warning label, then locks all five boost
		// buttons and hides the extra-moves control. The HUD is fetched lazily and skipped if it
		// is still null.
		ClearTimeBonusLabels();
		levelWinCheck.RemoveTimeOrMovesWarningLabel();
		if(levelHud == null)
		{
			levelHud = GetMenu();
		}

		if(levelHud != null)
		{
			levelHud.BoostOneButton.SetLocked(true);
			levelHud.BoostTwoButton.SetLocked(true);
			levelHud.BoostThreeButton.SetLocked(true);
			levelHud.BoostFourButton.SetLocked(true);
			levelHud.BoostFiveButton.SetLocked(true);
			levelHud.HideExtraMoves();
		}
	}

	public bool AreAllPiecesSettled()
	{
		// The scan covers only enabled cells. A null piece counts as settled. A piece blocks
		// settling if it is still moving, can still be collected at the bottom, or sits in a
		// portal. For example, on a 5-wide grid, cell (2,3) is pieceArray[17].
		if (piecesSettledDirty)
		{
			for (int y = 0; y < gridHeight; y++)
			{
				for (int x = 0; x < gridWidth; x++)
				{
					if (GetCellForCoordinates(x,y).CellIsEnabled ())
					{
						int index = y * gridWidth + x;
						if (pieceArray[index] != null)
						{
							if (!pieceArray[index].HasSettled || pieceArray[index].CanBeBottomCollected() || pieceArray[index].IsInPortal())
							{
								piecesSettled = false;
								return piecesSettled;
							}
						}
					}
				}
			}
			piecesSettled = true;
		}
		
		return piecesSettled;
	}

	public void DeselectPiece()
	{
		// Does nothing unless a piece is selected; otherwise it clears the selection and stops the
		// selected piece's pulse.
		if (!PieceIsSelected) return;
		PieceIsSelected = false;
		PieceObject pieceObj = GetPieceForCoordinates(selectedPiecePosition.x, selectedPiecePosition.y);
		pieceObj.StopPulsingObject();
	}

	public void PerformActionOnPiece(GridPosition pieceCoords, PieceObject.eMoveDirection moveAction)
	{
		// Swipes are ignored while a tap-selection is pending. With no direction, the piece
		// becomes the selection and pulses. Down lowers y and Up raises it, and each direction is
		// bounds-checked before the tutorial check and the swap.
		if (PieceIsSelected) return;

		PieceObject pieceObj = GetPieceForCoordinates(pieceCoords.x, pieceCoords.y);

		StopMoveHint();

		if (pieceObj == null) return;

		if (moveAction == PieceObject.eMoveDirection.None)
		{
			PieceIsSelected = true;
			selectedPiecePosition = pieceCoords;
			pieceObj.PulseObject();
			return;
		}

		if (moveAction == PieceObject.eMoveDirection.Left)
		{
			if (pieceCoords.x <= 0)	return;
			if (!CheckIfTutorialPermitsMove(pieceCoords, new GridPosition(pieceCoords.x - 1, pieceCoords.y)))
			{
				return;
			}
			SwapPiecesAtPositions(pieceCoords, new GridPosition(pieceCoords.x - 1, pieceCoords.y));
		}
		else if (moveAction == PieceObject.eMoveDirection.Right)
		{
			if (pieceCoords.x >= gridWidth - 1)	return;
			if (!CheckIfTutorialPermitsMove(pieceCoords, new GridPosition(pieceCoords.x + 1, pieceCoords.y)))
			{
				return;
			}
			SwapPiecesAtPositions(pieceCoords, new GridPosition(pieceCoords.x + 1, pieceCoords.y));
		}
		else if (moveAction == PieceObject.eMoveDirection.Down)
		{
			if (pieceCoords.y <= 0) return;
			if (!CheckIfTutorialPermitsMove(pieceCoords, new GridPosition(pieceCoords.x, pieceCoords.y - 1)))
			{
				return;
			}
			SwapPiecesAtPositions(pieceCoords, new GridPosition(pieceCoords.x, pieceCoords.y - 1));
		}
		else if (moveAction == PieceObject.eMoveDirection.Up)
		{
			if (pieceCoords.y >= gridHeight - 1) return;
			if (!CheckIfTutorialPermitsMove(pieceCoords, new GridPosition(pieceCoords.x, pieceCoords.y + 1)))
			{
				return;
			}
			SwapPiecesAtPositions(pieceCoords, new GridPosition(pieceCoords.x, pieceCoords.y + 1));
		}
	}

	public void InvokeEndConditions()
	{
		// Runs only once every piece is settled and no match is resolving. Input is disabled
		// first; CheckEndConditions turns it back on if play continues.
		if (AreAllPiecesSettled() && !matchInProgress)
		{
			CanMakeMove = false;
			CheckEndConditions();
		}
	}

	public bool ShouldAddExtraMovesButton()
	{
		return gameState == LevelCompleteCheck.GameState.Playing;
	}

	void CheckEndConditions()
	{
		// LevelHasCompleted is set as soon as ShowDelayedEndLevel starts, so every later call
		// returns here.
		if (LevelHasCompleted) return;

		if (levelWinCheck == null)
		{
			CanMakeMove = !LevelHasCompleted;
			return;
		}

		if (gameState == LevelCompleteCheck.GameState.Playing)
		{
			// Input and the hint timer are restored before the new state is read. That state can
			// jump straight to a bonus or end state, and the checks below handle it in the same
			// call.
			CanMakeMove = !LevelHasCompleted;
			StartHintTimer();
			gameState = levelWinCheck.HasCompletedLevel();
		}

		// bonusStarted makes the bonus start only once. If there are moves or seconds to turn into
		// specials, or a special is already on the board, ConvertPieces waits until the
		// shell-shock notice is dismissed. Otherwise the level succeeds at once.
		if (gameState == LevelCompleteCheck.GameState.LevelEndBonusStart && !bonusStarted)
		{
			CanMakeMove = false;
			bonusStarted = true;

			TidyHud();

			int numberOfPiecesToConvert = levelWinCheck.GetNumberOfShellsToConvert();
			bool hasSpecialPiece = SpecialPieceFromBoard() != null;

			if (numberOfPiecesToConvert > 0 || hasSpecialPiece)
			{
				ShowShellShockNotification( () => 
				{
					StartCoroutine(ConvertPieces(numberOfPiecesToConvert));

				});

			}
			else
			{
				gameState = LevelCompleteCheck.GameState.LevelEndSuccess;
			}
		}
		else if (gameState == LevelCompleteCheck.GameState.LevelEndBonusInProgress)
		{
			levelWinCheck.RemoveTimeOrMovesWarningLabel();

			bool specialTriggered = CheckSpecialPieces();

			if (!specialTriggered)
			{
				gameState = LevelCompleteCheck.GameState.LevelEndSuccess;
			}
		}

		// Both end states go to the delayed end sequence, and the bool passed tells it which one.
		if (gameState == LevelCompleteCheck.GameState.LevelEndFailure || gameState == LevelCompleteCheck.GameState.LevelEndSuccess)
		{
			levelWinCheck.RemoveTimeOrMovesWarningLabel();
			StartCoroutine(ShowDelayedEndLevel(gameState == LevelCompleteCheck.GameState.LevelEndSuccess));
		}
	}

	IEnumerator ConvertPieces(int piecesToConvert)
	{
		// With nothing to convert, it waits 0.3 s and moves on to the bonus phase.
		if (piecesToConvert == 0)
		{
			yield return new WaitForSeconds(0.3f);
			gameState = LevelCompleteCheck.GameState.LevelEndBonusInProgress;
			InvokeEndConditions();
			yield break;
		}

		// Each pass spends one move or second and converts one piece. It tries a basic piece
		// first, then a pearl shell, then a hazard shell, and skips the pass if none is found. For
		// example, 3 conversions take 3 × 0.2 s + 0.8 s = 1.4 s before the bonus phase re-enters
		// InvokeEndConditions.
		while (piecesToConvert > 0)
		{
			levelWinCheck.RemoveMoveOrSecond();
			PieceObject p = GetRandomBasicPiece();
			if (p == null) p = GetRandomPerlShell();
			if (p == null) p = GetRandomHazardshell();
			if (p != null)
				p.StartCoroutine(p.ConvertToRandomBombOrLineRemover(true));

			piecesToConvert--;
			yield return new WaitForSeconds(0.2f);
		}

		yield return new WaitForSeconds(0.8f);
		gameState = LevelCompleteCheck.GameState.LevelEndBonusInProgress;
		InvokeEndConditions();
	}


	bool CheckSpecialPieces()
	{
		// Returns false when no special is on the board, which ends the bonus loop in
		// CheckEndConditions.
		PieceObject specialPiece = SpecialPieceFromBoard();

		if (specialPiece == null) return false;

		if (specialPiece.isColorRemover)
		{
			// Color remover takes the type of a random basic piece on the board
			PieceObject.ePieceType type = GetRandomBasicPiece().PieceType;
			Singleton<GridManager>.Instance.HandleMatchedPieces(new List<PieceObject>() { specialPiece }, type);
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.RainbowShellUsed);
		}
		else
		{
			Singleton<GridManager>.Instance.HandleMatchedPieces(
				new List<PieceObject>(){specialPiece}, 
				PieceObject.ePieceType.Unmatching);
		}

		return true;
	}

	PieceObject SpecialPieceFromBoard()
	{
		// Collects line removers, bombs and colour removers from basicPieces and picks one
		// uniformly at random. Returns null if there is none.
		List<PieceObject> buffer = new List<PieceObject>();
		
		foreach(PieceObject po in basicPieces)
		{
			if (po.isLineRemover || po.isBomb || po.isColorRemover)
			{
				buffer.Add(po);
			}
		}

		if (buffer.Count == 0)
		{
			return null;

		}

		int rIndex = TorriRo.Utility.SharedRandom.Next(buffer.Count);

		return buffer[rIndex];
	}

	void ShowShellShockNotification(Action completionHandler)
	{
		// The notice is parented to the manager at z = -1. The handler runs when it raises
		// ShellShockDismissed.
		GameObject shellShockObj = Instantiate(shellShockDisplay);
		shellShockObj.transform.parent = transform;
		shellShockObj.transform.position = new Vector3(0, 0, -1);
		shellShockAnimation = shellShockObj.GetComponent<ShellShockDisplay>();
		shellShockAnimation.ShellShockDismissed += completionHandler;
	}
	

	public bool ShellShockAcceptingTouches()
	{
		// ShowShellShockNotification must have run first, or shellShockAnimation is null.
		return shellShockAnimation.UserCanInteract;
	}

	public void DismissShellShockDisplay()
	{
		if (shellShockAnimation != null)
			shellShockAnimation.DismissShellShockTutorial();
	}

	void ClearTimeBonusLabels()
	{
		// Labels exist only in timed levels, so other end conditions skip the scan.
		if (winConditions.EndCondition == eGameEndCondition.Timed)
		{
			for (int index = 0; index < pieceArray.Count; index++)
			{
				if (pieceArray[index] != null) 
				{
					pieceArray[index].HideTimeBonusLabel();
				}
			}
		}
	}

	public void ExplosionFailedLevel()
	{
		levelWinCheck.EndLevel();
	}

	IEnumerator ShowDelayedEndLevel(bool success)
	{
		// LevelHasCompleted is set before the first yield, so it takes effect inside the
		// StartCoroutine call and blocks further end checks at once. After 0.2 s the banner
		// appears. Its continue handler animates the HUD out and then pushes the complete or
		// failed screen. The end sound plays after 0.5 s and menu music after another 2.5 s.
		Singleton<SoundController>.Instance.StopBackgroundMusic();

		LevelHasCompleted = true;
		CanMakeMove = false;

		if(levelHud == null)
		{
			levelHud = GetMenu();
		}

		if(levelHud != null)
		{
			levelHud.DeactivateAllBoostsAndClearLastSelection(false);
		}

		yield return new WaitForSeconds(0.2f);

		GameObject goBanner = GameObject.Instantiate(levelEndMessage);
		goBanner.transform.parent = transform;
		LevelEndBanner endbanner = goBanner.GetComponent<LevelEndBanner>();
		endbanner.ShowEndMessageWithContinueHandler( () => 
		{
			StartCoroutine( LevelEndSequence( () => 
			{
				if (success)
				{
					Singleton<Analytics>.Instance.RecordLevelCompleted(playingLevelNumber);
					LevelCompletePopup.SetLevelFinishedInfo(playingLevelNumber, Singleton<ScoreManager>.Instance.GetStarsAcquired(), Singleton<ScoreManager>.Instance.Score);
					MenuManager.Instance.GetCurrentMenu().PushSubMenu(eSubMenus.LevelCompleteScreen, () => 
					{
						MapSegmentHandler.PreloadMapSegments();
					});
				}
				else
				{
					Singleton<Analytics>.Instance.RecordLevelFailed(playingLevelNumber);

					// Replay is offered unless an explosion or a failed tug ended the level;
					// either one blocks it.
					bool canReplay = true;
					
					// If an explosion ended the level, don't allow replays.
					if (levelWinCheck.ExplosionEndedLevel)
					{
						canReplay = false;
					}

					// If we got here cuz there was a pull error with the ropes, don't allow replay.
					if (levelWinCheck.TugFailed())
					{
						canReplay = false;
					}

					LevelFailedPopup.SetLevelFinishedInfo(playingLevelNumber, Singleton<ScoreManager>.Instance.Score, canReplay);
					MenuManager.Instance.PushMenu(eMenus.LevelFailedScreen, false, null);
				}
			}));
		}, success ? Language.Translate("GameOver.LevelComplete") : Language.Translate("GameOver.LevelFinished"));

		yield return new WaitForSeconds(0.5f);
		
		// While specials are being cleared, the shell-shock end clip plays in place of the win or
		// lose clip.
		if (!ClearingSpecialsActive) 
		{
			if (success)
			{
				Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.LevelCompleted);
			}
			else
			{
				Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.LevelFailed);
			}
		}
		else
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ShellShockEnd);
		}

		yield return new WaitForSeconds(2.5f);
		Singleton<SoundController>.Instance.StreamAudioClip(SoundController.ClipName.MenuBackground);
	}

	IEnumerator LevelEndSequence(Action postAnimateHandler)
	{
		// The HUD gets 0.1 s to begin animating out before the handler runs.
		if(levelHud == null)
		{
			levelHud = GetMenu();
		}
		
		if(levelHud != null)
		{
			levelHud.AnimateOut();
		}
		yield return new WaitForSeconds(0.1f);
		postAnimateHandler();
	}

	void UndoPiecesSwap(PieceObject objOne, PieceObject objTwo)
	{
		// Swaps the pieces back with the negative sound. Input and the hint timer return only
		// after a full swapMoveTime, when the tween has finished.
		SwapPieces(objOne, objTwo, SoundController.ClipName.ShellSwapNegative);
		StartCoroutine(EnableMovesAfterSwapBackAnimation());
	}

	IEnumerator EnableMovesAfterSwapBackAnimation()
	{
		yield return new WaitForSeconds(swapMoveTime);
		swapInProgress = false;
		CanMakeMove = !LevelHasCompleted;
		StartHintTimer();
	}

	public void ActivateSelectionWithPiece(PieceObject piece)
	{
		// Acts only when a piece is already selected. Tapping that same piece again cancels the
		// selection. A non-adjacent tap moves the selection there instead; for example, with (1,1)
		// selected, tapping (2,2) gives a Manhattan distance of 2.
		GridPosition victimPos = piece.GridCoords;

		// We can finish a move
		if (PieceIsSelected)
		{
			PieceIsSelected = false;
			StopMoveHint();
			GetPieceForCoordinates(selectedPiecePosition.x, selectedPiecePosition.y).StopPulsingObject();
			if (victimPos.x == selectedPiecePosition.x && victimPos.y == selectedPiecePosition.y)
			{
				StartHintTimer();
				return;
			}

			// if the only move allowed is the first one, then swallow the touch if the user didn't do that.
			if (TutorialIsActive && TutorialRequiresSpecificMove)
			{
				if (!PieceIsWanted(piece))
				{
					return;
				}
			}

			if (TutorialIsActive && !TutorialRequiresSpecificMove)
			{
				return;
			}

			if (ManhattanDistanceBetween(victimPos, selectedPiecePosition) > 1)
			{
				// PieceIsSelected was cleared above, so this call is allowed to make the tapped
				// piece the new selection.
				PerformActionOnPiece(victimPos, PieceObject.eMoveDirection.None);
				return;
			}

			if (!CheckIfTutorialPermitsMove(victimPos, selectedPiecePosition))
			{
				PerformActionOnPiece(victimPos, PieceObject.eMoveDirection.None);
				return;
			}

			SwapPiecesAtPositions(selectedPiecePosition, victimPos);

		}
	}

	void SwapPiecesAtPositions(GridPosition coords1, GridPosition coords2)
	{
		PieceObject objOne = GetPieceForCoordinates(coords1.x, coords1.y);
		PieceObject objTwo = GetPieceForCoordinates(coords2.x, coords2.y);

		// The follow-up animation and match check start only if SwapPieces accepted the swap.
		if (SwapPieces(objOne, objTwo, SoundController.ClipName.ShellSwap))
		{
			StartCoroutine(PostMoveAnimation(objOne, objTwo));
		}
	}

	public bool SwapPieces(PieceObject objOne, PieceObject objTwo, SoundController.ClipName sound = SoundController.ClipName.ShellSwap)
	{
		// Adjacency is not checked here, only whether both pieces can move and whether driftwood
		// lies between them. Callers must pass neighbours.
		if (!IsPieceMoveable(objOne) || !IsPieceMoveable(objTwo))
		{
			return false;
		}

		GridPosition firstPos = objOne.GridCoords;
		GridPosition secondPos = objTwo.GridCoords;
		Cell firstCell = GetCellForCoordinates(firstPos.x, firstPos.y);
		Cell secondCell = GetCellForCoordinates(secondPos.x, secondPos.y);

		// Driftwood on a cell's right edge blocks a horizontal swap when that cell is the left
		// one. Driftwood on a cell's bottom edge blocks a vertical swap when that cell is the
		// upper one. For example, swapping (2,3) with (2,2) checks (2,3)'s bottom edge.
		if (firstPos.x != secondPos.x)
		{
			if (firstPos.x < secondPos.x)
			{
				if (firstCell.HasRightDriftWood())
				{
					return false;
				}
			}
			else if (firstPos.x > secondPos.x)
			{
				if (secondCell.HasRightDriftWood())
				{
					return false;
				}
			}
		}
		else
		{
			if (firstPos.y > secondPos.y)
			{
				if (firstCell.HasBottomDriftWood())
				{
					return false;
				}
			}
			else if (firstPos.y < secondPos.y)
			{
				if (secondCell.HasBottomDriftWood())
				{
					return false;
				}
			}
		}

		Vector3 firstPosition = GetCellPositionForCoordinates(firstPos.x, firstPos.y);
		Vector3 secondPosition = GetCellPositionForCoordinates(secondPos.x, secondPos.y);

		// Any running tweens are destroyed so they don't fight the new MoveTo.
		foreach (iTween anim in objOne.GetComponents<iTween>())
		{
			Destroy(anim);
		}
		foreach (iTween anim in objTwo.GetComponents<iTween>())
		{
			Destroy(anim);
		}

		iTween.MoveTo(objOne.gameObject, secondPosition, swapMoveTime);
		iTween.MoveTo(objTwo.gameObject, firstPosition, swapMoveTime);

		// Grid coordinates and array slots change at once, while the visual move runs over
		// swapMoveTime.
		objOne.ChangeGridPosition(secondPos);
		objTwo.ChangeGridPosition(firstPos);
		Singleton<SoundController>.Instance.PlayNonStackedSoundClip(sound, 0.1f);
		SwapPiecesInArray(firstPos.y * gridWidth + firstPos.x, secondPos.y * gridWidth + secondPos.x);
		return true;
	}

	#region Warp Pipes

	public bool CheckAllPortals()
	{
		// CheckPortal is called on every non-null piece. Once one returns true, the else branch
		// still calls it on the rest, and the result is true if any call returned true.
		bool checkNeeded = false;

		for (int i = 0;i < pieceArray.Count;i++)
		{
			if (pieceArray[i] != null)
			{
				if (!checkNeeded)
				{
					checkNeeded = pieceArray[i].CheckPortal();
				}
				else
				{
					pieceArray[i].CheckPortal();
				}
			}
		}

		return checkNeeded;
	}

	public Cell FindExitPortal(int portalID)
	{
		// Linear scan that returns the first out-portal cell with this ID, or null if there is
		// none.
		for (int i = 0; i < cellArray.Count; i++)
		{
			if (cellArray[i].HasOutPortal() && cellArray[i].getPortalID() == portalID)
			{
				return cellArray[i];
			}
		}

		return null;
	}

	public Cell FindEntrancePortal(int portalID)
	{
		// Linear scan that returns the first in-portal cell with this ID, or null if there is
		// none.
		for (int i = 0; i < cellArray.Count; i++)
		{
			if (cellArray[i].HasInPortal() && cellArray[i].getPortalID() == portalID)
			{
				return cellArray[i];
			}
		}
		
		return null;
	}

	public bool IsPortalOnPath(float yHeight, GridPosition targetCoords)
	{
		// First it checks whether column x has any disabled cell at all, stepping by gridWidth
		// from row 0. If it has none, there can be no portal in the column.
		bool disabledCellFound = false;
		for (int index = targetCoords.x;index < cellArray.Count;index += gridWidth)
		{
			if (!cellArray[index].CellIsEnabled())
			{
				disabledCellFound = true;
				break;
			}
		}

		if (!disabledCellFound)
		{
			return false;
		}

		// Then it walks up from the target row. It stops with false at a cell above yHeight, or
		// with true at a disabled cell. For example, on a 5-wide grid, target (2,1) scans indices
		// 7, 12, 17 and so on.
		for (int i = targetCoords.x + targetCoords.y * gridWidth;i < cellArray.Count;i += gridWidth)
		{
			if (cellArray[i].transform.position.y > yHeight)
			{
				return false;
			}
			else if (!cellArray[i].CellIsEnabled())
			{
				return true;
			}
		}

		return false;
	}

	public bool IsPortalWithinRange(int column, float pieceHeight, float colliderSize)
	{
		// The piece's bottom edge is taken as pieceHeight minus colliderSize.
		float ourBottom = pieceHeight - colliderSize;
		
		// Walks the column from the top row down. For example, with 25 cells on a 5-wide grid,
		// column 2 visits 22, 17, 12, 7 and 2. It returns true if a disabled cell's centre lies
		// within half a cell spacing of the piece's bottom.
		for (int i = column + cellArray.Count - gridWidth;i >= 0;i -= gridWidth)
		{
			if (!cellArray[i].CellIsEnabled())
			{
				float halfCellSpacing = GetCellSpacing() * 0.5f;
				if (ourBottom >= cellArray[i].transform.position.y - halfCellSpacing && 
				    ourBottom <= cellArray[i].transform.position.y + halfCellSpacing)
				{
					return true;
				}
			}
		}

		return false;
	}

	#endregion

	private void ApplyGravityAndSpawnPieces()
	{
		// Skipped entirely in unit-test mode. Gravity runs before spawning, and each enabled
		// spawner's list index is passed as the column to fill.
		if (UnitTestMode) return;

		ApplyGravitySimulation();

		for (int index = 0; index < spawnerArray.Count; index++)
		{
			if (spawnerArray[index].SpawnerEnabled)
			{
				SpawnColumnPieces(index);
			}
		}
	}

	public bool CheckPieceCanFallToSide(PieceObject pieceObj)
	{
		GridPosition firstPos = pieceObj.GridCoords;
		// Pieces in row 0 cannot fall further.
		if (firstPos.y == 0)
		{
			return false;
		}
		// The right side is tested before the left. A side fall needs an enabled, empty cell
		// diagonally below, and the cell beside the piece must be disabled and carry bottom
		// driftwood.
		if (firstPos.x + 1 < gridWidth)
		{
			if (GetCellForCoordinates(firstPos.x + 1, firstPos.y - 1).CellIsEnabled() && 
			    GetPieceForCoordinates(firstPos.x + 1, firstPos.y - 1) == null &&
			    !GetCellForCoordinates(firstPos.x + 1, firstPos.y).CellIsEnabled() &&
			    GetCellForCoordinates(firstPos.x + 1, firstPos.y).HasBottomDriftWood())
			{
				return true;
			}
		}

		if (firstPos.x - 1 >= 0)
		{
			if (GetCellForCoordinates(firstPos.x - 1, firstPos.y - 1).CellIsEnabled() && 
			    GetPieceForCoordinates(firstPos.x - 1, firstPos.y - 1) == null &&
			    !GetCellForCoordinates(firstPos.x - 1, firstPos.y).CellIsEnabled() &&
			    GetCellForCoordinates(firstPos.x - 1, firstPos.y).HasBottomDriftWood())
			{
				return true;
			}
		}

		return false;
	}
}
