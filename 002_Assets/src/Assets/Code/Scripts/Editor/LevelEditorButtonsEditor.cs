/*
 * Holds inspector-assigned references to the level editor's labels, buttons, tick objects and
 * sprites, grouped by editor panel into nested serializable classes so that each group appears as
 * a foldout in the inspector. The class has no methods of its own. Any reaction to these buttons
 * and any label updates must therefore come from code that reads these public fields. A field left
 * unassigned in the inspector stays null until something reads it.
 */
using UnityEngine;

using TorriRo;
using System;

/// <summary>
/// Every field here is a public reference set in the inspector. Nothing in this class creates,
/// checks or updates them, so a missing assignment only surfaces when the reading code touches it.
/// </summary>
public class LevelEditorButtons : MonoBehaviour 
{

    /// <summary>
    /// Header attributes only label inspector sections and can be renamed freely. Renaming or
    /// retyping a field, by contrast, drops its serialized assignment in existing scenes and
    /// prefabs.
    /// </summary>
    [Header("Main Interface")]
    public MainInterface mainInterface;
    [Header("Scores")]
    public TargetScores targetScores;
    [Header("Game Options")]
    public Options options;
    [Header("Collectables")]
    public TargetCollection targetCollection;
    [Header("Tug Of War")]
    public TugOWarCondition tugOWarConditions;

    [Header("Limbo")]
    public LimboConditions limboConditions;


    /// <summary>
    /// Serializable lets Unity store these fields inline in the owning component. Without the
    /// attribute, the mainInterface field would not be shown or saved.
    /// </summary>
    [Serializable]
    public class MainInterface
    {
        /// <summary>
        /// Width and height each pair a text label with increase and decrease buttons, so the value
        /// shown and the buttons that change it are wired as separate references.
        /// </summary>
        [Header("Grid Width")]
        public tk2dTextMesh GridWidthLabel;
        public AVtk2dButton IncreaseGridWidthBtn;
        public AVtk2dButton DecreaseGridWidthBtn;
        [Header("Grid Height")]
        public tk2dTextMesh GridHeightLabel;
        public AVtk2dButton IncreaseGridHeightBtn;
        public AVtk2dButton DecreaseGridHeightBtn;
        [Header("Editing")]
        public AVtk2dButton ClearGridButton;
        public AVtk2dButton CreateGridButton;
        public AVtk2dButton ToggleCellEditButton;
        [Header("Saving and Loading")]
        public AVtk2dButton LoadLevelButton;
        public AVtk2dButton LoadLevelColoursButton;
        public AVtk2dButton SaveLevelButton;
        [Header("Colours")]
        public GameObject FixedColorsTick;
        public AVtk2dButton FixedColorsButton;
        [Header("Game Modes")]
        public tk2dTextMesh GameModeText;
        public AVtk2dButton GameModeButton;
        /// <summary>
        /// There is one container object for each game-mode panel: moves, timed, collection,
        /// treasure dig, tug of war and limbo. These are independent references, and nothing in
        /// this class limits how many of them are active at once.
        /// </summary>
        public GameObject MovesObj;
        public GameObject TimedObj;
        public GameObject TargetCollectionObj;
        public GameObject TargetTreasureDigObj;
        public GameObject TargetTugOWarObj;
        public GameObject TargetLimboObj;
        [Header("Other")]
        public AVtk2dButton CloseButton;
    }

    /// <summary>
    /// Each star threshold and the bar maximum pair a text label with the button that edits it. The
    /// naming follows the One, Two, Three pattern used elsewhere here.
    /// </summary>
    [Serializable]
    public class TargetScores
    {
        [Header("One Star")]
        public tk2dTextMesh TargetLabelOne;
        public AVtk2dButton TargetButtonOne;
        [Header("Two Stars")]
        public tk2dTextMesh TargetLabelTwo;
        public AVtk2dButton TargetButtonTwo;
        [Header("Three Stars")]
        public tk2dTextMesh TargetLabelThree;
        public AVtk2dButton TargetButtonThree;
        [Header("Bar Max")]
        public tk2dTextMesh MaxTargetLabel;
        public AVtk2dButton MaxTargetButton;

    }

    [Serializable]
    public class Options
    {
        /// <summary>
        /// pages holds the option panels that the Next and Previous buttons move between. Its
        /// length and order come entirely from the inspector.
        /// </summary>
        [Header("Paging")]
		public AVtk2dButton NextButton;
		public AVtk2dButton PreviousButton;
		public GameObject[] pages;

        [Header("Sand")]
        public GameObject AllSandTick;
        public AVtk2dButton AllSandButton;

        [Header("Fires")]
        public GameObject AllCampFiresTick;
        public AVtk2dButton AllCampFiresButton;

        [Header("Colours")]
        public AVtk2dButton ColorsButton;
        public tk2dTextMesh ColorsLabel;

        /// <summary>
        /// Moves and timed limits each have their own button and label pair, next to the button
        /// that chooses the end condition.
        /// </summary>
        [Header("EndConditions")]
        public AVtk2dButton EndConditionButton;
        public AVtk2dButton MovesAmountButton;
        public tk2dTextMesh MovesAmountLabel;
        public AVtk2dButton TimedAmountButton;
        public tk2dTextMesh TimedAmountLabel;

        [Header("Mines")]
        public AVtk2dButton MaxMinesButton;
        public tk2dTextMesh MaxMinesLabel;
        public AVtk2dButton MinesChanceButton;
        public tk2dTextMesh MinesChanceLabel;
        public AVtk2dButton MinesStartButton;
        public tk2dTextMesh MinesStartLabel;

