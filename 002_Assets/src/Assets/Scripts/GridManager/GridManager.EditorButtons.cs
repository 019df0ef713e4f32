/*
 * Connects the level editor's HUD buttons to GridManager's editor state, then moves win-condition
 * values between that state and the HUD labels in both directions. CreateLevelEditorButtons
 * subscribes one closure per button, once per GridManager. Most numeric fields are edited by the
 * TextEdit/UnSelectTextMesh pair, which picks one label as the active input and then reformats it
 * when it is released. ApplyWinConditionsToEditorButtons writes the stored conditions into the
 * labels. GatherWinConditionData parses the labels back into winConditions, and the save button
 * runs it just before saving.
 */
using UnityEngine;
using ScoreAnimation;
using TorriRo;
using System.Linq;
using System;
using System.Globalization;
public partial class GridManager : Singleton<GridManager> {

    /// <summary>
    /// Subscribes every editor button handler and caches the HUD labels; when no HUD is passed it
    /// instantiates the LevelEditorHud prefab from Resources at the world origin.
    /// </summary>
    public void CreateLevelEditorButtons(GameObject editorHUD = null)
    {
        // The guard matters because every handler below is added with +=. A second run would
        // subscribe each closure again, and one click would then fire twice, for example stepping
        // the game mode or a collection slot by two.
        if(buttonsCreated) {
            return;
        }

        // The flag is raised before the HUD is loaded or searched, so a later call returns at once
        // even if this one throws part way through.
        buttonsCreated = true;
        if(editorHUD == null)
        {
            var hud = Resources.Load<GameObject>("Prefabs/Editor/LevelEditorHud");
            hud = Instantiate(hud);
            hud.transform.position = Vector3.zero;
            editorHUD = hud;
        }

        // All later wiring goes through this component, which is taken from the root of the HUD
        // object. A HUD passed in by the caller must carry LevelEditorButtons on that same object.
        editorButtons = editorHUD.GetComponent<LevelEditorButtons>();

        editorButtons.mainInterface.CloseButton.UIItem.OnClick += () => 
        {
            LevelEditorManager.Instance.levelEditorEnabled = false;
        };

        editorButtons.mainInterface.LoadLevelButton.UIItem.OnClick += () => 
        {
            // Loads through StartWithLevel with index 0 and a null second argument. The next
            // button instead goes through LoadAndPlayLevel with true and 0.
            StartWithLevel(0, null);
        };

        editorButtons.mainInterface.LoadLevelColoursButton.UIItem.OnClick += () => 
        {
            LoadAndPlayLevel(true, 0);
        };

        editorButtons.mainInterface.SaveLevelButton.UIItem.OnClick += () => 
        {
            // Labels are parsed into winConditions first so the save writes what the editor shows.
            // If any label fails to parse, the exception stops the handler before GridSaving runs.
            GatherWinConditionData();
            // A save happens only when the grid has at least one cell; with an empty cellArray the
            // click still gathers the data but writes nothing.
            if(cellArray.Count > 0)
            {
                GridSaving.SaveLevel(gridWidth, gridHeight, spawnerArray, cellArray, pieceArray, winConditions, numberOfColorsEnabled, fixedColors);
            }
        };

        editorButtons.mainInterface.CreateGridButton.UIItem.OnClick += () => 
        {
            // The create and clear buttons only raise a flag; the click itself does not build or
            // empty the grid.
            createGrid = true;
        };

        editorButtons.mainInterface.ClearGridButton.UIItem.OnClick += () => 
        {
            clearGrid = true;
        };

        editorButtons.mainInterface.ToggleCellEditButton.UIItem.OnClick += () => 
        {
            SetGridCellsEditable(!GridCellsEditable);
        };
        
        // The width and height labels are cached in fields and filled once here. The four size
        // handlers below change only gridWidth and gridHeight.
        widthText = editorButtons.mainInterface.GridWidthLabel;
        widthText.text = gridWidth.ToString();
        heightText = editorButtons.mainInterface.GridHeightLabel;
        heightText.text = gridHeight.ToString();

        editorButtons.mainInterface.DecreaseGridWidthBtn.UIItem.OnClick += () => 
        {
            // Width and height never go below 1 through these buttons. The increase buttons have
            // no upper bound.
            if(gridWidth > 1) {
                gridWidth--;
            }
        };
        editorButtons.mainInterface.DecreaseGridHeightBtn.UIItem.OnClick += () => 
        {
            if(gridHeight > 1) {
                gridHeight--;
            }
        };
        editorButtons.mainInterface.IncreaseGridWidthBtn.UIItem.OnClick += () => 
        {
            gridWidth++;
        };
        editorButtons.mainInterface.IncreaseGridHeightBtn.UIItem.OnClick += () => 
        {
            gridHeight++;
        };
        editorButtons.mainInterface.GameModeButton.UIItem.OnClick += () => 
        {
            // The mode advances one enum step per click. The label and the target-menu choice
            // below use the incremented value, and the wrap back to None happens only afterwards.
            SelectedGameMode++;
            editorButtons.mainInterface.GameModeText.text = SelectedGameMode.ToString();

            // Every target sub-menu is hidden first so that at most one of the Collection, TugOWar
            // or Limbo panels is visible.
            DisableAllTargetMenus();
            if(SelectedGameMode == eGameModes.Collection)
            {
                editorButtons.mainInterface.TargetCollectionObj.SetActive(true);
            }
            else if(SelectedGameMode == eGameModes.TugOWar)
            {
                editorButtons.mainInterface.TargetTugOWarObj.SetActive(true);
            }
            else if(SelectedGameMode == eGameModes.Limbo)
            {
                editorButtons.mainInterface.TargetLimboObj.SetActive(true);
            }

            // Enum values of 4 or more return to None, so repeated clicks cycle through the modes.
            // winConditions and ApplyGameModeToHud get the value after this wrap.
            if(((int)SelectedGameMode) >= 4)
            {
                SelectedGameMode = eGameModes.None;
            }
            winConditions.GameMode = SelectedGameMode;

            ApplyGameModeToHud(SelectedGameMode);
        };

        editorButtons.mainInterface.FixedColorsButton.UIItem.OnClick += () => 
        {
            CheckBox(ref fixedColors, editorButtons.mainInterface.FixedColorsTick);
        };

        //OPTION PAGES
        editorButtons.options.NextButton.UIItem.OnClick += () => 
        {
            // This counter has no upper bound here; ShowOptionsPage reduces it modulo the page
            // count.
            currentOptionsPage++;
            ShowOptionsPage();
        };
        editorButtons.options.PreviousButton.UIItem.OnClick += () => 
        {
            currentOptionsPage--;
            // Clamping at 0 keeps the value non-negative, so the modulo in ShowOptionsPage never
            // yields a negative index.
            if(currentOptionsPage < 0) {
                currentOptionsPage = 0;
            }
            ShowOptionsPage();
        };
        editorButtons.options.EndConditionButton.UIItem.OnClick += () => 
        {
            // Moves becomes Timed and any other value becomes Moves. The two panels are then shown
            // or hidden to match the new value.
            SelectedEndCondition = SelectedEndCondition == eGameEndCondition.Moves ? eGameEndCondition.Timed : eGameEndCondition.Moves;
            editorButtons.mainInterface.MovesObj.SetActive(SelectedEndCondition == eGameEndCondition.Moves);
            editorButtons.mainInterface.TimedObj.SetActive(SelectedEndCondition == eGameEndCondition.Timed);
        };
        // Each TextEdit call builds its own closure bound to one label, so each button selects or
        // releases only its own label.
        editorButtons.options.MovesAmountButton.UIItem.OnClick += TextEdit(editorButtons.options.MovesAmountLabel);
        editorButtons.options.TimedAmountButton.UIItem.OnClick += TextEdit(editorButtons.options.TimedAmountLabel);
        editorButtons.options.ColorsButton.UIItem.OnClick += () => 
        {
            // The label text must parse as an int, or int.Parse throws. Taking the modulo and
            // adding one keeps the count between 1 and MaxColors: a label equal to MaxColors wraps
            // to 1, and with MaxColors above 3 a label of 3 becomes 4.
            var colorNumber = int.Parse(editorButtons.options.ColorsLabel.text);
            colorNumber = colorNumber % GameConstants.Grid.MaxColors;
            colorNumber++;
            editorButtons.options.ColorsLabel.text = colorNumber.ToString();
            // The click changes only the label and numberOfColorsEnabled; winConditions is left as
            // it is.
            numberOfColorsEnabled = colorNumber;
        };
        editorButtons.options.MinesChanceButton.UIItem.OnClick += TextEdit(editorButtons.options.MinesChanceLabel);
        editorButtons.options.MaxMinesButton.UIItem.OnClick += TextEdit(editorButtons.options.MaxMinesLabel);
        editorButtons.options.MinesStartButton.UIItem.OnClick += TextEdit(editorButtons.options.MinesStartLabel);
        editorButtons.options.Plus5ChanceButton.UIItem.OnClick += TextEdit(editorButtons.options.Plus5ChanceLabel);
        editorButtons.options.Plus5TimeButton.UIItem.OnClick += TextEdit(editorButtons.options.Plus5TimeLabel);
        editorButtons.options.MaxCrabsButton.UIItem.OnClick += TextEdit(editorButtons.options.MaxCrabsLabel);
        editorButtons.options.CrabsChanceButton.UIItem.OnClick += TextEdit(editorButtons.options.CrabsChanceLabel);
        editorButtons.options.MaxCoconutsButton.UIItem.OnClick += TextEdit(editorButtons.options.MaxCoconutsLabel);
        editorButtons.options.CoconutsChanceButton.UIItem.OnClick += TextEdit(editorButtons.options.CoconutsChanceLabel);
        editorButtons.options.ChestsMaxButton.UIItem.OnClick += TextEdit(editorButtons.options.ChestsMaxLabel);
        editorButtons.options.ChestsChanceButton.UIItem.OnClick += TextEdit(editorButtons.options.ChestsChanceLabel);
        editorButtons.options.MaxPearlsButton.UIItem.OnClick += TextEdit(editorButtons.options.MaxPearlsLabel);
        editorButtons.options.PearlsChanceButton.UIItem.OnClick += TextEdit(editorButtons.options.PearlsChanceLabel);
        editorButtons.options.MaxTikiButton.UIItem.OnClick += TextEdit(editorButtons.options.MaxTikiLabel);
        editorButtons.options.TikiChanceButton.UIItem.OnClick += TextEdit(editorButtons.options.TikiChanceLabel);
        editorButtons.options.MaxOysterButton.UIItem.OnClick += TextEdit(editorButtons.options.MaxOysterLabel);
        editorButtons.options.OysterChanceButton.UIItem.OnClick += TextEdit(editorButtons.options.OysterChanceLabel);
        editorButtons.options.MaxTurtleButton.UIItem.OnClick += TextEdit(editorButtons.options.MaxTurtleLabel);
        editorButtons.options.TurtleChanceButton.UIItem.OnClick += TextEdit(editorButtons.options.TurtleChanceLabel);
        editorButtons.options.ChestsGoodButton.UIItem.OnClick += () => 
        {
            // Each chest checkbox flips a bool inside winConditions.Options in place through ref
            // and shows or hides its tick to match.
            CheckBox(ref winConditions.Options.goodChests, editorButtons.options.ChestsGoodTick);
        };
        editorButtons.options.ChestsBadButton.UIItem.OnClick += () => 
        {
            CheckBox(ref winConditions.Options.badChests, editorButtons.options.ChestsBadTick);
        };
        editorButtons.options.ChestsMysteryButton.UIItem.OnClick += () => 
        {
            CheckBox(ref winConditions.Options.mysteryChests, editorButtons.options.ChestsMysteryTick);
        };
        editorButtons.options.ChestCrabButton.UIItem.OnClick += () => 
        {
            CheckBox(ref winConditions.Options.chestsContainCrabs, editorButtons.options.ChestCrabTick);
        };
        editorButtons.options.ChestCoconutButton.UIItem.OnClick += () => 
        {
            CheckBox(ref winConditions.Options.chestsContainCoconuts, editorButtons.options.ChestCoconutTick);
        };
        editorButtons.options.ChestGooButton.UIItem.OnClick += () => 
        {
            CheckBox(ref winConditions.Options.chestsContainGoo, editorButtons.options.ChestGooTick);
        };
        editorButtons.options.ChestOysterButton.UIItem.OnClick += () => 
        {
            CheckBox(ref winConditions.Options.chestsContainOysters, editorButtons.options.ChestOysterTick);
        };
        editorButtons.options.ChestTikiButton.UIItem.OnClick += () => 
        {
            CheckBox(ref winConditions.Options.chestsContainTiki, editorButtons.options.ChestTikiTick);
        };
        // The chest mine and stone fields are plain numeric labels like the spawn limits above,
        // not checkboxes.
        editorButtons.options.ChestMineButton.UIItem.OnClick += TextEdit(editorButtons.options.ChestMineLabel);
        editorButtons.options.ChestStoneButton.UIItem.OnClick += TextEdit(editorButtons.options.ChestStoneLabel);

        //TARGET PAGES
        editorButtons.targetScores.TargetButtonOne.UIItem.OnClick += TextEdit(editorButtons.targetScores.TargetLabelOne, UpdateScoreBarInfo);
        // The score target labels pass UpdateScoreBarInfo as their release callback.
        // UnSelectTextMesh runs it after the label has been reformatted, so it sees the final
        // text.
        editorButtons.targetScores.TargetButtonTwo.UIItem.OnClick += TextEdit(editorButtons.targetScores.TargetLabelTwo, UpdateScoreBarInfo);
        editorButtons.targetScores.TargetButtonThree.UIItem.OnClick += TextEdit(editorButtons.targetScores.TargetLabelThree, UpdateScoreBarInfo);
        editorButtons.targetScores.MaxTargetButton.UIItem.OnClick += TextEdit(editorButtons.targetScores.MaxTargetLabel, UpdateScoreBarInfo);

        // The four collection slots map to indices 0 to 3 of ItemTypes, each with its own preview
        // sprite.
        editorButtons.targetCollection.CollectTypeOne.UIItem.OnClick += Collection(0, editorButtons.targetCollection.CollectTypeSprOne);
        editorButtons.targetCollection.CollectTypeTwo.UIItem.OnClick += Collection(1, editorButtons.targetCollection.CollectTypeSprTwo);
        editorButtons.targetCollection.CollectTypeThree.UIItem.OnClick += Collection(2, editorButtons.targetCollection.CollectTypeSprThree);
        editorButtons.targetCollection.CollectTypeFour.UIItem.OnClick += Collection(3, editorButtons.targetCollection.CollectTypeSprFour);
        editorButtons.targetCollection.CollectAmountBtnOne.UIItem.OnClick += TextEdit(editorButtons.targetCollection.CollectAmountOne);
        editorButtons.targetCollection.CollectAmountBtnTwo.UIItem.OnClick += TextEdit(editorButtons.targetCollection.CollectAmountTwo);
        editorButtons.targetCollection.CollectAmountBtnThree.UIItem.OnClick += TextEdit(editorButtons.targetCollection.CollectAmountThree);
        editorButtons.targetCollection.CollectAmountBtnFour.UIItem.OnClick += TextEdit(editorButtons.targetCollection.CollectAmountFour);
        editorButtons.targetCollection.maxButton.UIItem.OnClick += TextEdit(editorButtons.targetCollection.maxCollectablesLabel);
        editorButtons.targetCollection.chanceButton.UIItem.OnClick += TextEdit(editorButtons.targetCollection.chanceLabel);

        // TugOWar rates pass true for excludeFormatOnText, so UnSelectTextMesh leaves their text
        // unformatted when released.
        editorButtons.tugOWarConditions.declineRateButton.UIItem.OnClick += TextEdit(editorButtons.tugOWarConditions.declineRateLabel, null, true);
        editorButtons.tugOWarConditions.matchBoostButton.UIItem.OnClick += TextEdit(editorButtons.tugOWarConditions.matchBoostLabel, null, true);

        editorButtons.limboConditions.LessHeightButton.UIItem.OnClick += () => 
        {
            // LimboBarRow stays between 1 and gridHeight - 1; with gridHeight 8 the allowed rows
            // are 1 to 7. The sprite is refreshed even when the row is already at a limit.
            if(winConditions.Limbo.LimboBarRow > 1)
            {
                winConditions.Limbo.LimboBarRow--;
            }
            SetLimboBarSprite();
        };
        editorButtons.limboConditions.MoreHeightButton.UIItem.OnClick += () => 
        {
            if(winConditions.Limbo.LimboBarRow < gridHeight - 1)
            {
                winConditions.Limbo.LimboBarRow++;
            }
            SetLimboBarSprite();
        };

        editorButtons.options.AllSandButton.UIItem.OnClick += () => 
        {
            CheckBox(ref winConditions.Options.RequiresAllSandRemoved, editorButtons.options.AllSandTick);
        };

        editorButtons.options.AllCampFiresButton.UIItem.OnClick += () => 
        {
            CheckBox(ref winConditions.Options.RequiresAllCampFiresLit, editorButtons.options.AllCampFiresTick);
        };
    }

