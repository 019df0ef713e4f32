/*
 * Drives the level editor's HUD, tallies the pieces on the board, runs each turn's hazard effects
 * and schedules move hints. The HUD part clamps and places the limbo bar, reads the star score
 * targets from labels, shows the panel for the chosen game mode and turns number-key presses into
 * text for the selected text mesh. UpdateAllPieceCounts zeroes the counters and per-kind lists,
 * then refills them by scanning the grid. The per-turn hazard methods loop over those lists, so
 * they act on the board as of the last recount. Collected pieces go to the level HUD, which is
 * looked up lazily and cached in levelHud.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorriRo;
using MapEditorStuff;
using UnityEngine;

public partial class GridManager : Singleton<GridManager>
{
	/// <summary>
	/// Clamps the limbo row to 1..gridHeight-1 and writes the clamped value back to the win
	/// conditions. The bar is then placed halfway between that row and the row below it, which is
	/// why the lowest row is 1: row-1 must still be a valid cell. Example: with gridHeight 9 and a
	/// stored row of 12, the row becomes 8 and the bar sits midway between the y of cells (0,8) and
	/// (0,7).
	/// </summary>
	private void SetLimboBarSprite()
	{
		int limboRow = winConditions.Limbo.LimboBarRow;
		if (limboRow > gridHeight - 1)
		{
			limboRow = gridHeight - 1;
			winConditions.Limbo.LimboBarRow = limboRow;
		}
		else if (limboRow < 1)
		{
			limboRow = 1;
			winConditions.Limbo.LimboBarRow = limboRow;
		}
		editorButtons.limboConditions.LimboRowLabel.text = limboRow.ToString();
		float limboBarY = (GetCellPositionForCoordinates(0, limboRow).y + GetCellPositionForCoordinates(0, limboRow - 1).y) * 0.5f;
		Vector3 limboBarPosition = editorButtons.limboConditions.LimboBar.transform.position;
		limboBarPosition.y = limboBarY;
		editorButtons.limboConditions.LimboBar.transform.position = limboBarPosition;
	}

	/// <summary>
	/// Copies the four target labels into the win conditions, then pushes them to the score
	/// animator. int.Parse throws on empty or non-numeric text. Fields parsed before a failing
	/// label have already been written.
	/// </summary>
	private void UpdateScoreBarInfo()
	{
		// AllowThousands lets group separators through, so with a culture that uses commas,
		// "12,500" parses as 12500.
		winConditions.TargetScores.OneStar = int.Parse(editorButtons.targetScores.TargetLabelOne.text, NumberStyles.AllowThousands);
		winConditions.TargetScores.TwoStars = int.Parse(editorButtons.targetScores.TargetLabelTwo.text, NumberStyles.AllowThousands);
		winConditions.TargetScores.ThreeStars = int.Parse(editorButtons.targetScores.TargetLabelThree.text, NumberStyles.AllowThousands);
		winConditions.TargetScores.ScoreBarLimit = int.Parse(editorButtons.targetScores.MaxTargetLabel.text, NumberStyles.AllowThousands);
		Singleton<ScoreManager>.Instance.scoreAnimator.SetStarScores(winConditions.TargetScores.OneStar, winConditions.TargetScores.TwoStars, winConditions.TargetScores.ThreeStars, winConditions.TargetScores.ScoreBarLimit);
	}

	/// <summary>
	/// Hides every target panel, then shows only the one for the new mode. Modes with no case, such
	/// as one whose panel is only ever hidden here, end with no panel shown. Limbo also clamps and
	/// repositions the bar.
	/// </summary>
	private void ApplyGameModeToHud(eGameModes mode)
	{
		SelectedGameMode = mode;
		editorButtons.mainInterface.GameModeText.text = SelectedGameMode.ToString();
		DisableAllTargetMenus();
		switch (SelectedGameMode)
		{
		case eGameModes.Collection:
			editorButtons.mainInterface.TargetCollectionObj.SetActive(true);
			break;
		case eGameModes.TugOWar:
			editorButtons.mainInterface.TargetTugOWarObj.SetActive(true);
			break;
		case eGameModes.Limbo:
			editorButtons.mainInterface.TargetLimboObj.SetActive(true);
			SetLimboBarSprite();
			break;
		}
	}

	private void DisableAllTargetMenus()
	{
		editorButtons.mainInterface.TargetCollectionObj.SetActive(false);
		editorButtons.mainInterface.TargetTreasureDigObj.SetActive(false);
		editorButtons.mainInterface.TargetTugOWarObj.SetActive(false);
		editorButtons.mainInterface.TargetLimboObj.SetActive(false);
	}

	/// <summary>
	/// Handles at most one key per frame, the first match in the else-if chain, and only while a
	/// text mesh is selected. Digits, period, comma and minus append a character, Delete or
	/// Backspace removes the last one, and Return ends editing.
	/// </summary>
	private void UpdateEditorHud()
	{
		if (InputMesh != null)
		{
			if (Input.GetKeyDown(KeyCode.Alpha1))
			{
				ResetIfNecessaryAndAddChar("1");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha2))
			{
				ResetIfNecessaryAndAddChar("2");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha3))
			{
				ResetIfNecessaryAndAddChar("3");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha4))
			{
				ResetIfNecessaryAndAddChar("4");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha5))
			{
				ResetIfNecessaryAndAddChar("5");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha6))
			{
				ResetIfNecessaryAndAddChar("6");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha7))
			{
				ResetIfNecessaryAndAddChar("7");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha8))
			{
				ResetIfNecessaryAndAddChar("8");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha9))
			{
				ResetIfNecessaryAndAddChar("9");
			}
			else if (Input.GetKeyDown(KeyCode.Alpha0))
			{
				ResetIfNecessaryAndAddChar("0");
			}
			else if (Input.GetKeyDown(KeyCode.Period))
			{
				ResetIfNecessaryAndAddChar(".");
			}
			else if (Input.GetKeyDown(KeyCode.Comma))
			{
				ResetIfNecessaryAndAddChar(",");
			}
			else if (Input.GetKeyDown(KeyCode.Minus))
			{
				ResetIfNecessaryAndAddChar("-");
			}
			else if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
			{
				// Called with no character so that a pending reset still clears the text before
				// the deletion runs.
				ResetIfNecessaryAndAddChar();
				// Guards against Remove(-1), which would throw on an empty string.
				if (InputMesh.text.Length >= 1)
				{
					InputMesh.text = InputMesh.text.Remove(InputMesh.text.Length - 1);
				}
			}
			else if (Input.GetKeyDown(KeyCode.Return))
			{
				UnSelectTextMesh();
			}
		}
	}

	/// <summary>
	/// When resetStringOnNextInput is set, the first keystroke replaces the existing text instead
	/// of appending to it. Clearing the flag makes later keys append. Example: the text is "500"
	/// with the flag set; pressing 7 gives "7", then pressing 5 gives "75". An empty nextChar only
	/// applies the pending reset.
	/// </summary>
	private void ResetIfNecessaryAndAddChar(string nextChar = "")
	{
		if (resetStringOnNextInput)
		{
			resetStringOnNextInput = false;
			InputMesh.text = string.Empty;
		}
		if (nextChar != string.Empty)
		{
			InputMesh.text += nextChar;
		}
	}

	/// <summary>
	/// These totals are recomputed from the grid by UpdateAllPieceCounts. The protected setters
	/// keep code outside the class hierarchy from writing them.
	/// </summary>
	public int AmountOfBasicPieces { get; protected set; }

	public int AmountOfRearHazard { get; protected set; }

	public int AmountOfFrontHazard { get; protected set; }

	public int AmountOfCollectables { get; protected set; }

	public int AmountOfBottomCollectable1 { get; protected set; }

	public int AmountOfBottomCollectable2 { get; protected set; }

	public int AmountOfBottomCollectable3 { get; protected set; }

	public int AmountOfBottomCollectable4 { get; protected set; }

	public int AmountOfStackableHazard { get; protected set; }

	public int AmountOfBonfires { get; protected set; }

	public int AmountOfMarshmallows { get; protected set; }

	public int AmountOfPinkMarshmallows { get; protected set; }

	public int AmountOfWhiteMarshmallows { get; protected set; }

	public int AmountOfSwappingHazards { get; protected set; }

	public int AmountOfWhirlpoolHazards { get; protected set; }

	public int AmountOfCurrentHazards { get; protected set; }

	public int AmountOfOutPortalHazards { get; protected set; }

	public int AmountOfInPortalHazards { get; protected set; }

	public int AmountOfExplodingHazards { get; protected set; }

	public int AmountOfBreakingHazards { get; protected set; }

	public int AmountOfOysterPearls { get; protected set; }

	public int AmountOfTurtleHazards { get; protected set; }

	public int AmountOfSpawningHazards { get; protected set; }

	public int AmountOfColorChangingHazards { get; protected set; }

	public int AmountOfTowerHazards { get; protected set; }

	public int AmountOfSpreadingHazards { get; protected set; }

	public int AmountOfSpreadingHazardGenerators { get; protected set; }

	public int AmountOfColorSpawningHazards { get; protected set; }

	/// <summary>
	/// Zeroes the counters and empties the per-kind lists so that a recount starts from nothing
	/// rather than adding to the previous totals.
	/// </summary>
	private void ResetPieceCounters()
	{
		AmountOfRearHazard = 0;
		AmountOfFrontHazard = 0;
		AmountOfCollectables = 0;
		AmountOfBottomCollectable1 = 0;
		AmountOfBottomCollectable2 = 0;
		AmountOfBottomCollectable3 = 0;
		AmountOfBottomCollectable4 = 0;
		AmountOfStackableHazard = 0;
		AmountOfBonfires = 0;
		AmountOfMarshmallows = 0;
		AmountOfPinkMarshmallows = 0;
		AmountOfWhiteMarshmallows = 0;
		AmountOfSwappingHazards = 0;
		AmountOfBasicPieces = 0;
		AmountOfExplodingHazards = 0;
		AmountOfBreakingHazards = 0;
		AmountOfOysterPearls = 0;
		AmountOfSpawningHazards = 0;
		AmountOfColorChangingHazards = 0;
		AmountOfTowerHazards = 0;
		AmountOfSpreadingHazards = 0;
		AmountOfSpreadingHazardGenerators = 0;
		AmountOfColorSpawningHazards = 0;
		AmountOfTurtleHazards = 0;
		bottomCollectables.Clear();
		stackableHazards.Clear();
		bonfires.Clear();
		marshmallows.Clear();
		swappingHazards.Clear();
		basicPieces.Clear();
		explodingHazards.Clear();
		breakingHazards.Clear();
		oysterPearls.Clear();
		turtleHazards.Clear();
		spawningHazards.Clear();
		colorChangingHazards.Clear();
		towerHazards.Clear();
		spreadingHazards.Clear();
		spreadingHazardGenerators.Clear();
		colorSpawningHazards.Clear();
	}

	/// <summary>
	/// Walks the grid row by row from y = 0, x innermost. The per-kind lists therefore end up in
	/// that row-major order, which is also the order in which the hazard updates visit their
	/// pieces.
	/// </summary>
	public void UpdateAllPieceCounts()
	{
		ResetPieceCounters();
		for (int i = 0; i < gridHeight; i++)
		{
			for (int j = 0; j < gridWidth; j++)
			{
				UpdatePieceCounters(j, i);
			}
		}
	}

	/// <summary>
	/// Adds the cell's rear and front hazard layer amounts, then files the piece under the first
	/// flag that matches in the else-if chain. A piece with several flags counts under only one
	/// kind. Bottom collectables and marshmallows both raise AmountOfCollectables. Swapping hazards
	/// raise it only when the collection goal lists SwappingHazard.
	/// </summary>
	private void UpdatePieceCounters(int x, int y)
	{
		Cell cell = GetCellForCoordinates(x, y);
		AmountOfRearHazard += cell.AmountOfRearHazard();
		AmountOfFrontHazard += cell.AmountOfFrontHazard();
		PieceObject piece = GetPieceForCoordinates(x, y);
		// Unity's implicit bool on a component is false both for null and for a destroyed object,
		// so empty cells are skipped.
		if (piece)
		{
			// Clears per-turn markers on the piece, so every recount also resets the swap,
			// spreading-check and generator-link state.
			piece.willSwapWithSwappingHazard = false;
			piece.spreadingNeighboursChecked = false;
			piece.linkedSpreadGenerator = null;
			if (piece.isBottomCollectable)
			{
				AmountOfCollectables++;
				if (piece.collectableType == eCollectableTypes.BottomCollectable1)
				{
					AmountOfBottomCollectable1++;
				}
				if (piece.collectableType == eCollectableTypes.BottomCollectable2)
				{
					AmountOfBottomCollectable2++;
				}
				if (piece.collectableType == eCollectableTypes.BottomCollectable3)
				{
					AmountOfBottomCollectable3++;
				}
				if (piece.collectableType == eCollectableTypes.BottomCollectable4)
				{
					AmountOfBottomCollectable4++;
				}
				bottomCollectables.Add(piece);
			}
			else if (piece.isStackableHazard)
			{
				AmountOfStackableHazard++;
				stackableHazards.Add(piece);
			}
			else if (piece.isBonfire)
			{
				AmountOfBonfires++;
				bonfires.Add(piece);
			}
			else if (piece.isMarshmallow)
			{
				AmountOfCollectables++;
				AmountOfMarshmallows++;
				if (piece.collectableType == eCollectableTypes.MarshmallowPink)
				{
					AmountOfPinkMarshmallows++;
				}
				if (piece.collectableType == eCollectableTypes.MarshmallowWhite)
				{
					AmountOfWhiteMarshmallows++;
				}
				marshmallows.Add(piece);
			}
			else if (piece.isSwappingHazard)
			{
				if (winConditions.Collection != null)
				{
					eCollectableTypes[] itemTypes = winConditions.Collection.ItemTypes;
					if (itemTypes.Contains(eCollectableTypes.SwappingHazard))
					{
						AmountOfCollectables++;
					}
				}
				AmountOfSwappingHazards++;
				swappingHazards.Add(piece);
			}
			else if (piece.isExplodingHazard)
			{
				AmountOfExplodingHazards++;
				explodingHazards.Add(piece);
			}
			else if (piece.isBreakingHazard)
			{
				AmountOfBreakingHazards++;
				breakingHazards.Add(piece);
			}
			else if (piece.isOysterPearlHazard)
			{
				AmountOfOysterPearls++;
				oysterPearls.Add(piece);
			}
			else if (piece.isTurtleHazard)
			{
				AmountOfTurtleHazards++;
				turtleHazards.Add(piece);
			}
			else if (piece.isSpawningHazard)
			{
				AmountOfSpawningHazards++;
				spawningHazards.Add(piece);
			}
			else if (piece.isColorChangingHazard)
			{
				AmountOfColorChangingHazards++;
				colorChangingHazards.Add(piece);
			}
			else if (piece.isTowerHazard)
			{
				AmountOfTowerHazards++;
				towerHazards.Add(piece);
			}
			else if (piece.isSpreadingHazard)
			{
				AmountOfSpreadingHazards++;
				spreadingHazards.Add(piece);
			}
			else if (piece.isSpreadingHazardGenerator)
			{
				AmountOfSpreadingHazardGenerators++;
				spreadingHazardGenerators.Add(piece);
			}
			else if (piece.isColorSpawningHazard)
			{
				AmountOfColorSpawningHazards++;
				colorSpawningHazards.Add(piece);
			}
			else
			{
				AmountOfBasicPieces++;
				basicPieces.Add(piece);
			}
		}
	}

	/// <summary>
	/// Returns false for a null piece; otherwise returns whatever the piece's cell reports from
	/// IsBlocked.
	/// </summary>
	public bool IsPieceBlocked(PieceObject p)
	{
		if (p == null)
		{
			return false;
		}
		GridPosition gridCoords = p.GridCoords;
		Cell cell = GetCellForCoordinates(gridCoords.x, gridCoords.y);
		if (cell.IsBlocked())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Null pieces and tower hazards are never moveable, whatever their cell holds.
	/// </summary>
	public bool IsPieceMoveable(PieceObject p)
	{
		if (p == null || p.isTowerHazard)
		{
			return false;
		}
		return !IsPieceBlocked(p);
	}

	/// <summary>
	/// For each lit bonfire, melts the bottom collectables and toasts the marshmallows that are
	/// orthogonally adjacent to it. A Manhattan distance of 1 excludes diagonals: from (3,4), the
	/// cell (4,4) is at 1 and (4,5) is at 2. A piece next to two lit bonfires is hit once per
	/// bonfire. Returns true if anything was hit.
	/// </summary>
	private bool UpdatePiecesNearBonfires()
	{
		bool result = false;
		foreach (PieceObject bonfire in bonfires)
		{
			if (!bonfire.isLit)
			{
				continue;
			}
			foreach (PieceObject bottomCollectable in bottomCollectables)
			{
				if (ManhattanDistanceBetween(bonfire.GridCoords, bottomCollectable.GridCoords) == 1)
				{
					bottomCollectable.Melt();
					result = true;
				}
			}
			foreach (PieceObject marshmallow in marshmallows)
			{
				if (ManhattanDistanceBetween(bonfire.GridCoords, marshmallow.GridCoords) == 1)
				{
					marshmallow.Toast();
					result = true;
				}
			}
		}
		return result;
	}

	private void UpdateTurtlePieces()
	{
		foreach (PieceObject turtleHazard in turtleHazards)
		{
			turtleHazard.UpdateTurtleEndMove();
		}
	}

	/// <summary>
	/// The first pass clears processedThisTurn on every current before any is handled, so no
	/// current carries the flag over from the previous turn into the second pass.
	/// </summary>
	private void UpdateCurrents()
	{
		for (int i = 0; i < currentHazards.Count; i++)
		{
			currentHazards[i].CurrentHazard.processedThisTurn = false;
		}
		for (int j = 0; j < currentHazards.Count; j++)
		{
			currentHazards[j].CurrentHazard.HandleCurrent();
		}
	}

	/// <summary>
	/// Returns true as soon as any whirlpool is handled without throwing. An exception is logged
	/// and the loop moves on to the next whirlpool instead of ending the update.
	/// </summary>
	private bool UpdateWhirlpools()
	{
		bool result = false;
		foreach (Cell whirlpoolHazard in whirlpoolHazards)
		{
			try
			{
				whirlpoolHazard.HandleWhirlpool();
				result = true;
			}
			catch (Exception ex)
			{
				Debug.Log("error in whirls: " + ex.ToString());
			}
		}
		return result;
	}

	/// <summary>
	/// Tries every swapping hazard even after one succeeds; the result tells whether at least one
	/// swap happened.
	/// </summary>
	private bool UpdateSwappingPieces()
	{
		bool result = false;
		foreach (PieceObject swappingHazard in swappingHazards)
		{
			if (swappingHazard.FindAndSwap())
			{
				result = true;
			}
		}
		return result;
	}

	private void DecrementExplodingHazardCounters()
	{
		foreach (PieceObject explodingHazard in explodingHazards)
		{
			explodingHazard.DecrementCounter();
		}
	}

	private void UpdateColorChangingHazards()
	{
		foreach (PieceObject colorChangingHazard in colorChangingHazards)
		{
			colorChangingHazard.ChangeColor();
		}
	}

	/// <summary>
	/// Converts every unscored bottom collectable or marshmallow next to a spreading hazard. The
	/// lists are not rebuilt here, so pieces converted in this call do not spread again until the
	/// next recount.
	/// </summary>
	private bool UpdateSpreadingHazards()
	{
		bool result = false;
		foreach (PieceObject spreadingHazard in spreadingHazards)
		{
			foreach (PieceObject bottomCollectable in bottomCollectables)
			{
				if (ManhattanDistanceBetween(spreadingHazard.GridCoords, bottomCollectable.GridCoords) == 1 && !bottomCollectable.HasBeenScored)
				{
					bottomCollectable.ConvertToSpreadingHazard(false);
					result = true;
				}
			}
			foreach (PieceObject marshmallow in marshmallows)
			{
				if (ManhattanDistanceBetween(spreadingHazard.GridCoords, marshmallow.GridCoords) == 1 && !marshmallow.HasBeenScored)
				{
					marshmallow.ConvertToSpreadingHazard(false);
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Pools the candidates from every generator, tags each candidate with its generator, then
	/// converts exactly one at random. A generator with more candidates is therefore more likely to
	/// spread. A piece offered by two generators appears twice in the pool and keeps the link to
	/// the one processed last.
	/// </summary>
	private void UpdateSpreadingHazardGenerators()
	{
		List<PieceObject> spreadOptions = new List<PieceObject>();
		foreach (PieceObject spreadingHazardGenerator in spreadingHazardGenerators)
		{
			List<PieceObject> generatorSpreadOptions = new List<PieceObject>();
			spreadingHazardGenerator.AddSpreadOptions(ref generatorSpreadOptions);
			foreach (PieceObject item in generatorSpreadOptions)
			{
				item.linkedSpreadGenerator = spreadingHazardGenerator;
			}
			spreadOptions.AddRange(generatorSpreadOptions);
		}
		if (spreadOptions.Count > 0)
		{
			// Unity's integer Random.Range excludes the maximum, so the index runs from 0 to
			// Count-1.
			PieceObject spreadTarget = spreadOptions[UnityEngine.Random.Range(0, spreadOptions.Count)];
			spreadTarget.ConvertToSpreadingHazard(false);
			ParticleSystem gooExplosion = UnityEngine.Object.Instantiate(TorriRo.Singleton<ParticleManager>.Instance.pieceEffects.gooExplosion);
			// The effect is parented to the generator, not the target, and set at local z -3
			// relative to it.
			gooExplosion.transform.parent = spreadTarget.linkedSpreadGenerator.transform;
			gooExplosion.transform.localPosition = new Vector3(0f, 0f, -3f);
		}
	}

	/// <summary>
	/// A front hazard layer takes priority. If one is removed, the method returns true and the rear
	/// layer is left alone. Otherwise one rear layer is removed and the method returns false.
	/// </summary>
	public bool CheckForHazards(PieceObject p)
	{
		if (CheckFrontHazard(p))
		{
			return true;
		}
		CheckRearHazard(p);
		return false;
	}

	public void CheckRearHazard(PieceObject p)
	{
		Cell cell = GetCellForCoordinates(p.GridCoords.x, p.GridCoords.y);
		cell.RemoveRearHazardLayer();
	}

	public bool CheckFrontHazard(PieceObject p)
	{
		Cell cell = GetCellForCoordinates(p.GridCoords.x, p.GridCoords.y);
		return cell.RemoveFrontHazardLayer();
	}

	public bool HasFrontHazard(PieceObject p)
	{
		Cell cell = GetCellForCoordinates(p.GridCoords.x, p.GridCoords.y);
		return cell.AmountOfFrontHazard() > 0;
	}

	/// <summary>
	/// Prefers the current menu when it is a MenuLevelHud, falls back to searching the scene, and
	/// returns null when no MenuManager exists or no HUD is found.
	/// </summary>
	private MenuLevelHud GetMenu()
	{
		if (MenuManager.Instance)
		{
			MenuLevelHud menuLevelHud = MenuManager.Instance.GetCurrentMenu() as MenuLevelHud;
			if (!menuLevelHud)
			{
				menuLevelHud = UnityEngine.Object.FindObjectOfType<MenuLevelHud>();
				if (!menuLevelHud)
				{
					AVDebug.LogError("Fatal error! Cannot find MenuLevelHud in scene!");
					return null;
				}
			}
			return menuLevelHud;
		}
		return null;
	}

	/// <summary>
	/// The HUD lookup runs only while levelHud is null. If no HUD is found, the collection is
	/// dropped without effect.
	/// </summary>
	public void CollectPiece(eCollectableTypes collectable)
	{
		if (levelHud == null)
		{
			levelHud = GetMenu();
		}
		if (!(levelHud == null))
		{
			levelHud.CollectPieceType(collectable);
		}
	}

	public void CollectBasicPiece(PieceObject.ePieceType type)
	{
		// Unmatching pieces have no collectable counterpart and are never reported.
		if (type == PieceObject.ePieceType.Unmatching)
		{
			return;
		}
		if (levelHud == null)
		{
			levelHud = GetMenu();
		}
		if (!(levelHud == null))
		{
			// Maps the piece colour to a collectable by its offset from ShellRed, so both enums
			// must list their colours in the same order. Example: a piece type with value 2
			// becomes ShellRed + 2.
			eCollectableTypes typeToCollect = eCollectableTypes.ShellRed + (int)type;
			levelHud.CollectPieceType(typeToCollect);
		}
	}

	/// <summary>
	/// Starts from the goal's item types minus None and recounts the board. It then drops each type
	/// whose HUD amount is 0 or is already matched by the pieces on the board. Example: a HUD
	/// amount of 3 pink marshmallows with 3 on the board drops the type; with 2 on the board it
	/// stays. Types outside the switch count 0 on the board. With no HUD, nothing is dropped. An
	/// empty result becomes {None}, so callers always get at least one element.
	/// </summary>
	public HashSet<eCollectableTypes> GetCollectablesNotYetCollected()
	{
		eCollectableTypes[] itemTypes = winConditions.Collection.ItemTypes;
		HashSet<eCollectableTypes> notYetCollected = new HashSet<eCollectableTypes>(itemTypes);
		notYetCollected.Remove(eCollectableTypes.None);
		MenuLevelHud menu = GetMenu();
		if (menu != null)
		{
			// The recount also clears the per-piece turn markers and rebuilds the hazard lists as
			// a side effect.
			UpdateAllPieceCounts();
			for (int i = 0; i < itemTypes.Length; i++)
			{
				int amountOfCollectable = menu.GetAmountOfCollectable(itemTypes[i]);
				int amountOnBoard = 0;
				switch (itemTypes[i])
				{
				case eCollectableTypes.BottomCollectable1:
					amountOnBoard = Singleton<GridManager>.Instance.AmountOfBottomCollectable1;
					break;
				case eCollectableTypes.BottomCollectable2:
					amountOnBoard = Singleton<GridManager>.Instance.AmountOfBottomCollectable2;
					break;
				case eCollectableTypes.BottomCollectable3:
					amountOnBoard = Singleton<GridManager>.Instance.AmountOfBottomCollectable3;
					break;
				case eCollectableTypes.BottomCollectable4:
					amountOnBoard = Singleton<GridManager>.Instance.AmountOfBottomCollectable4;
					break;
				case eCollectableTypes.MarshmallowPink:
					amountOnBoard = Singleton<GridManager>.Instance.AmountOfPinkMarshmallows;
					break;
				case eCollectableTypes.MarshmallowWhite:
					amountOnBoard = Singleton<GridManager>.Instance.AmountOfWhiteMarshmallows;
					break;
				case eCollectableTypes.SwappingHazard:
					amountOnBoard = Singleton<GridManager>.Instance.AmountOfSwappingHazards;
					break;
				}
				if (amountOfCollectable == 0 || amountOnBoard >= amountOfCollectable)
				{
					notYetCollected.Remove(itemTypes[i]);
				}
			}
		}
		if (notYetCollected.Count == 0)
		{
			return new HashSet<eCollectableTypes> { eCollectableTypes.None };
		}
		return notYetCollected;
	}

	public eCollectableTypes GetRandomCollectableType()
	{
		HashSet<eCollectableTypes> collectablesNotYetCollected = GetCollectablesNotYetCollected();
		// HashSet order is unspecified, but the pick is uniform over the set, and the set is never
		// empty because of the None fallback.
		return collectablesNotYetCollected.ToArray()[UnityEngine.Random.Range(0, collectablesNotYetCollected.Count)];
	}

	/// <summary>
	/// Collects the bad contents the level's options enable. Mines and stones count as enabled when
	/// their number is above zero. Logs an error and returns null if none are enabled, so callers
	/// must handle null.
	/// </summary>
	public string GetRandomBadChestContent()
	{
		List<string> badContents = new List<string>();
		if (winConditions.Options.chestsContainCrabs)
		{
			badContents.Add("Crab");
		}
		if (winConditions.Options.chestsContainCoconuts)
		{
			badContents.Add("Coconut");
		}
		if (winConditions.Options.chestsContainGoo)
		{
			badContents.Add("Goo");
		}
		if (winConditions.Options.chestsContainOysters)
		{
			badContents.Add("Oyster");
		}
		if (winConditions.Options.chestsContainTiki)
		{
			badContents.Add("Tiki");
		}
		if (winConditions.Options.chestsMineStartNumber > 0)
		{
			badContents.Add("Mine");
		}
		if (winConditions.Options.chestsStoneMaxStack > 0)
		{
			badContents.Add("Stone");
		}
		if (badContents.Count == 0)
		{
			AVDebug.LogError("No bad chest contents");
			return null;
		}
		return badContents[UnityEngine.Random.Range(0, badContents.Count)];
	}

	public int GetMineStartCount()
	{
		return winConditions.Options.chestsMineStartNumber;
	}

	public int GetMaxStoneHeight()
	{
		return winConditions.Options.chestsStoneMaxStack;
	}

	/// <summary>
	/// FindSuggestedMove gives two indices into pieceArray, or -1 when there is no move. With no
	/// move, the coroutine waits, shuffles with input off, then checks for matches. Matches mark
	/// the board dirty and leave CanMakeMove false. No matches re-enable input and restart the hint
	/// timer, which starts a fresh run of this coroutine. With a move, it waits out the hint delay
	/// before pulsing the two pieces.
	/// </summary>
	private IEnumerator ShowMoveHint()
	{
		int[] results = FindSuggestedMove();
		if (results[0] == -1 || results[1] == -1)
		{
			yield return new WaitForSeconds(1f);
			float timeToShuffle = 0.5f;
			shuffleInProgress = true;
			CanMakeMove = false;
			ShuffleBoard(timeToShuffle);
			yield return new WaitForSeconds(timeToShuffle + 0.2f);
			shuffleInProgress = false;
			List<PieceObject> matchedPieces = CheckForCompleteMatches(null, null);
			if (matchedPieces.Count > 0)
			{
				SetBoardIsDirty();
				yield break;
			}
			CanMakeMove = true;
			yield return new WaitForSeconds(0.3f);
			StartHintTimer();
			yield break;
		}
		// The extra 0.1 s ensures Time.time has passed the timeToShowHint that StartHintTimer set.
		yield return new WaitForSeconds(hintDelay + 0.1f);
		// Rechecks the deadline because a later StartHintTimer call may have pushed timeToShowHint
		// forward. Also skips the hint while input is locked or a piece is selected.
		if (Time.time >= timeToShowHint && CanMakeMove && !PieceIsSelected)
		{
			if (hintPieceOne != null || hintPieceTwo != null)
			{
				AVDebug.LogError("Trying to show move hint while previous move hint appears to be showing");
			}
			else if (pieceArray.Count > 0 && results[0] != -1 && results[1] != -1)
			{
				hintPieceOne = pieceArray[results[0]];
				hintPieceTwo = pieceArray[results[1]];
				hintPieceOne.PulseObject();
				hintPieceTwo.PulseObject();
			}
		}
	}

	/// <summary>
	/// Clears any shown hint before scheduling the next one. The coroutine is started by its string
	/// name, which is the form StopCoroutine(string) needs to stop it. While a tutorial is active,
	/// neither the hint nor the no-move shuffle is scheduled.
	/// </summary>
	private void StartHintTimer()
	{
		StopMoveHint();
		timeToShowHint = Time.time + hintDelay;
		if (!Singleton<GridManager>.Instance.TutorialIsActive)
		{
			StartCoroutine("ShowMoveHint");
		}
	}
}
