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
	private void SetLimboBarSprite()
	{
		int num = winConditions.Limbo.LimboBarRow;
		if (num > gridHeight - 1)
		{
			num = gridHeight - 1;
			winConditions.Limbo.LimboBarRow = num;
		}
		else if (num < 1)
		{
			num = 1;
			winConditions.Limbo.LimboBarRow = num;
		}
		editorButtons.limboConditions.LimboRowLabel.text = num.ToString();
		float num2 = (GetCellPositionForCoordinates(0, num).y + GetCellPositionForCoordinates(0, num - 1).y) * 0.5f;
		Vector3 vector = editorButtons.limboConditions.LimboBar.transform.position;
		vector.y = num2;
		editorButtons.limboConditions.LimboBar.transform.position = vector;
	}

	private void UpdateScoreBarInfo()
	{
		winConditions.TargetScores.OneStar = int.Parse(editorButtons.targetScores.TargetLabelOne.text, NumberStyles.AllowThousands);
		winConditions.TargetScores.TwoStars = int.Parse(editorButtons.targetScores.TargetLabelTwo.text, NumberStyles.AllowThousands);
		winConditions.TargetScores.ThreeStars = int.Parse(editorButtons.targetScores.TargetLabelThree.text, NumberStyles.AllowThousands);
		winConditions.TargetScores.ScoreBarLimit = int.Parse(editorButtons.targetScores.MaxTargetLabel.text, NumberStyles.AllowThousands);
		Singleton<ScoreManager>.Instance.scoreAnimator.SetStarScores(winConditions.TargetScores.OneStar, winConditions.TargetScores.TwoStars, winConditions.TargetScores.ThreeStars, winConditions.TargetScores.ScoreBarLimit);
	}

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
				ResetIfNecessaryAndAddChar();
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

	private void UpdatePieceCounters(int x, int y)
	{
		Cell cellForCoordinates = GetCellForCoordinates(x, y);
		AmountOfRearHazard += cellForCoordinates.AmountOfRearHazard();
		AmountOfFrontHazard += cellForCoordinates.AmountOfFrontHazard();
		PieceObject pieceForCoordinates = GetPieceForCoordinates(x, y);
		if ((bool)pieceForCoordinates)
		{
			pieceForCoordinates.willSwapWithSwappingHazard = false;
			pieceForCoordinates.spreadingNeighboursChecked = false;
			pieceForCoordinates.linkedSpreadGenerator = null;
			if (pieceForCoordinates.isBottomCollectable)
			{
				AmountOfCollectables++;
				if (pieceForCoordinates.collectableType == eCollectableTypes.BottomCollectable1)
				{
					AmountOfBottomCollectable1++;
				}
				if (pieceForCoordinates.collectableType == eCollectableTypes.BottomCollectable2)
				{
					AmountOfBottomCollectable2++;
				}
				if (pieceForCoordinates.collectableType == eCollectableTypes.BottomCollectable3)
				{
					AmountOfBottomCollectable3++;
				}
				if (pieceForCoordinates.collectableType == eCollectableTypes.BottomCollectable4)
				{
					AmountOfBottomCollectable4++;
				}
				bottomCollectables.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isStackableHazard)
			{
				AmountOfStackableHazard++;
				stackableHazards.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isBonfire)
			{
				AmountOfBonfires++;
				bonfires.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isMarshmallow)
			{
				AmountOfCollectables++;
				AmountOfMarshmallows++;
				if (pieceForCoordinates.collectableType == eCollectableTypes.MarshmallowPink)
				{
					AmountOfPinkMarshmallows++;
				}
				if (pieceForCoordinates.collectableType == eCollectableTypes.MarshmallowWhite)
				{
					AmountOfWhiteMarshmallows++;
				}
				marshmallows.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isSwappingHazard)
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
				swappingHazards.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isExplodingHazard)
			{
				AmountOfExplodingHazards++;
				explodingHazards.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isBreakingHazard)
			{
				AmountOfBreakingHazards++;
				breakingHazards.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isOysterPearlHazard)
			{
				AmountOfOysterPearls++;
				oysterPearls.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isTurtleHazard)
			{
				AmountOfTurtleHazards++;
				turtleHazards.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isSpawningHazard)
			{
				AmountOfSpawningHazards++;
				spawningHazards.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isColorChangingHazard)
			{
				AmountOfColorChangingHazards++;
				colorChangingHazards.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isTowerHazard)
			{
				AmountOfTowerHazards++;
				towerHazards.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isSpreadingHazard)
			{
				AmountOfSpreadingHazards++;
				spreadingHazards.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isSpreadingHazardGenerator)
			{
				AmountOfSpreadingHazardGenerators++;
				spreadingHazardGenerators.Add(pieceForCoordinates);
			}
			else if (pieceForCoordinates.isColorSpawningHazard)
			{
				AmountOfColorSpawningHazards++;
				colorSpawningHazards.Add(pieceForCoordinates);
			}
			else
			{
				AmountOfBasicPieces++;
				basicPieces.Add(pieceForCoordinates);
			}
		}
	}

	public bool IsPieceBlocked(PieceObject p)
	{
		if (p == null)
		{
			return false;
		}
		GridPosition gridCoords = p.GridCoords;
		Cell cellForCoordinates = GetCellForCoordinates(gridCoords.x, gridCoords.y);
		if (cellForCoordinates.IsBlocked())
		{
			return true;
		}
		return false;
	}

	public bool IsPieceMoveable(PieceObject p)
	{
		if (p == null || p.isTowerHazard)
		{
			return false;
		}
		return !IsPieceBlocked(p);
	}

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

	private void UpdateSpreadingHazardGenerators()
	{
		List<PieceObject> list = new List<PieceObject>();
		foreach (PieceObject spreadingHazardGenerator in spreadingHazardGenerators)
		{
			List<PieceObject> list2 = new List<PieceObject>();
			spreadingHazardGenerator.AddSpreadOptions(ref list2);
			foreach (PieceObject item in list2)
			{
				item.linkedSpreadGenerator = spreadingHazardGenerator;
			}
			list.AddRange(list2);
		}
		if (list.Count > 0)
		{
			PieceObject pieceObject = list[UnityEngine.Random.Range(0, list.Count)];
			pieceObject.ConvertToSpreadingHazard(false);
			ParticleSystem particleSystem = UnityEngine.Object.Instantiate(TorriRo.Singleton<ParticleManager>.Instance.pieceEffects.gooExplosion);
			particleSystem.transform.parent = pieceObject.linkedSpreadGenerator.transform;
			particleSystem.transform.localPosition = new Vector3(0f, 0f, -3f);
		}
	}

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
		Cell cellForCoordinates = GetCellForCoordinates(p.GridCoords.x, p.GridCoords.y);
		cellForCoordinates.RemoveRearHazardLayer();
	}

	public bool CheckFrontHazard(PieceObject p)
	{
		Cell cellForCoordinates = GetCellForCoordinates(p.GridCoords.x, p.GridCoords.y);
		return cellForCoordinates.RemoveFrontHazardLayer();
	}

	public bool HasFrontHazard(PieceObject p)
	{
		Cell cellForCoordinates = GetCellForCoordinates(p.GridCoords.x, p.GridCoords.y);
		return cellForCoordinates.AmountOfFrontHazard() > 0;
	}

	private MenuLevelHud GetMenu()
	{
		if ((bool)MenuManager.Instance)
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
			int num = (int)type;
			eCollectableTypes typeToCollect = (eCollectableTypes)(8 + num);
			levelHud.CollectPieceType(typeToCollect);
		}
	}

	public HashSet<eCollectableTypes> GetCollectablesNotYetCollected()
	{
		eCollectableTypes[] itemTypes = winConditions.Collection.ItemTypes;
		HashSet<eCollectableTypes> hashSet = new HashSet<eCollectableTypes>(itemTypes);
		hashSet.Remove(eCollectableTypes.None);
		MenuLevelHud menu = GetMenu();
		if (menu != null)
		{
			UpdateAllPieceCounts();
			for (int i = 0; i < itemTypes.Length; i++)
			{
				int amountOfCollectable = menu.GetAmountOfCollectable(itemTypes[i]);
				int num = 0;
				switch (itemTypes[i])
				{
				case eCollectableTypes.BottomCollectable1:
					num = Singleton<GridManager>.Instance.AmountOfBottomCollectable1;
					break;
				case eCollectableTypes.BottomCollectable2:
					num = Singleton<GridManager>.Instance.AmountOfBottomCollectable2;
					break;
				case eCollectableTypes.BottomCollectable3:
					num = Singleton<GridManager>.Instance.AmountOfBottomCollectable3;
					break;
				case eCollectableTypes.BottomCollectable4:
					num = Singleton<GridManager>.Instance.AmountOfBottomCollectable4;
					break;
				case eCollectableTypes.MarshmallowPink:
					num = Singleton<GridManager>.Instance.AmountOfPinkMarshmallows;
					break;
				case eCollectableTypes.MarshmallowWhite:
					num = Singleton<GridManager>.Instance.AmountOfWhiteMarshmallows;
					break;
				case eCollectableTypes.SwappingHazard:
					num = Singleton<GridManager>.Instance.AmountOfSwappingHazards;
					break;
				}
				if (amountOfCollectable == 0 || num >= amountOfCollectable)
				{
					hashSet.Remove(itemTypes[i]);
				}
			}
		}
		if (hashSet.Count == 0)
		{
			return new HashSet<eCollectableTypes> { eCollectableTypes.None };
		}
		return hashSet;
	}

	public eCollectableTypes GetRandomCollectableType()
	{
		HashSet<eCollectableTypes> collectablesNotYetCollected = GetCollectablesNotYetCollected();
		return collectablesNotYetCollected.ToArray()[UnityEngine.Random.Range(0, collectablesNotYetCollected.Count)];
	}

	public string GetRandomBadChestContent()
	{
		List<string> list = new List<string>();
		if (winConditions.Options.chestsContainCrabs)
		{
			list.Add("Crab");
		}
		if (winConditions.Options.chestsContainCoconuts)
		{
			list.Add("Coconut");
		}
		if (winConditions.Options.chestsContainGoo)
		{
			list.Add("Goo");
		}
		if (winConditions.Options.chestsContainOysters)
		{
			list.Add("Oyster");
		}
		if (winConditions.Options.chestsContainTiki)
		{
			list.Add("Tiki");
		}
		if (winConditions.Options.chestsMineStartNumber > 0)
		{
			list.Add("Mine");
		}
		if (winConditions.Options.chestsStoneMaxStack > 0)
		{
			list.Add("Stone");
		}
		if (list.Count == 0)
		{
			AVDebug.LogError("No bad chest contents");
			return null;
		}
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public int GetMineStartCount()
	{
		return winConditions.Options.chestsMineStartNumber;
	}

	public int GetMaxStoneHeight()
	{
		return winConditions.Options.chestsStoneMaxStack;
	}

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
		yield return new WaitForSeconds(hintDelay + 0.1f);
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