    #region UI Actions

    /// <summary>
    /// Makes a click handler that edits targetLabel in two steps. The first click, made while no
    /// label is active, selects this label, tints it yellow-orange and records the callback and the
    /// formatting flag. The next click on any TextEdit button releases whichever label is active
    /// through UnSelectTextMesh, without selecting a new one. A click on a second label while the
    /// first is active therefore only commits the first.
    /// </summary>
    System.Action TextEdit(tk2dTextMesh targetLabel, System.Action unselectMeshAction = null, bool excludeFormatOnText = false)
    {
        return () => {
            if(InputMesh == null) {
                excludeFormatOnActiveText = excludeFormatOnText;
                InputMesh = targetLabel;
                InputMesh.color = new Color(1f, 0.8f, 0f);
                // Raised on every selection so the input code that reads this flag can tell a
                // fresh selection from further typing into the same label.
                resetStringOnNextInput = true;
                // A null callback leaves UnselectMeshAction as it is. UnSelectTextMesh clears it
                // after each release, so a stale callback is not carried over.
                if(unselectMeshAction != null) {
                    UnselectMeshAction = unselectMeshAction;
                }
            }
            else
            {
                UnSelectTextMesh();
            }
        };
    }

    /// <summary>
    /// Makes a click handler that moves one collection slot to the next collectable type. The
    /// slot's value is incremented in place before the sprite is set.
    /// </summary>
    System.Action Collection(int identifier, tk2dSprite targetSprite)
    {
        return () => {
            SetCollectionTypeSprite(targetSprite, ++winConditions.Collection.ItemTypes[identifier]);
            var itemTypeValue = (int)winConditions.Collection.ItemTypes[identifier];
            // Once the type reaches eCollectableTypes.Max the slot goes back to None and its
            // preview is hidden. SetCollectionTypeSprite has no case for Max, so it leaves the old
            // sprite active until this line hides it.
            if(itemTypeValue >= (int)eCollectableTypes.Max) {
                winConditions.Collection.ItemTypes[identifier] = eCollectableTypes.None;
                targetSprite.gameObject.SetActive(false);
            }
        };
    }