        [Header("+5")]
        public AVtk2dButton Plus5TimeButton;
        public tk2dTextMesh Plus5TimeLabel;
        public AVtk2dButton Plus5ChanceButton;
        public tk2dTextMesh Plus5ChanceLabel;

        [Header("Crabs")]
        public AVtk2dButton MaxCrabsButton;
        public tk2dTextMesh MaxCrabsLabel;
        public AVtk2dButton CrabsChanceButton;
        public tk2dTextMesh CrabsChanceLabel;

        [Header("Coconuts")]
        public AVtk2dButton MaxCoconutsButton;
        public tk2dTextMesh MaxCoconutsLabel;
        public AVtk2dButton CoconutsChanceButton;
        public tk2dTextMesh CoconutsChanceLabel;

        [Header("Chests")]
        public AVtk2dButton ChestsMaxButton;
        public tk2dTextMesh ChestsMaxLabel;
        public AVtk2dButton ChestsChanceButton;
        public tk2dTextMesh ChestsChanceLabel;
        /// <summary>
        /// Most chest-content entries pair a button with a tick object for an on or off mark. The
        /// mine and stone entries instead pair a button with a text label, so they display text
        /// rather than a tick.
        /// </summary>
        [Header("--Chest Contents")]
        public AVtk2dButton ChestsGoodButton;
        public GameObject ChestsGoodTick;
        public AVtk2dButton ChestsBadButton;
        public GameObject ChestsBadTick;
		public AVtk2dButton ChestsMysteryButton;
        public GameObject ChestsMysteryTick;
        public AVtk2dButton ChestCrabButton;
        public GameObject ChestCrabTick;
        public AVtk2dButton ChestCoconutButton;
        public GameObject ChestCoconutTick;
        public AVtk2dButton ChestGooButton;
        public GameObject ChestGooTick;
        public AVtk2dButton ChestOysterButton;
        public GameObject ChestOysterTick;
        public AVtk2dButton ChestTikiButton;
        public GameObject ChestTikiTick;
        public AVtk2dButton ChestMineButton;
        public tk2dTextMesh ChestMineLabel;
        public AVtk2dButton ChestStoneButton;
        public tk2dTextMesh ChestStoneLabel;

        [Header("Pearls")]
        public AVtk2dButton MaxPearlsButton;
        public tk2dTextMesh MaxPearlsLabel;
        public AVtk2dButton PearlsChanceButton;
        public tk2dTextMesh PearlsChanceLabel;
        
        [Header("Tiki")]
        public AVtk2dButton MaxTikiButton;
        public tk2dTextMesh MaxTikiLabel;
        public AVtk2dButton TikiChanceButton;
        public tk2dTextMesh TikiChanceLabel;

        [Header("Oysters")]
        public AVtk2dButton MaxOysterButton;
        public tk2dTextMesh MaxOysterLabel;
        public AVtk2dButton OysterChanceButton;
        public tk2dTextMesh OysterChanceLabel;


        [Header("Turtles")]
        public AVtk2dButton MaxTurtleButton;
        public tk2dTextMesh MaxTurtleLabel;
        public AVtk2dButton TurtleChanceButton;
        public tk2dTextMesh TurtleChanceLabel;
    }

    /// <summary>
    /// There are four numbered collection slots, each with a sprite, a type button, an amount
    /// button and an amount label. In slot one the label is declared before its button, but Unity
    /// matches serialized fields by name, so declaration order only changes inspector layout.
    /// </summary>
    [Serializable]
    public class TargetCollection
    {
        [Header("Collection 1")]
        public tk2dSprite CollectTypeSprOne;
        public AVtk2dButton CollectTypeOne;
        public tk2dTextMesh CollectAmountOne;
        public AVtk2dButton CollectAmountBtnOne;
        [Header("Collection 2")]
        public tk2dSprite CollectTypeSprTwo;
        public AVtk2dButton CollectTypeTwo;
        public AVtk2dButton CollectAmountBtnTwo;
        public tk2dTextMesh CollectAmountTwo;
        [Header("Collection 3")]
        public tk2dSprite CollectTypeSprThree;
        public AVtk2dButton CollectTypeThree;
        public AVtk2dButton CollectAmountBtnThree;
        public tk2dTextMesh CollectAmountThree;
        [Header("Collection 4")]
        public tk2dSprite CollectTypeSprFour;
        public AVtk2dButton CollectTypeFour;
        public AVtk2dButton CollectAmountBtnFour;
        public tk2dTextMesh CollectAmountFour;

        [Header("Maximum")]
        public tk2dTextMesh maxCollectablesLabel;
        public AVtk2dButton maxButton;
        [Header("Spawn Chance")]
        public tk2dTextMesh chanceLabel;
        public AVtk2dButton chanceButton;
    }

    /// <summary>
    /// Tug of war exposes two editable values, a boost and a decline rate, each with its own button
    /// and label.
    /// </summary>
    [Serializable]
    public class TugOWarCondition
    {
        [Header("Increase")]
        public AVtk2dButton matchBoostButton;
        public tk2dTextMesh matchBoostLabel;

        [Header("Decrease")]
        public AVtk2dButton declineRateButton;
        public tk2dTextMesh declineRateLabel;
    }


    /// <summary>
    /// Unlike the other groups, these fields have no Header attributes. The row label and the two
    /// height buttons sit beside the bar sprite.
    /// </summary>
    [Serializable]
    public class LimboConditions
    {
        public tk2dTextMesh LimboRowLabel;
        public AVtk2dButton LessHeightButton;
        public AVtk2dButton MoreHeightButton;
        public tk2dSprite LimboBar;
    }

}