    /// <summary>
    /// Flips the referenced bool in place and sets the tick object's visibility to the new value,
    /// so the flag and the tick stay in step.
    /// </summary>
    void CheckBox(ref bool boolToSwap, GameObject checkmark)
    {
        boolToSwap = !boolToSwap;
        checkmark.SetActive(boolToSwap);
    }

    /// <summary>
    /// Shows only the page at currentOptionsPage, after reducing it modulo the page count. With
    /// three pages, a value of 3 becomes 0. An empty pages array makes the modulo throw
    /// DivideByZeroException.
    /// </summary>
    void ShowOptionsPage()
    {
        currentOptionsPage %= editorButtons.options.pages.Length;
        foreach(var page in editorButtons.options.pages) {
            page.SetActive(false);
        }
        editorButtons.options.pages[currentOptionsPage].SetActive(true);

        // Both arrows are shown first and then hidden at the ends: Previous on page 0 and Next on
        // the last page. With a single page both are hidden.
        editorButtons.options.PreviousButton.gameObject.SetActive(true);
        editorButtons.options.NextButton.gameObject.SetActive(true);
        if(currentOptionsPage == 0) {
            editorButtons.options.PreviousButton.gameObject.SetActive(false);
        }
        if(currentOptionsPage == (editorButtons.options.pages.Length-1)) {
            editorButtons.options.NextButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Writes the stored level settings into the editor HUD. Only EndCondition and GameMode come
    /// from the conditions argument; every other value is read from the winConditions field, and
    /// fixedCols drives only the fixed-colours tick.
    /// </summary>
    void ApplyWinConditionsToEditorButtons(WinConditions conditions, bool fixedCols)
    {
        // A clone is needed because InvariantCulture's NumberFormatInfo is read-only. With ',' as
        // the group separator, "#,0" prints 12500 as "12,500".
        NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        nfi.NumberGroupSeparator = ",";
        editorButtons.mainInterface.GridWidthLabel.text = gridWidth.ToString();
        editorButtons.mainInterface.GridHeightLabel.text = gridHeight.ToString();
        editorButtons.options.ColorsLabel.text = numberOfColorsEnabled.ToString();

        editorButtons.mainInterface.FixedColorsTick.SetActive(fixedCols);

        //TARGET PAGES
        editorButtons.targetScores.TargetLabelOne.text = winConditions.TargetScores.OneStar.ToString("#,0", nfi);
        editorButtons.targetScores.TargetLabelTwo.text = winConditions.TargetScores.TwoStars.ToString("#,0", nfi);
        editorButtons.targetScores.TargetLabelThree.text = winConditions.TargetScores.ThreeStars.ToString("#,0", nfi);
        editorButtons.targetScores.MaxTargetLabel.text = winConditions.TargetScores.ScoreBarLimit.ToString("#,0", nfi);

        ApplyGameModeToHud(winConditions.GameMode);

        editorButtons.options.AllSandTick.SetActive(winConditions.Options.RequiresAllSandRemoved);
        editorButtons.options.AllCampFiresTick.SetActive(winConditions.Options.RequiresAllCampFiresLit);

        editorButtons.options.MaxMinesLabel.text = winConditions.Options.maxMines.ToString("#,0", nfi);
        // Chance values are printed with the invariant culture so the decimal point is always '.',
        // which is what float.Parse with InvariantCulture in GatherWinConditionData expects.
        editorButtons.options.MinesChanceLabel.text = winConditions.Options.mineChance.ToString(CultureInfo.InvariantCulture);
        editorButtons.options.MinesStartLabel.text = winConditions.Options.mineStart.ToString("#,0", nfi);
        editorButtons.options.Plus5TimeLabel.text = winConditions.Options.plus5TimeBoundary.ToString("#,0", nfi);
        editorButtons.options.Plus5ChanceLabel.text = winConditions.Options.plus5Chance.ToString(CultureInfo.InvariantCulture);
        editorButtons.options.MaxCrabsLabel.text = winConditions.Options.maxCrabs.ToString("#,0", nfi);
        editorButtons.options.CrabsChanceLabel.text = winConditions.Options.crabsChance.ToString(CultureInfo.InvariantCulture);
        editorButtons.options.MaxCoconutsLabel.text = winConditions.Options.maxCoconuts.ToString("#,0", nfi);
        editorButtons.options.CoconutsChanceLabel.text = winConditions.Options.coconutsChance.ToString(CultureInfo.InvariantCulture);
        editorButtons.options.ChestsMaxLabel.text = winConditions.Options.maxChests.ToString("#,0", nfi);
        editorButtons.options.ChestsChanceLabel.text = winConditions.Options.chestsChance.ToString(CultureInfo.InvariantCulture);
        editorButtons.options.MaxPearlsLabel.text = winConditions.Options.maxPearls.ToString("#,0", nfi);
        editorButtons.options.PearlsChanceLabel.text = winConditions.Options.pearlsChance.ToString(CultureInfo.InvariantCulture);
        editorButtons.options.MaxTikiLabel.text = winConditions.Options.maxTiki.ToString("#,0", nfi);
        editorButtons.options.TikiChanceLabel.text = winConditions.Options.tikiChance.ToString(CultureInfo.InvariantCulture);
        editorButtons.options.MaxOysterLabel.text = winConditions.Options.maxOyster.ToString("#,0", nfi);
        editorButtons.options.OysterChanceLabel.text = winConditions.Options.oysterChance.ToString(CultureInfo.InvariantCulture);
        editorButtons.options.MaxTurtleLabel.text = winConditions.Options.maxTurtle.ToString("#,0", nfi);
        editorButtons.options.TurtleChanceLabel.text = winConditions.Options.turtleChance.ToString(CultureInfo.InvariantCulture);
        editorButtons.options.ChestsGoodTick.SetActive(winConditions.Options.goodChests);
        editorButtons.options.ChestsBadTick.SetActive(winConditions.Options.badChests);
        editorButtons.options.ChestsMysteryTick.SetActive(winConditions.Options.mysteryChests);
        editorButtons.options.ChestCrabTick.SetActive(winConditions.Options.chestsContainCrabs);
        editorButtons.options.ChestCoconutTick.SetActive(winConditions.Options.chestsContainCoconuts);
        editorButtons.options.ChestGooTick.SetActive(winConditions.Options.chestsContainGoo);
        editorButtons.options.ChestOysterTick.SetActive(winConditions.Options.chestsContainOysters);
        editorButtons.options.ChestTikiTick.SetActive(winConditions.Options.chestsContainTiki);
        editorButtons.options.ChestMineLabel.text = winConditions.Options.chestsMineStartNumber.ToString("#,0", nfi);
        // The stone stack count is printed without grouping, unlike its neighbours.
        // GatherWinConditionData still reads it with AllowThousands.
        editorButtons.options.ChestStoneLabel.text = winConditions.Options.chestsStoneMaxStack.ToString();

        // Copying these into the selection fields makes the next GatherWinConditionData store the
        // same end condition and mode that were loaded.
        SelectedEndCondition = conditions.EndCondition;
        SelectedGameMode = conditions.GameMode;

        //END PAGES
        if(SelectedEndCondition == eGameEndCondition.Moves)
        {
            editorButtons.mainInterface.MovesObj.SetActive(true);
            editorButtons.mainInterface.TimedObj.SetActive(false);
            editorButtons.options.MovesAmountLabel.text = winConditions.Moves.NumberOfMoves.ToString("#,0", nfi);
        }
        else if(SelectedEndCondition == eGameEndCondition.Timed)
        {
            editorButtons.mainInterface.MovesObj.SetActive(false);
            editorButtons.mainInterface.TimedObj.SetActive(true);
            editorButtons.options.TimedAmountLabel.text = winConditions.Timed.TimeAvailable.ToString("#,0", nfi);
        }

        // The mode-specific labels are filled only for the loaded mode. The other panels keep
        // their earlier text, and Limbo only refreshes its bar sprite.
        if(SelectedGameMode == eGameModes.Collection)
        {
            SetCollectionTypeSprite(editorButtons.targetCollection.CollectTypeSprOne, winConditions.Collection.ItemTypes[0]);
            SetCollectionTypeSprite(editorButtons.targetCollection.CollectTypeSprTwo, winConditions.Collection.ItemTypes[1]);
            SetCollectionTypeSprite(editorButtons.targetCollection.CollectTypeSprThree, winConditions.Collection.ItemTypes[2]);
            SetCollectionTypeSprite(editorButtons.targetCollection.CollectTypeSprFour, winConditions.Collection.ItemTypes[3]);
            editorButtons.targetCollection.CollectAmountOne.text = winConditions.Collection.ItemsRequired[0].ToString("#,0", nfi);
            editorButtons.targetCollection.CollectAmountTwo.text = winConditions.Collection.ItemsRequired[1].ToString("#,0", nfi);
            editorButtons.targetCollection.CollectAmountThree.text = winConditions.Collection.ItemsRequired[2].ToString("#,0", nfi);
            editorButtons.targetCollection.CollectAmountFour.text = winConditions.Collection.ItemsRequired[3].ToString("#,0", nfi);

            editorButtons.targetCollection.chanceLabel.text = winConditions.Collection.chanceToSpawn.ToString(CultureInfo.InvariantCulture);
            editorButtons.targetCollection.maxCollectablesLabel.text = winConditions.Collection.maxCollectables.ToString();
        }
        else if(SelectedGameMode == eGameModes.TugOWar)
        {
            editorButtons.tugOWarConditions.declineRateLabel.text = winConditions.TugOWar.DeclineRatePerSecond.ToString(CultureInfo.InvariantCulture);
            editorButtons.tugOWarConditions.matchBoostLabel.text = winConditions.TugOWar.BoostPerMatch.ToString(CultureInfo.InvariantCulture);
        }
        else if(SelectedGameMode == eGameModes.Limbo)
        {
            SetLimboBarSprite();
        }
    }

    /// <summary>
    /// Reads the HUD back into winConditions. int fields use AllowThousands so grouped text like
    /// "12,500" gives 12500. Float fields use the invariant culture, so "0.25" gives 0.25. Any
    /// empty or non-numeric label throws FormatException and stops the gather at that field,
    /// leaving the earlier fields already written.
    /// </summary>
    void GatherWinConditionData()
    {
        winConditions.EndCondition = SelectedEndCondition;
        winConditions.GameMode = SelectedGameMode;

        //Targets
        {
            winConditions.TargetScores.OneStar = int.Parse(editorButtons.targetScores.TargetLabelOne.text, NumberStyles.AllowThousands);
            winConditions.TargetScores.TwoStars = int.Parse(editorButtons.targetScores.TargetLabelTwo.text, NumberStyles.AllowThousands);
            winConditions.TargetScores.ThreeStars = int.Parse(editorButtons.targetScores.TargetLabelThree.text, NumberStyles.AllowThousands);
            winConditions.TargetScores.ScoreBarLimit = int.Parse(editorButtons.targetScores.MaxTargetLabel.text, NumberStyles.AllowThousands);
        }
        {
            winConditions.Options.maxMines = int.Parse(editorButtons.options.MaxMinesLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.mineChance = float.Parse(editorButtons.options.MinesChanceLabel.text, CultureInfo.InvariantCulture);
            winConditions.Options.mineStart = int.Parse(editorButtons.options.MinesStartLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.plus5TimeBoundary = int.Parse(editorButtons.options.Plus5TimeLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.plus5Chance = float.Parse(editorButtons.options.Plus5ChanceLabel.text, CultureInfo.InvariantCulture);
            winConditions.Options.maxCrabs = int.Parse(editorButtons.options.MaxCrabsLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.crabsChance = float.Parse(editorButtons.options.CrabsChanceLabel.text, CultureInfo.InvariantCulture);
            winConditions.Options.maxCoconuts = int.Parse(editorButtons.options.MaxCoconutsLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.coconutsChance = float.Parse(editorButtons.options.CoconutsChanceLabel.text, CultureInfo.InvariantCulture);
            winConditions.Options.maxChests = int.Parse(editorButtons.options.ChestsMaxLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.chestsChance = float.Parse(editorButtons.options.ChestsChanceLabel.text, CultureInfo.InvariantCulture);
            winConditions.Options.chestsMineStartNumber = int.Parse(editorButtons.options.ChestMineLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.chestsStoneMaxStack = int.Parse(editorButtons.options.ChestStoneLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.maxPearls = int.Parse(editorButtons.options.MaxPearlsLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.pearlsChance = float.Parse(editorButtons.options.PearlsChanceLabel.text, CultureInfo.InvariantCulture);
            winConditions.Options.maxTiki = int.Parse(editorButtons.options.MaxTikiLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.tikiChance = float.Parse(editorButtons.options.TikiChanceLabel.text, CultureInfo.InvariantCulture);
            winConditions.Options.maxOyster = int.Parse(editorButtons.options.MaxOysterLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.oysterChance = float.Parse(editorButtons.options.OysterChanceLabel.text, CultureInfo.InvariantCulture);
            winConditions.Options.maxTurtle = int.Parse(editorButtons.options.MaxTurtleLabel.text, NumberStyles.AllowThousands);
            winConditions.Options.turtleChance = float.Parse(editorButtons.options.TurtleChanceLabel.text, CultureInfo.InvariantCulture);
        }

        // The star thresholds go to the score animator before the end-condition and mode fields
        // are parsed, so a later parse failure still leaves the new thresholds applied.
        ScoreManager.Instance.scoreAnimator.SetStarScores(winConditions.TargetScores.OneStar, winConditions.TargetScores.TwoStars,winConditions.TargetScores.ThreeStars, winConditions.TargetScores.ScoreBarLimit);

        //Ends
        if(SelectedEndCondition == eGameEndCondition.Moves)
        {
            // Only the move and time amounts also allow a leading sign, so "-1" is accepted here
            // but would throw in the target and option fields above.
            winConditions.Moves.NumberOfMoves = int.Parse(editorButtons.options.MovesAmountLabel.text, NumberStyles.AllowThousands | NumberStyles.AllowLeadingSign);
        }
        else if(SelectedEndCondition == eGameEndCondition.Timed)
        {
            winConditions.Timed.TimeAvailable = int.Parse(editorButtons.options.TimedAmountLabel.text, NumberStyles.AllowThousands | NumberStyles.AllowLeadingSign);
        }

        //Game Modes
        if(SelectedGameMode == eGameModes.Collection)
        {
            // Counts the slots that are not None, wherever they sit. For types [ShellRed, None,
            // ShellBlue, None] the count is 2.
            var typesFound = 0;
            for(int i=0; i<4; i++) {
                if(winConditions.Collection.ItemTypes[i] != eCollectableTypes.None) {
                    typesFound++;
                }
            }
            winConditions.Collection.UniqueItemsToCollect = typesFound;

            // Slot 0's amount is always parsed and throws if empty. Slots 1 to 3 are skipped when
            // empty, which keeps their previous ItemsRequired values.
            winConditions.Collection.ItemsRequired[0] = int.Parse(editorButtons.targetCollection.CollectAmountOne.text, NumberStyles.AllowThousands);
            if(!string.IsNullOrEmpty(editorButtons.targetCollection.CollectAmountTwo.text)) {
                winConditions.Collection.ItemsRequired[1] = int.Parse(editorButtons.targetCollection.CollectAmountTwo.text, NumberStyles.AllowThousands);
            }
            if(!string.IsNullOrEmpty(editorButtons.targetCollection.CollectAmountThree.text)) {
                winConditions.Collection.ItemsRequired[2] = int.Parse(editorButtons.targetCollection.CollectAmountThree.text, NumberStyles.AllowThousands);
            }
            if(!string.IsNullOrEmpty(editorButtons.targetCollection.CollectAmountFour.text)) {
                winConditions.Collection.ItemsRequired[3] = int.Parse(editorButtons.targetCollection.CollectAmountFour.text, NumberStyles.AllowThousands);
            }

            winConditions.Collection.maxCollectables = int.Parse(editorButtons.targetCollection.maxCollectablesLabel.text, NumberStyles.AllowThousands);
            winConditions.Collection.chanceToSpawn = float.Parse(editorButtons.targetCollection.chanceLabel.text, CultureInfo.InvariantCulture);
        }
        else if(SelectedGameMode == eGameModes.TugOWar)
        {
            winConditions.TugOWar.DeclineRatePerSecond = float.Parse(editorButtons.tugOWarConditions.declineRateLabel.text, CultureInfo.InvariantCulture);
            winConditions.TugOWar.BoostPerMatch = float.Parse(editorButtons.tugOWarConditions.matchBoostLabel.text, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Releases the active label: it restores white, normalizes the text, clears the selection
    /// state and then runs the one-shot callback. It needs InputMesh to be non-null; the TextEdit
    /// handlers call it only in that case.
    /// </summary>
    void UnSelectTextMesh()
    {
        InputMesh.color = new Color(1f,1f,1f);

        NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
        nfi.NumberGroupSeparator = ",";
        // Commas are removed first so typed or earlier grouped text parses as a plain number;
        // "12,500" becomes "12500".
        InputMesh.text = InputMesh.text.Replace(",", string.Empty);
        // A '.' marks the text as a float, which is re-printed in the invariant culture, so "1.50"
        // becomes "1.5". Text without a '.' is parsed as an int and regrouped, so "12500" becomes
        // "12,500". Both steps are skipped for empty text or when formatting was turned off for
        // this label.
        if(InputMesh.text.Contains("."))
        {
            if(InputMesh.text.Length > 0 && !excludeFormatOnActiveText)
            {
                InputMesh.text = float.Parse(InputMesh.text, nfi).ToString(nfi);
            }
        }
        else
        {
            if(InputMesh.text.Length > 0 && !excludeFormatOnActiveText)
            {
                InputMesh.text = int.Parse(InputMesh.text).ToString("#,0", nfi);
            }
        }

        // The selection is cleared before the callback runs, so the callback sees no active label
        // and a TextEdit click made from inside it would select a new one.
        InputMesh = null;
        excludeFormatOnActiveText = false;
        if(UnselectMeshAction != null) {
            UnselectMeshAction();
            UnselectMeshAction = null;
        }
    }

    /// <summary>
    /// Shows the sprite and sets the tk2d sprite name for the given collectable type. None hides
    /// the object instead. Types without a case, such as Max, keep the object visible with the
    /// sprite it already had.
    /// </summary>
    void SetCollectionTypeSprite(tk2dSprite sprite, eCollectableTypes type)
    {
        sprite.gameObject.SetActive(true);
        switch(type)
        {
        case eCollectableTypes.None :
            sprite.gameObject.SetActive(false);
            break;
        
        case eCollectableTypes.ShellRed :
            sprite.SetSprite("shell-red");
            break;

        case eCollectableTypes.ShellBlue :
            sprite.SetSprite("shell-blue");
            break;
            
        case eCollectableTypes.ShellGreen :
            sprite.SetSprite("shell-green");
            break;
            
        case eCollectableTypes.ShellYellow :
            sprite.SetSprite("shell-yellow");
            break;
            
        case eCollectableTypes.ShellOrange :
            sprite.SetSprite("shell-orange");
            break;

        case eCollectableTypes.ShellPurple :
            sprite.SetSprite("shell-purple");
            break;

        case eCollectableTypes.BottomCollectable1 :
            sprite.SetSprite("Icecream01");
            break;
            
        case eCollectableTypes.BottomCollectable2 :
            sprite.SetSprite("Icecream02");
            break;

        case eCollectableTypes.BottomCollectable3 :
            sprite.SetSprite("Icecream03");
            break;
            
        case eCollectableTypes.BottomCollectable4 :
            sprite.SetSprite("Icecream04");
            break;

        case eCollectableTypes.MarshmallowPink :
            sprite.SetSprite("MarshmallowPink");
            break;

        case eCollectableTypes.MarshmallowWhite :
            sprite.SetSprite("MarshmallowWhite");
            break;

        case eCollectableTypes.SwappingHazard :
            sprite.SetSprite("ui-crab");
            break;
        }
    }

    #endregion
}
