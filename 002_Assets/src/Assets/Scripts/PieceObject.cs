using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TorriRo;
using SmartLocalization;
using System.Linq;
using System;

public class PieceObject : MonoBehaviour {
    #region Effects Per Type
    public enum SpawningHazardType{
    	Good,
    	Bad,
    	Mystery
    }

    public enum ePieceType
    {
        Unmatching = -1,
        Red = 0,
        Blue = 1,
        Green = 2,
        Yellow = 3,
        Orange = 4,
        Purple = 5,
        PieceCOUNT = 6
    }
    #endregion

    #region Factory Methods
    public bool CanSpawn {get; set;}
    #endregion
    #region Instance Variables
    private const float RemoveDefaultTime = 0.3f;
    private const float DestroyDefaultTime = 1f;

    [SerializeField]
    [Header("Colour")]
    private ePieceType pieceType;

    [Header("Prefabs")]
    [SerializeField]
    private tk2dTextMesh timeBonusLabel;
    [SerializeField]
    private tk2dSprite portalSpritePrefab;

    [SerializeField]
    private tk2dSprite spriteObject;
    [SerializeField]
    private PieceBounce spriteBounce;

    private tk2dSprite portalSprite;
    private tk2dSprite portalSprite2;

    private GridPosition gridCoords;
    
    public bool willBeRemovedByBeachBall = false;
    private bool removedBySpecial = false;
    
    private TorriRo.AVtk2dButton button;

    private Vector3 startingTouchPosition;
    private Vector3 lastKnownTouchPosition;
    private int activeTouchId;

    private bool atMaxSpeed;
    private bool portalIsOnPath;
    private bool isInPortal;
    private bool fellDiagonallyOnLastMovement;
    private bool fallingVertically;
    private int fallingSideways;
    
    private float positionToRemoveClone;
    
    private float currentVelocity;
    private Vector2 targetPosition;
    public bool isShellShockConverted;
    
    private bool isTimeBonus = false;

    private Vector2 hidePortalSpritePosition;

    [Header("Animation")]
    [SerializeField]
    private float bounceSpeed = 0.1f;
    [SerializeField]
    private float bounceHeight = 0.08f;
    [SerializeField]
    private float fallAcceleration = 1f; // (Units of pieces)/s^2

    [SerializeField]
    private float maxFallSpeed = 0.3f; // units/s

    [SerializeField]
    private float distanceBeforeSwap = 0.5f;
    
	[Header("Ice Cream")]
	public bool isBottomCollectable;
    public eCollectableTypes collectableType;
    public GameObject meltedPrefab;
    private GameObject meltedGameObject;
    private tk2dSprite meltedSprite;
    private bool isMelted;
    
	[Header("Rainbow Shells")]
	public bool isColorRemover; //Pink Shell. Removes every piece of its type when matched. "Rainbow Shell".
    public GameObject colorRemoverEffectPrefab;
    private GameObject colorRemoverEffect;
    private ParticleSystem colorRemoverSparkleEffect;
	
    [Header("Bombs")]
    public bool isBomb;
    public GameObject starburstEffectPrefab;
    private GameObject starburstEffect;
    private ParticleSystem bombSparkleParticleEffect;
    
	[Header("Whale Boost")]
	public bool isExplodingBoost; //Orange Shell. 3x3 Bomb with delay.
	public bool isExplodingBoostTarget;
	public GameObject whalePrefab;
	public GameObject largeWhalePrefab;
	
    private float removeDelay = RemoveDefaultTime;
    private float destroyDelay = DestroyDefaultTime;

	[Header("Tentacle Boost")]
    public bool isHorizontalLineBoost;
	public GameObject tentaclePrefab;
	tk2dCamera tentacleCamera;
	float tentacleDistance;
	TentacleExtender tentacle;
	
    [Header("Line Removers")]
	public bool isLineRemover; //Blue Shell. Removes a line of pieces when matched.
    public GameObject lineEffectPrefab;
    private GameObject lineEffect;
    private ParticleSystem lineSparkleParticleEffect;
    
	[System.Flags]
	public enum eLineRemoverDirection {
        None = 0,
		Vertical = 1,
        
		Horizontal = 2
	}
	public eLineRemoverDirection direction;
	
    [Header("Marshmallows")]
    public bool isMarshmallow;
    
    private bool isToasted;
    public GameObject toastedPrefab;
    private GameObject toastedObject;
    private AnimationParent toastedSprite;
    
    [Header("Shell Shovel Boost")]
    public bool isBasic = true;
    public bool isScoopedPiece;
    public GameObject shovelPrefab;
    
	[Header("Jellyfish Booster")]
	public int explosionRadius = 1;
    public int range = 1;
    public bool isVerticalLineBoost;
    public GameObject jellyfishPrefab;

    
    [Header("Bonfires")]
    public GameObject firePrefab;

    public bool isBonfire;
    public bool isLit;
    private GameObject fire;

    [Header("Chests")]
    public bool isSpawningHazard;
    [SerializeField] private GameObject spawningPieceUpperPrefab;
    [SerializeField] private GameObject spawningPieceMiddlePrefab;
    [SerializeField] private GameObject spawningPieceLowerPrefab;

    private GameObject spawningPieceUpper;
    private GameObject spawningPieceMiddle;
    private GameObject spawningPieceLower;

    private AnimationParent spawningPieceUpperAnim;
    private AnimationParent spawningPieceMiddleAnim;
    private AnimationParent spawningPieceLowerAnim;

    public SpawningHazardType spawningHazardType;
    
    [Header("Coconuts")]
    public bool isBreakingHazard;
    [SerializeField] private GameObject breakingPieceUpperPrefab;
    private GameObject breakingPieceUpper;
    [SerializeField] private GameObject breakingPieceLowerPrefab;
    private GameObject breakingPieceLower;

    private AnimationParent upperPiece;
    private AnimationParent lowerPiece;

    [Header("Crabs")]
    public bool isSwappingHazard;
    public bool willSwapWithSwappingHazard;
    public enum eMoveDirection {
        None = 0,
        Up,
        Down,
        Left,
        Right
    };
    eMoveDirection facingDirection;
    [SerializeField] private GameObject swappingHazardTopPrefab;
    private GameObject swappingHazardTop;
    private CrabEyeballController crabFront;
    private bool willRemoveSwappingHazard = false;
    
    //Grid clearing
    [HideInInspector]
    public bool countedForLevelCompleation;
    
    [Header("Goo")]
    public bool isSpreadingHazard;
    [SerializeField] private GameObject spreadPrefab;
    private GameObject spread;
    private float spreadingHazardRotation;
    
    [Header("Goo Pipes")]
    public bool isSpreadingHazardGenerator;
    public bool spreadingNeighboursChecked = false;
    [HideInInspector]
    public PieceObject linkedSpreadGenerator;
    [SerializeField]private GameObject generatorPrefab;
    private GameObject generator;

    [Header("Sea Mines")]
    [SerializeField] private GameObject moveDisplayPrefab;
    
    public bool isExplodingHazard;
    private int movesUntilExplode;
    private int maxMoves;
    private GameObject moveDisplay;
    private tk2dTextMesh moveDisplayText;
    private bool incrementedThisTurn;
    
    [Header("Oysters")]
    public bool isColorSpawningHazard;
    [SerializeField] private GameObject colorSpawningPieceUpperPrefab;
    [SerializeField] private GameObject colorSpawningPieceLowerPrefab;
    
    private GameObject colorSpawningPieceUpper;
    private GameObject colorSpawningPieceLower;

    private AnimationParent colorSpawningPieceUpperAnim;
    private AnimationParent colorSpawningPieceLowerAnim;
    
    
    [Header("Oyster Pearls")]
    public bool isOysterPearlHazard;
    
    [Header("Magic Pearls")]
    public bool isColorChangingHazard;
    [SerializeField]private GameObject colorChangingHazardPrefab;
    private GameObject colorChanger;
    private ColorChangingHazardController colorChangingHazardController;
    private ePieceType nextColor;

    [Header("Stones")]
	public GameObject stackableHazardPrefab;
	public bool isStackableHazard;
    public int RemainingInStack{get;set;}
    AnimationParent[] hazardStack;

    [Header("Tiki")]
    public bool isTowerHazard;

    [Header("Turtles")]
    public bool isTurtleHazard;
    bool isHeadOut;
    bool matchedThisTurn;

    [SerializeField]private GameObject turtleBodyPrefab;
    private GameObject turtleBody;
    [SerializeField]private GameObject turtleHeadPrefab;
    private AnimationParent turtleHead;
    #endregion

    #region Properties
    public ePieceType PieceType 
    {
        get { return pieceType; }
        protected set { pieceType = value; }
    }
    public tk2dSprite SpriteObject
    {
        get { return spriteObject; }
        protected set { spriteObject = value; }
    }
    public bool TouchIsDown { get; protected set; }
    public bool HasBeenScored { get; protected set; }
    public bool HasBeenMatched { get; protected set; }
    public bool HasBeenMatchedHorizontally { get; set; }
    public bool HasBeenMatchedVertically { get; set; }
    public bool HasBeenMatchedForPowerup { get; set; }
    public bool HasSettled { get; protected set; }
    public bool AwaitingDiagonalTrigger { get; protected set; }
    public bool FallingThroughSidePortal { get; protected set; }
    public int BaseScore { get; set; }
    public GridPosition GridCoords { 
        get
        {
            return gridCoords;
        } 
        protected set
        {
            gridCoords = value;
        }
    }
    #endregion

    #region Initialize

    static private Hashtable PulseHash = iTween.Hash("amount", new Vector3(1.2f,1.2f,1.2f), "time", 0.5f, "looptype", iTween.LoopType.pingPong);

    public void Init(ePieceType type, int x, int y)
    {
        PieceType = type;
        Init(x,y);
    }
    public void InitRandom(int x, int y, int numberOfColors = GameConstants.Grid.MaxColors)
    {
        PieceType = GetRandomPieceType(numberOfColors);
        Init(x,y);
    }

    public void RandomizeType(ePieceType exclusion, int numberOfColors)
    {
        PieceType = GetRandomPieceType(exclusion, numberOfColors);
        SetPieceSprite();
    }

    public void RandomizeType(ePieceType exclusion1, ePieceType exclusion2, int numberOfColors)
    {
        PieceType = GetRandomPieceType(exclusion1, exclusion2, numberOfColors);
        SetPieceSprite();
    }

    private void Init(int x, int y)
    {
        GridCoords = new GridPosition(x, y);
        button = spriteObject.GetComponent<TorriRo.AVtk2dButton>();
        HasSettled = true;
        SetPieceSprite();
        BaseScore = GameConstants.Scoring.PieceScore;
        button.UIItem.OnDown += OnTouchDown;
    }

    /// <summary>
    /// Pulse this object until Stopped.
    /// May require a delay if the object is changing it's size as this triggers a delay
    /// </summary>
    public void PulseObject()
    {
        StartCoroutine(DelayedFramePulse());
    }

    private IEnumerator DelayedFramePulse()
    {
        yield return new WaitForEndOfFrame();
        iTween.ScaleBy(gameObject, PulseHash);
    }
    
    public void StopPulsingObject()
    {
        iTween.Stop(gameObject);
        transform.localScale = new Vector3(1f,1f,1f);
    }
    #endregion

    //=============================HANDLE TYPE CHANGES================================
    #region Type handling
    //SetPieceType
    //Description: Convert all special pieces (not including hazards) to a plain shell of a given color
    //Params: type - the ePieceType enum value representing the type of plain shell to become
    //Returns: None
    public void SetPieceType(ePieceType type)
    {
        if(isColorRemover)
        {
            PieceType = type;
            return;
        }
        ClearOtherTypes();
        PieceType = type;
        SetPieceSprite();
    }
    //SetPieceSprite
    //Description: Set the pieces sprite based on its type
    //Params: None;
    //Returns: None
    private void SetPieceSprite()
    {
        switch (PieceType)
        {
            case ePieceType.Red:
                SpriteObject.SetSprite("shell-red");
                break;
            case ePieceType.Blue:
                SpriteObject.SetSprite("shell-blue");
                break;
            case ePieceType.Green:
                SpriteObject.SetSprite("shell-green");
                break;
            case ePieceType.Yellow:
                SpriteObject.SetSprite("shell-yellow");
                break;
            case ePieceType.Orange:
                SpriteObject.SetSprite("shell-orange");
                break;
            case ePieceType.Purple:
                SpriteObject.SetSprite("shell-purple");
                break;
            default:
                SpriteObject.SetSprite("shell-red");
                break; 
        }
        if(portalSprite != null)
        {
            portalSprite.SetSprite(SpriteObject.spriteId);    
        }
        if(portalSprite2 != null)
        {
            portalSprite2.SetSprite(SpriteObject.spriteId);    
        }
    }
    #endregion

    void Update()
    {
        if (TouchIsDown && !Singleton<GridManager>.Instance.IsPieceBlocked(this))
        {
            bool foundTouch = false;
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                
                if (touch.fingerId == activeTouchId)
                {
                    foundTouch = true;
                    lastKnownTouchPosition = Camera.main.ScreenToWorldPoint(touch.position);
                    UpdateTouch(lastKnownTouchPosition);
                    break;
                }
            }
            if (!foundTouch)
            {
                EndTouch();
            }

        }
    }

    void FixedUpdate()
    {
        if (!HasSettled)
        {
            UpdatePieceTransform();
        }
    }

    #region Updates
    /// <summary>
    /// To be called from FixedUpdate only.  This should be called when the piece believes it has further
    /// movements to make, based on gravity or otherwise.
    /// <para />
    /// This could be on a timed basis, to force it to move after an attempted incorrect move, or after
    /// matches, or to simulate normal 'Gravity' amongst pieces.
    /// </summary>
    private void UpdatePieceTransform()
    {
        float deltaTime = Time.deltaTime;
        if (Singleton<GridManager>.Instance.ShellShockModeActive)
        {
            deltaTime = Time.deltaTime * GameConstants.GameDefaults.ShellShockGameSpeed;
        }
        else if (Singleton<GridManager>.Instance.ClearingSpecialsActive)
        {
            deltaTime = Time.deltaTime * GameConstants.GameDefaults.ClearSpecialsGameSpeed;
        }

        if (portalIsOnPath)
        {
            if (!isInPortal && (fallingSideways == 0))
            {
                int i = 0;
                while (Singleton<GridManager>.Instance.IsPortalWithinRange(GridCoords.x, transform.position.y, spriteObject.collider.bounds.size.y * .5f) && i < 10)
                {
                    i++;
                    if(portalSprite == null)
                    {
                        portalSprite = Instantiate(portalSpritePrefab);
                        portalSprite.transform.parent = spriteObject.transform;
                        portalSprite.SetSprite(spriteObject.spriteId);   
                        if(isTimeBonus && portalSprite.transform.childCount > 0)
                        {
                            GameObject timeBonusPortalLabel = portalSprite.transform.GetChild(0).gameObject;
                            timeBonusPortalLabel.SetActive(true);
                        }
                    }
                    if(!isInPortal)
                    {
                        portalSprite.transform.localPosition = Vector3.zero;    
                    }
                    portalSprite.gameObject.SetActive(true);

                    isInPortal = true;
                    Vector3 currentPortalPosition = portalSprite.transform.position;
                    transform.Translate(new Vector3(0f, -Singleton<GridManager>.Instance.GetCellSpacing(), 0f));
                    portalSprite.transform.position = currentPortalPosition;
                }
                if(isInPortal)
                {
                    positionToRemoveClone = portalSprite.transform.position.y - Singleton<GridManager>.Instance.GetCellSpacing();
                }
            } 
            else if (!Singleton<GridManager>.Instance.IsPortalWithinRange(GridCoords.x, transform.position.y, spriteObject.collider.bounds.size.y * .5f))
            {
                isInPortal = false;
            }
        }

        if (!atMaxSpeed)
        {            
            currentVelocity += fallAcceleration * deltaTime;
            if (currentVelocity >= maxFallSpeed)
            {
                currentVelocity = maxFallSpeed;
                atMaxSpeed = true;
            }
        }

        if (fallingSideways != 0)
        {
            float velocity = fallingVertically ? currentVelocity * 0.7f : currentVelocity;
            
            transform.Translate(new Vector3(velocity * fallingSideways * deltaTime, 0f, 0f));
            if (fallingSideways == -1)
            {
                if (transform.position.x <= targetPosition.x)
                {
                    fallingSideways = 0;
                    transform.position = new Vector3(targetPosition.x, transform.position.y, transform.position.z);
                }
            }
            else
            {
                if (transform.position.x >= targetPosition.x)
                {
                    fallingSideways = 0;
                    transform.position = new Vector3(targetPosition.x, transform.position.y, transform.position.z);
                }
            }
            if(portalSprite2 != null)
            {
                portalSprite2.transform.Translate(new Vector3(0f, -velocity * deltaTime, 0f));    
            }
        }

        if (fallingVertically)
        {            
            float velocity = (fallingSideways != 0) ? currentVelocity * 0.7f : currentVelocity;
            
            transform.Translate(new Vector3(0f, -velocity * deltaTime, 0f));

            if (transform.position.y <= targetPosition.y)
            {
                fallingVertically = false;

                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -1);
            }
            else if(portalSprite != null)
            {
                if(portalSprite.transform.position.y <= positionToRemoveClone)
                {
                    portalSprite.gameObject.SetActive(false);
                }
            }
        }

        if (!fallingVertically && fallingSideways == 0)
        {
            HasHitTargetPosition();
        }
        if(portalSprite2 != null && portalSprite2.gameObject.activeSelf)
        {
            if(portalSprite2.transform.position.y <= hidePortalSpritePosition.y)
            {
                portalSprite2.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    #region Converts from other types
    public void ConvertToBasic()
    {
        ClearOtherTypes();
        spriteObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        isBasic = true;
    }
    #endregion

    #region Clear other types
    /// <summary>
    /// Clears all other types from this piece, making it a plain piece
    /// </summary>
    private void ClearOtherTypes()
    {
        if (PieceType == ePieceType.Unmatching)
        {
            PieceType = GetRandomPieceType();
        }
        SetPieceSprite();
        HasBeenScored = false;
        BaseScore = GameConstants.Scoring.PieceScore;
        isBasic = false;
        ConvertFromBomb();
        ConvertFromLineRemover();
        ConvertFromColorRemover();
        ConvertFromBottomCollectable();
        ConvertFromStackableHazard();
        ConvertFromBonfire();
        ConvertFromMarshmallow();
        ConvertFromSwappingHazard();
        ConvertFromExplodingHazard();
        ConvertFromBreakingHazard();
        ConvertFromSpawningHazard();
        ConvertFromColorChangingHazard();
        ConvertFromTowerHazard();
        ConvertFromSpreadingHazard();
        ConvertFromSpreadingHazardGenerator();
        ConvertFromColorSpawningHazard();
        ConvertFromPlus5Piece();
        ConvertFromOysterPearlHazard();
        ConvertFromTurtleHazard();
    }
	
	#endregion
    
    #region 5 Seconds extra
    #region Convert To/From Extra 5 Seconds
    public void ConvertToPlus5Piece()
    {
        if(!isBasic)
        {
            AVDebug.LogError("Trying to convert non-basic peice to a +5 but it is not a basic piece!!");
            return;
        }
        isTimeBonus = true;
        timeBonusLabel.gameObject.SetActive(true);
        BorderedLabel tmpLabel = timeBonusLabel.GetComponent<BorderedLabel>();
        tmpLabel.foreground = ColorForType(pieceType);
        tmpLabel.background = Color.white;
        if(portalSprite != null && portalSprite.transform.childCount > 0)
        {
            GameObject timeBonusPortalLabel = portalSprite.transform.GetChild(0).gameObject;
            timeBonusPortalLabel.SetActive(true);
        }
        if(portalSprite2 != null && portalSprite2.transform.childCount > 0)
        {
            GameObject timeBonusPortalLabel = portalSprite2.transform.GetChild(0).gameObject;
            timeBonusPortalLabel.SetActive(true);
        }
    }

    public void ConvertFromPlus5Piece()
    {
        if(isTimeBonus)
        {
            Singleton<GridManager>.Instance.AddTimeBonus(5f);
            timeBonusLabel.gameObject.SetActive(false);
        }
        isTimeBonus = false;
    }
    #endregion

    public bool IsTimeBonus()
    {
        return isTimeBonus;
    }

    public void HideTimeBonusLabel()
    {
        if(isTimeBonus)
        {
            isTimeBonus = false;
            timeBonusLabel.gameObject.SetActive(false);
            if(portalSprite != null && portalSprite.transform.childCount > 0)
            {
                GameObject timeBonusPortalLabel = portalSprite.transform.GetChild(0).gameObject;
                timeBonusPortalLabel.SetActive(false);
            }
            if(portalSprite2 != null && portalSprite2.transform.childCount > 0)
            {
                GameObject timeBonusPortalLabel = portalSprite2.transform.GetChild(0).gameObject;
                timeBonusPortalLabel.SetActive(false);
            }
        }
    }
    #endregion

    #region Line Blast

    public void GenerateTrail(Vector3? startPoint = null)
    {
        ParticleSystem trail = Singleton<ParticleManager>.Instance.GetPowerupTrail();
        float startX;
        float startY;

        if (startPoint == null)
        {
            float widthBounds = TorriRo.Utility.ScreenSizeWorldspace.x * 1.1f;
            float heightBounds = TorriRo.Utility.ScreenSizeWorldspace.y * 1.1f;
            startX = UnityEngine.Random.Range(-widthBounds, widthBounds);
            startY = UnityEngine.Random.Range(-heightBounds, heightBounds);
            bool overX = TorriRo.Utility.RandomBool();
            bool bigMinus = TorriRo.Utility.RandomBool();
            if (overX)
            {
                if (bigMinus)
                {
                    startX = -widthBounds;
                }
                else
                {
                    startX = widthBounds;
                }
            }
            else
            {
                if (bigMinus)
                {
                    startY = -heightBounds;
                }
                else
                {
                    startY = heightBounds;
                }
            }
        }
        else
        {
            Vector3 pos = startPoint ?? Vector3.zero;
            startX = pos.x;
            startY = pos.y;
        }

        Vector3 endPos = transform.position;
        trail.transform.position = new Vector3(startX, startY, -2.5f);

        iTween.MoveTo(trail.gameObject, iTween.Hash("time", 2f, "position", new Vector3(endPos.x, endPos.y, endPos.z - 2.5f)));
    }

    public IEnumerator ConvertToRandomBombOrLineRemover(bool animate)
    {
        isShellShockConverted = true;
        if (animate)
        {
            GenerateTrail();
            yield return new WaitForSeconds(0.9f);
            yield return StartCoroutine(ConvertToRandomBombOrLineRemover(false));
        }
        else
        {
            int random = UnityEngine.Random.Range(1, 3);
            if (random == 1)
            {
                ConvertToLineRemover(eLineRemoverDirection.Horizontal);
            }
            else if (random == 2)
            {
                ConvertToLineRemover(eLineRemoverDirection.Vertical);
            }
            Singleton<ScoreManager>.Instance.AddFixedValueToScoreAndAnimate(1000, Singleton<GridManager>.Instance.GetCellPositionForCoordinates(GridCoords.x, GridCoords.y), ColorForType(PieceType));
        }
    }

	#endregion
    
    //General helpers

    #region On Touch Down
    /// <summary>
    /// Called from the AVtk2dButton to which this class is subscribed to
    /// if this is a child class, please make sure that the child class is
    /// also subscribed to the OnDown event.
    /// </summary>
    private void OnTouchDown()
    {
        if (!HasSettled)
        {
            return;
        }

        if (!Singleton<GridManager>.Instance.CanMakeMove)
        {
            return;
        } 

        if (Singleton<GridManager>.Instance.IsPieceBlocked(this))
        {
            return;
        }

        if(isTowerHazard)
        {
            return;
        }

        if (Singleton<GridManager>.Instance.PieceIsSelected)
        {
            Singleton<GridManager>.Instance.ActivateSelectionWithPiece(this);
            return;
        }
        
        if(Singleton<GridManager>.Instance.TutorialIsActive && Singleton<GridManager>.Instance.TutorialRequiresSpecificMove)
        {
            if(!Singleton<GridManager>.Instance.PieceIsWanted(this))
            {
                return;
            }                
        }

        else if(Singleton<GridManager>.Instance.TutorialIsActive)
        {
            return;
        }   
        
        TouchIsDown = true;
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            Vector3 worldPos = Camera.main.ScreenToWorldPoint(touch.position);
#if UNITY_EDITOR
            bool rightClick = Input.GetKey(KeyCode.Mouse1);
            if (rightClick)
            {
                CheckRightClickCheat();
                break;
            }
#endif
            startingTouchPosition = worldPos;
            activeTouchId = touch.fingerId;
            break;
        }
    }
    #endregion


    #region Update Touch, End Touch, and Touch Collisions

    bool cancelTouchUp = false;

    private void UpdateTouch(Vector3 worldPos)
    {
        Vector3 distance = worldPos - startingTouchPosition;
        float lateralDistance = Mathf.Abs(distance.x);
        float verticalDistance = Mathf.Abs(distance.y);
        eMoveDirection direction = eMoveDirection.None;
        float promptRequiredDistance = distanceBeforeSwap;
        bool moveLaterally = lateralDistance > verticalDistance;
        if(moveLaterally)
        {
            if(lateralDistance >= promptRequiredDistance)
            {
                direction = (distance.x > 0) ? eMoveDirection.Right : eMoveDirection.Left;
            }   
        }
        else
        {
            if (verticalDistance >= promptRequiredDistance)
            {
                direction = (distance.y > 0) ? eMoveDirection.Up : eMoveDirection.Down;
            }
        }


        if (direction != eMoveDirection.None)
        {
            if(Singleton<GridManager>.Instance.activeBoost != eInLevelBoostType.None)
            {
                cancelTouchUp = true;
                EndTouch();
                return;
            }

            Singleton<GridManager>.Instance.PerformActionOnPiece(GridCoords, CorrectDirectionForOrientation(direction));
            TouchIsDown = false;
        }
    }

    private void EndTouch()
    {
        if (!cancelTouchUp)
        {
            if(!Singleton<GridManager>.Instance.CheckForAndActivateBoost(this))
            {
                Singleton<GridManager>.Instance.PerformActionOnPiece(GridCoords, eMoveDirection.None);            
            }
        }
        TouchIsDown = false;
        cancelTouchUp = false;
    }

    private bool TouchIsCollidingWithUs(Vector3 touchPos)
    {
        touchPos.z = spriteObject.transform.position.z; // No depth
        return spriteObject.collider.bounds.Contains(touchPos);
    }
    #endregion
    //==================================PIECE CONVERSIONS AND EFFECTS ==============================
    #region portals
    public bool CheckPortal()
    {
        bool changeDirection = false;
        if (HasSettled && !Singleton<GridManager>.Instance.IsPieceBlocked(this))
        {
            Cell thisCell = Singleton<GridManager>.Instance.GetCellForCoordinates(GridCoords.x, GridCoords.y);
            if (thisCell.HasInPortal() && thisCell.GetPortalDirection() == Cell.Direction.UP)
            {
                Cell exitPortal = Singleton<GridManager>.Instance.FindExitPortal(thisCell.getPortalID());
                if (exitPortal != null)
                {
                    PieceObject pieceAtExit = Singleton<GridManager>.Instance.GetPieceForCoordinates(exitPortal.GridCoordinates.x, exitPortal.GridCoordinates.y);
                    if (pieceAtExit != null)
                    {
                        return false;
                    }
                    else
                    {
                        EnterPortal(Singleton<GridManager>.Instance.GetCellForCoordinates(GridCoords.x, GridCoords.y), exitPortal);
                        changeDirection = true;
                        HasSettled = false;                        
                    }
					
                } 
            }
        }
        return changeDirection;
    }

    public tk2dSprite  getCopyOfPortalSprite()
    {
        tk2dSprite tempCopy = Instantiate(portalSpritePrefab);
        tempCopy.SetSprite(spriteObject.spriteId); 
        if(isTimeBonus && tempCopy.transform.childCount > 0)
        {
            GameObject timeBonusPortalLabel = tempCopy.transform.GetChild(0).gameObject;
            timeBonusPortalLabel.SetActive(true);
        }
        tempCopy.gameObject.SetActive(true);
        tempCopy.transform.position = spriteObject.transform.position;
        return tempCopy;
    }

    public bool IsInPortal()
    {
        if(portalSprite2 != null)
            return portalSprite2.isActiveAndEnabled;
        return false;
    }
    
    public void EnterPortal(Cell entrance, Cell exit)
    {
        Vector3 exitPosition = Singleton<GridManager>.Instance.GetCellPositionForCoordinates(exit.GridCoordinates.x, exit.GridCoordinates.y);
        Vector3 newPosition = Singleton<GridManager>.Instance.GetCellPositionForCoordinates(exit.GridCoordinates.x, exit.GridCoordinates.y);
        exitPosition.z = newPosition.z = transform.localPosition.z;
        if (exit.GetPortalDirection() == Cell.Direction.UP)
        {
            newPosition.y += 1.35f;
        }
        else if (exit.GetPortalDirection() == Cell.Direction.LEFT)
        {
            newPosition.x -= 1.35f;
        }
        else if (exit.GetPortalDirection() == Cell.Direction.RIGHT)
        {
            newPosition.x += 1.35f;
        }
        else if (exit.GetPortalDirection() == Cell.Direction.DOWN)
        {
            newPosition.y -= 1.35f;
        }
        else
        {
            Debug.Log("Cell direction error");
        }

        if(portalSprite2 == null)
        {
            portalSprite2 = Instantiate(portalSpritePrefab);
            if (exit.GetPortalDirection() == Cell.Direction.UP)
            {
                portalSprite2.transform.parent = transform;
            }
            portalSprite2.SetSprite(spriteObject.spriteId);  
           
            if(isTimeBonus && portalSprite2.transform.childCount > 0)
            {
                GameObject timeBonusPortalLabel = portalSprite2.transform.GetChild(0).gameObject;
                timeBonusPortalLabel.SetActive(true);
            } 
        }
        portalSprite2.gameObject.SetActive(true);
        Vector3 currentPortalPosition = spriteObject.transform.position;
        hidePortalSpritePosition = spriteObject.transform.position;
        hidePortalSpritePosition.y -= Singleton<GridManager>.Instance.GetCellSpacing();
        int entranceIndex = Singleton<GridManager>.Instance.GetIndexFromCoordinates(entrance.GridCoordinates);
        int exitIndex = Singleton<GridManager>.Instance.GetIndexFromCoordinates(exit.GridCoordinates);

        Singleton<GridManager>.Instance.MovePieceIntoEmptyIndex(entranceIndex, exitIndex);

        GridCoords = exit.GridCoordinates;
        gameObject.transform.localPosition = newPosition;
        portalSprite2.transform.position = currentPortalPosition;


        if(exit.GetPortalDirection() == Cell.Direction.UP)
        {
            StartCoroutine(StartMeFall(exitPosition, GridCoords));    
        }
        else
        {
            StartCoroutine(StartMeMove(exitPosition, GridCoords, exit.GetPortalDirection()));
        }
           
        HasSettled = false;

        Singleton<GridManager>.Instance.SetBoardIsDirty();
    }

    private IEnumerator StartMeFall(Vector3 targetPos, GridPosition gridCoords)
    {
        yield return new WaitForEndOfFrame();
        StartFallingWithTarget(targetPos, gridCoords);
    }
    
    private IEnumerator StartMeMove(Vector3 targetPos, GridPosition gridCoords, Cell.Direction dir)
    {
        yield return new WaitForEndOfFrame();
        StartMovingWithTarget(targetPos, gridCoords, dir);
    }

    public void StartMovingWithTarget(Vector2 targetPos, GridPosition newPos, Cell.Direction dir)
    {
        AwaitingDiagonalTrigger = false;        
        HasSettled = false;
        GridCoords = newPos;
        // Falling
        currentVelocity = 0f;
        FallingThroughSidePortal = true;
        if(dir == Cell.Direction.LEFT){
            fallingSideways = 1;
        }else if(dir == Cell.Direction.RIGHT)
        {
            fallingSideways = -1;
        }
        Vector3 translation = new Vector3(targetPos.x, targetPos.y, 0f) - transform.localPosition;
        targetPosition = transform.position + translation;
    }
    #endregion

    public bool StartFallingWithTarget(Vector2 targetPos, GridPosition newPos)
    {
        if (!FallingThroughSidePortal)
        {

            AwaitingDiagonalTrigger = false;
            HasSettled = false;

            // Falling
            currentVelocity = 0f;
            atMaxSpeed = false;
            fallingVertically = true;
            
            if (newPos.x < GridCoords.x)
            {
                fallingSideways = -1;
            }
            else if (newPos.x > GridCoords.x)
            {
                fallingSideways = 1;
            }
            fellDiagonallyOnLastMovement = (fallingSideways != 0);


            GridCoords = newPos;
            portalIsOnPath = Singleton<GridManager>.Instance.IsPortalOnPath(transform.position.y, GridCoords);

            spriteObject.gameObject.transform.localPosition = Vector3.zero;
            if (fallingVertically && fallingSideways == 0)
            {
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -2);
            }
            
            Vector3 translation = new Vector3(targetPos.x, targetPos.y, 0f) - transform.localPosition;
            targetPosition = transform.position + translation;
            return true;
        }
        return false;
    }

    /// <summary>
    /// This is called when we have finished a sideway or vertical movement.  This
    /// determines the next cell returning a list of encountered special features
    /// that need triggering.
    /// </summary>
    private void HasHitTargetPosition()
    {
        // If it's finished a sideways movement, let it affect that piece, then stop falling.
        // If it's finished a vertical movement, stop falling.

        transform.position = new Vector3(targetPosition.x, targetPosition.y, transform.position.z); // Make it exactly at it's target
        Singleton<GridManager>.Instance.SetBoardIsDirty();
        CheckBottomCollectableRemoval();
        FallingThroughSidePortal = false;

        if (Singleton<GridManager>.Instance.CheckPieceCanFallToSide(this))
        {
            AwaitingDiagonalTrigger = true;
        }
        else
        {
            if(portalSprite != null)
            {
                portalSprite.gameObject.SetActive(false);    
            }
            if(portalSprite2 != null)
            {
                portalSprite2.gameObject.SetActive(false);    
            }
            
            HasSettled = true;

            int clipValue = (int)SoundController.ClipName.ShellPop1 + UnityEngine.Random.Range(0, 4);
            Singleton<SoundController>.Instance.PlayNonStackedSoundClip((SoundController.ClipName)clipValue, 0.15f);

            if (!fellDiagonallyOnLastMovement && !isSwappingHazard)
            {
                if(!Singleton<GridManager>.Instance.ShellShockModeActive)
                {
                    spriteBounce.BounceSprite(bounceSpeed, bounceHeight);
                }
                else
                {
                    BounceComplete();
                }
            }
        }
    }

    public void BounceComplete()
    {
        if (portalSprite != null)
        {
            portalSprite.gameObject.SetActive(false);
        }

        if (portalSprite2 != null)
        {
            portalSprite2.gameObject.SetActive(false);
        }
    }
    #region INSTANTIATE BEFORE ACTIVATION

    public void SendThroughPortalToPosition(Vector3 teleportPosition)
    {
        if (isInPortal)
        {
            return;
        }

        isInPortal = true;
        transform.position = teleportPosition;
    }

    public IEnumerator MatchPieceAfterDelay(float delay, bool boosterUpUsed)
    {
        if (HasBeenMatched || HasBeenScored)
        {
            yield break;
        }

        HasBeenScored = true;
        Singleton<ScoreManager>.Instance.AddToScore(BaseScore);
        yield return new WaitForSeconds(delay);
        MatchPiece(boosterUpUsed);
    }

    #endregion
    
    #region PieceMatched
    /// <summary>
    /// Removes this object from play and removes it from the list
    /// this should be called before we sweep the movedPieces list
    /// 
    /// </summary>
    private void MatchPiece(bool boosterUpUsed)
    {
        if (HasBeenMatched)
        {
            return;
        }
        if(Singleton<GridManager>.Instance.CheckFrontHazard(this))
        {
            ResetMatchingState();
            return;
        }

        spriteBounce.StopBounce();
        bool canBeRemovedFromGrid;
        removeDelay = RemoveDefaultTime;
        destroyDelay = DestroyDefaultTime;
        if(isTimeBonus)
        {
            Singleton<GridManager>.Instance.AddTimeBonus(5f);
        }

        if (isExplodingBoostTarget) canBeRemovedFromGrid = RemoveExplodingBoostTarget();
        else if (isBomb) canBeRemovedFromGrid = RemoveBomb();
        else if (isLineRemover) canBeRemovedFromGrid = RemoveLineRemover();
        else if (isColorRemover) canBeRemovedFromGrid = RemoveColorRemover();
        else if (isScoopedPiece) canBeRemovedFromGrid = RemoveScoopedPiece();
        else if (isVerticalLineBoost) canBeRemovedFromGrid = RemoveVerticalLineBoost();
        else if (isHorizontalLineBoost) canBeRemovedFromGrid = RemoveHorizontalLineBoost();
        else if (isExplodingBoost) canBeRemovedFromGrid = RemoveExplodingBoost();
        else if (isMarshmallow) canBeRemovedFromGrid = RemoveMarshmallow();
        else if (isBottomCollectable) canBeRemovedFromGrid = RemoveBottomCollectable();
        else if (isStackableHazard) canBeRemovedFromGrid = RemoveFromStack();
        else if (isSwappingHazard) canBeRemovedFromGrid = RemoveSwappingHazard();
        else if (isExplodingHazard) canBeRemovedFromGrid = RemoveExplodingHazard();
        else if (isBreakingHazard) canBeRemovedFromGrid = RemoveBreakingHazard();
        else if (isOysterPearlHazard) canBeRemovedFromGrid = RemoveOysterPearl();
        else if (isSpawningHazard) canBeRemovedFromGrid = RemoveSpawningHazard();
        else if (isColorChangingHazard) canBeRemovedFromGrid = RemoveColorChangingHazard();
        else if (isTowerHazard) canBeRemovedFromGrid = RemoveTowerHazard();
        else if (isSpreadingHazard) canBeRemovedFromGrid = RemoveSpreadingHazard();
        else if (isColorSpawningHazard) canBeRemovedFromGrid = RemoveColorSpawningHazard();
        else if (isTurtleHazard) canBeRemovedFromGrid = RemoveTurtleHazard(boosterUpUsed);
        else if (isBonfire) canBeRemovedFromGrid = RemoveBonfire();
        else if (isSpreadingHazardGenerator) canBeRemovedFromGrid = RemoveSpreadingHazardGenerator();
        else canBeRemovedFromGrid = RemovePlainPiece();

        if (canBeRemovedFromGrid && !IsHazard())
        {
            Singleton<GridManager>.Instance.CollectBasicPiece(pieceType);
        }
        else if (canBeRemovedFromGrid && !countedForLevelCompleation)
        {
            Singleton<GridManager>.Instance.CollectPiece(collectableType);
            countedForLevelCompleation = true;
        }
        if (canBeRemovedFromGrid)
        {
            if(CanRemoveRearHazard())
            {
                Singleton<GridManager>.Instance.CheckRearHazard(this);
            }

            HasBeenMatched = true;
            HasBeenScored = false;
            ClearPiece();
        }
    }
    private void ResetMatchingState()
    {
        HasBeenScored = false;
        HasBeenMatched = false;
        isExplodingBoostTarget = false;
        countedForLevelCompleation = false;
    }
    private bool CanRemoveRearHazard()
    {
        if (isBomb) return true;
        if (isLineRemover) return true;
        if (isColorRemover) return true;
        if (isScoopedPiece) return true;
        if (isVerticalLineBoost) return true;
        if (isHorizontalLineBoost) return true;
        if (isExplodingBoost) return true;
        if (isMarshmallow) return true;
        if (isBottomCollectable) return true;
        if (isStackableHazard) return false;
        if (isSwappingHazard) return true;
        if (isExplodingHazard) return false;
        if (isOysterPearlHazard) return false;
        if (isBreakingHazard) return false;
        if (isSpawningHazard) return false;
        if (isColorChangingHazard) return true;
        if (isTowerHazard) return true;
        if (isSpreadingHazard) return false;
        if (isSpreadingHazardGenerator) return false;
        if (isColorSpawningHazard) return false;
        if (isBonfire) return false;
        return true;
    }
    private bool RemovePlainPiece()
    {
        SharedAnimations.SpiralAway(spriteObject.gameObject, 0.5f, 1f, 0f);
        return true;
    }
    #endregion

    #region PieceRemoved
    public void ClearPiece()
    {
        StartCoroutine(RemoveFromGrid());
        StartCoroutine(DelayedDestroy());
    }

    IEnumerator RemoveFromGrid()
    {
        yield return new WaitForSeconds(removeDelay);
        Singleton<GridManager>.Instance.RemovePieceFromArray(this);
        Singleton<GridManager>.Instance.SetBoardIsDirty();
    }


    IEnumerator DelayedDestroy()
    {
        yield return new WaitForSeconds(destroyDelay);
        iTween.Stop(gameObject);
        MoveToPool();
    }

    private void MoveToPool()
    {
        Destroy(gameObject);
    }
    #endregion



    #region Shuffle
    /// <summary>
    /// This moves the piece to target position using an easing
    /// the time to shuffle will also be the time we need to wait until we
    /// do the next shuffle, therefore there will be an overlay if we dont wait to receive
    /// the onShuffleComplete call
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="targetPos"></param>
    /// <param name="timeToShuffle"></param>
    public void ShuffleToPosition(GridPosition pos, Vector2 targetPos, float timeToShuffle)
    {
        ChangeGridPosition(pos);
        targetPosition = targetPos;
        Vector3 target = new Vector3(targetPosition.x, targetPosition.y, transform.position.z);
        iTween.MoveTo(gameObject, iTween.Hash("time", timeToShuffle, "position", target, "easeType", "easeInOutSine"));
    }
    #endregion

    #region Color Settings
    public static Color ColorForType(ePieceType type)
    {
        switch (type)
        {
	        case ePieceType.Red: return new Color(237f / 255f, 47f / 255f, 14f / 255f);
	        case ePieceType.Blue: return new Color(13f / 255f, 152f / 255f, 243f / 255f);
	        case ePieceType.Green: return new Color(175f / 255f, 219f / 255f, 41f / 255f);
	        case ePieceType.Yellow: return new Color(252f / 255f, 218f / 255f, 0f / 255f);
	        case ePieceType.Orange: return new Color(1f, 112f / 255f, 4f / 255f);
	        case ePieceType.Purple: return new Color(174f / 255f, 78f / 255f, 246f / 255f);
	        default: return new Color(13f / 255f, 152f / 255f, 243f / 255f);
        }
    }
    #endregion
    #region Change Grid Position

    public void ChangeGridPosition(GridPosition pos)
    {
        GridCoords = pos;
    }
    #endregion

    #region Orientation handling

    private eMoveDirection CorrectDirectionForOrientation(eMoveDirection dir)
    {
        OrientationManager.eDeviceOrientation orientation = Singleton<OrientationManager>.Instance.GetOrientation();
        if (orientation == OrientationManager.eDeviceOrientation.Portrait)
        {
            return dir;
        }
        else if (orientation == OrientationManager.eDeviceOrientation.LandscapeLeft)
        {
            if (dir == eMoveDirection.Down) return eMoveDirection.Right;
            if (dir == eMoveDirection.Left) return eMoveDirection.Down;
            if (dir == eMoveDirection.Right) return eMoveDirection.Up;
            if (dir == eMoveDirection.Up) return eMoveDirection.Left;
        }
        else if (orientation == OrientationManager.eDeviceOrientation.LandscapeRight)
        {
            if (dir == eMoveDirection.Down) return eMoveDirection.Left;
            if (dir == eMoveDirection.Left) return eMoveDirection.Up;
            if (dir == eMoveDirection.Right) return eMoveDirection.Down;
            if (dir == eMoveDirection.Up) return eMoveDirection.Right;
        }
        else if (orientation == OrientationManager.eDeviceOrientation.PortraitUpsideDown)
        {
            if (dir == eMoveDirection.Down) return eMoveDirection.Up;
            if (dir == eMoveDirection.Left) return eMoveDirection.Right;
            if (dir == eMoveDirection.Right) return eMoveDirection.Left;
            if (dir == eMoveDirection.Up) return eMoveDirection.Down;
        }
        return dir;
    }

    #endregion

    private ePieceType GetRandomPieceType()
    {
        return GetRandomPieceType(GameConstants.Grid.MaxColors);
    }

    private ePieceType GetRandomPieceType(int numberOfColors)
    {
        return (ePieceType)UnityEngine.Random.Range(0, numberOfColors);
    }

    private ePieceType GetRandomPieceType(ePieceType exclusion, int numberOfColors)
    {
        ePieceType outputType = (ePieceType)UnityEngine.Random.Range(0, numberOfColors - 1);
        if (outputType >= exclusion)
        {
            outputType = outputType + 1;
        }
        return outputType;
    }

    private ePieceType GetRandomPieceType(ePieceType exclusion1, ePieceType exclusion2, int numberOfColors)
    {
        if (exclusion1 > exclusion2)
        {
            ePieceType lower = exclusion2;
            exclusion2 = exclusion1;
            exclusion1 = lower;
        }
        ePieceType outputType = (ePieceType)UnityEngine.Random.Range(0, numberOfColors - 2);
        if (outputType >= exclusion1)
        {
            outputType = outputType + 1;
        }
        if (outputType >= exclusion2)
        {
            outputType = outputType + 1;
        }
        return outputType;
    }

    public bool IsHazard()
    {
        if (isBottomCollectable) return true;
        if (isMarshmallow) return true;
        if (isStackableHazard) return true;
        if (isBonfire) return true;
        if (isSwappingHazard) return true;
        if (isBreakingHazard) return true;
        if (isOysterPearlHazard) return true;
        if (isSpawningHazard) return true;
        if (isColorChangingHazard) return true;
        if (isTowerHazard) return true;
        if (isSpreadingHazard) return true;
        if (isSpreadingHazardGenerator) return true;
        if (isTurtleHazard) return true;
        return false;
    }
    public bool CanBeMatchedAdjacent()
    {
        if (isColorSpawningHazard) return false;
        return true;
    }

    public bool IsBlocking()
    {
        if (isBottomCollectable) return false;
        if (isMarshmallow) return false;
        if (isSwappingHazard) return false;
        if (isBreakingHazard) return false;
        if (isOysterPearlHazard) return false;
        if (isSpawningHazard) return false;
        if (isColorChangingHazard) return false;
        if (isTowerHazard) return false;
        if (isTurtleHazard) return false;
        return IsHazard();
    }

    public override string ToString()
    {
        StringBuilder b = new StringBuilder();
        b.AppendLine((isExplodingBoostTarget ? "[x]" : "[ ]") + " ExplodingBoostTarget");
        b.AppendLine((isBomb ? "[x]" : "[ ]") + " Bomb");
        b.AppendLine((isLineRemover ? "[x]" : "[ ]") + " LineRemover");
        b.AppendLine((isColorRemover ? "[x]" : "[ ]") + " ColorRemover");
        b.AppendLine((isScoopedPiece ? "[x]" : "[ ]") + " ScoopedPiece");

        b.AppendLine((isVerticalLineBoost ? "[x]" : "[ ]") + " VerticalLineBoost");
        b.AppendLine((isHorizontalLineBoost ? "[x]" : "[ ]") + " HorizontalLineBoost");
        b.AppendLine((isExplodingBoost ? "[x]" : "[ ]") + " ExplodingBoost");

        b.AppendLine((isMarshmallow ? "[x]" : "[ ]") + " Marshmallow");

        b.AppendLine((isBottomCollectable ? "[x]" : "[ ]") + " BottomCollectable");

        b.AppendLine((isStackableHazard ? "[x]" : "[ ]") + " StackableHazard");
        b.AppendLine((isSwappingHazard ? "[x]" : "[ ]") + " SwappingHazard");
        b.AppendLine((isExplodingHazard ? "[x]" : "[ ]") + " ExplodingHazard");
        b.AppendLine((isBreakingHazard ? "[x]" : "[ ]") + " BreakingHazard");
        b.AppendLine((isOysterPearlHazard ? "[x]" : "[ ]") + " OysterPearl");
        b.AppendLine((isSpawningHazard ? "[x]" : "[ ]") + " SpawningHazard");
        b.AppendLine((isColorChangingHazard ? "[x]" : "[ ]") + " ColorChangingHazard");
        b.AppendLine((isTowerHazard ? "[x]" : "[ ]") + " TowerHazard");
        b.AppendLine((isSpreadingHazard ? "[x]" : "[ ]") + " SpreadingHazard");
        b.AppendLine((isColorSpawningHazard ? "[x]" : "[ ]") + " ColorSpawningHazard");
        b.AppendLine((isTurtleHazard ? "[x]" : "[ ]") + " turtleHazard");

        b.AppendLine((isBonfire ? "[x]" : "[ ]") + " Bonfire");
        b.AppendLine((isSpreadingHazardGenerator ? "[x]" : "[ ]") + " SpreadingHazardGenerator");

        return string.Format("<PieceObject {0} {1}\n{2}>", GridCoords, PieceType, b);
    }

    #region DEBUG KEYS
    private void CheckRightClickCheat()
    {
#if UNITY_EDITOR
        if (OnTouchDownBottomCollectable() || OnTouchDownColorRemover() || OnTouchDownExplode() || OnTouchDownLineRemover() || OnTouchDownExplodingBoost() || OnTouchDownHorizontalLineBoost() ||
            OnTouchDownMarshmallow() || OnTouchDownVerticalLineBoost() || OnTouchDownStackableHazard() || OnTouchDownSwappingHazard() || OnTouchDownExplodingHazard() ||
            OnTouchDownBreakingHazard() || OnTouchDownSpawningHazard() || OnTouchOysterPearlHazard() || OnTouchDownColorChangingHazard() || OnTouchDownTowerHazard() ||
            OnTouchDownSpreadingHazard() || OnTouchDownColorSpawningHazard() || OnTouchDownSpreadingHazardGenerator() || OnTouchDownTurtleHazard() || OnTouchDownBonfire())
        {
            return;
        }
        
        IteratePieceType();
#endif
    }

    // HANDY METHOD. DEBUG
    private void IteratePieceType()
    {
        PieceType = PieceType + 1;
        if (pieceType >= ePieceType.PieceCOUNT)
        {
            PieceType = ePieceType.Red;
        }

        SetPieceSprite();
    }

    #endregion

    #region Bottom Collectables
    public void ConvertToBottomCollectable(eCollectableTypes type = eCollectableTypes.None)
    {
        if (isBottomCollectable)
        {
            return;
        }
        collectableType = type;
        if (collectableType == eCollectableTypes.None)
        {
            return;
        }
        ClearOtherTypes();

        isBottomCollectable = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;
        BaseScore = GameConstants.Scoring.CollectableBaseScore;

        meltedGameObject = Instantiate(meltedPrefab);
        meltedGameObject.transform.parent = transform;
        meltedGameObject.transform.localPosition = new Vector3(0,0,.01f);
        meltedGameObject.SetActive(false);
        meltedSprite = meltedGameObject.GetComponent<tk2dSprite>();

        SetBottomCollectableSprite();
    }

    public void ConvertToBottomCollectableSetDirty(eCollectableTypes type = eCollectableTypes.None)
    {
        ConvertToBottomCollectable (type );
        CheckBottomCollectableRemoval();
    }

    private void SetBottomCollectableSprite()
    {
        switch (collectableType)
        {
            case eCollectableTypes.BottomCollectable1:
                spriteObject.SetSprite("Icecream01");
                meltedSprite.SetSprite("Icecream_melted01");
                break;
            case eCollectableTypes.BottomCollectable2:
                spriteObject.SetSprite("Icecream02");
                meltedSprite.SetSprite("Icecream_melted02");
                break;
            case eCollectableTypes.BottomCollectable3:
                spriteObject.SetSprite("Icecream03");
                meltedSprite.SetSprite("Icecream_melted03");
                break;
            case eCollectableTypes.BottomCollectable4:
                spriteObject.SetSprite("Icecream04");
                meltedSprite.SetSprite("Icecream_melted04");
                break;
            case eCollectableTypes.None:
                ConvertToBasic();
                break;
        }
    }

    public void Melt()
    {
        if (isMelted)
        {
            return;
        }
        if (meltedGameObject == null)
        {
            return;
        }

        isMelted = true;

        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.IceCreamMelt);

        meltedGameObject.SetActive(true);
        meltedGameObject.transform.localScale = new Vector3(.73f, .73f, .73f);


        iTween.ScaleTo(meltedGameObject, iTween.Hash("x", 1, "y", 1, "z", 1, "time", GameConstants.Collectables.IceCreamScaleTime, "easetype", iTween.EaseType.linear, "oncompletetarget", gameObject, "oncomplete", "FadeOutBottomCollectable"));
        iTween.ScaleTo(spriteObject.gameObject, iTween.Hash("x", 0.9f, "y", 0.9f, "z", 0.9f, "easetype", iTween.EaseType.linear, "time", GameConstants.Collectables.IceCreamScaleTime));
    }

    private void FadeOutBottomCollectable()
    {
        iTween.ValueTo(gameObject, iTween.Hash("delay", RemoveDefaultTime, "from", 1, "to", 0, "easetype", iTween.EaseType.linear, "time", GameConstants.Collectables.IceCreamFadeOutTime, "onupdate", (System.Action<object>)((alpha) =>
        {
            Color color = spriteObject.color;
            color.a = (float)alpha;
            spriteObject.color = color;
        })));

        iTween.ValueTo(gameObject, iTween.Hash("delay", RemoveDefaultTime, "from", 1, "to", 0, "easetype", iTween.EaseType.linear, "time", GameConstants.Collectables.IceCreamFadeOutTime, "onupdate", (System.Action<object>)((alpha) =>
        {
            Color color = meltedSprite.color;
            color.a = (float)alpha;
            meltedSprite.color = color;
        }), "oncomplete", (System.Action<object>)((a) =>
        {
            ClearPiece();
        })));
    }

    private void ConvertFromBottomCollectable()
    {
        if (!isBottomCollectable)
        {
            return;
        }
        Color col = spriteObject.color;
        col.a = 1f;
        spriteObject.color = col;
        isBottomCollectable = false;
        isMelted = false;
        collectableType = eCollectableTypes.None;
        Destroy(meltedGameObject);
    }

    private bool OnTouchDownBottomCollectable()
    {
        if (Input.GetKey(KeyCode.R))
        {
            if (!isBottomCollectable)
            {
                ConvertToBottomCollectable(eCollectableTypes.BottomCollectable1);
                SetBottomCollectableSprite();
            }
            else if (collectableType == eCollectableTypes.BottomCollectable1)
            {
                collectableType = eCollectableTypes.BottomCollectable2;
                SetBottomCollectableSprite();
            }
            else if (collectableType == eCollectableTypes.BottomCollectable2)
            {
                collectableType = eCollectableTypes.BottomCollectable3;
                SetBottomCollectableSprite();
            }
            else if (collectableType == eCollectableTypes.BottomCollectable3)
            {
                collectableType = eCollectableTypes.BottomCollectable4;
                SetBottomCollectableSprite();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private bool HasBottomCollector()
    {
        Cell cell = Singleton<GridManager>.Instance.GetCellForCoordinates(GridCoords.x, GridCoords.y);
        return cell.HasBottomCollector();
    }

    public void CheckBottomCollectableRemoval()
    {
        if (isBottomCollectable && !isMelted)
        {
            if (HasBottomCollector())
            {
                Singleton<GridManager>.Instance.HandleMatchedPieces(new List<PieceObject>() { this }, ePieceType.Unmatching);
            }
        }
    }

    public bool CanBeBottomCollected()
    {
        if (isBottomCollectable && !isMelted)
        {
            if(HasBottomCollector())
                return true;
        }
        return false;
    }

    private bool RemoveBottomCollectable()
    {
        if (!HasBottomCollector())
        {
            return false;
        }

        Vector2 position = transform.position;
        Color color = ColorForType(ePieceType.Blue);
        Singleton<ScoreManager>.Instance.AddFixedValueToScoreAndAnimate(GameConstants.Scoring.BottomCollectableCollectionScore, position, color);
        if (!countedForLevelCompleation)
        {
            Singleton<GridManager>.Instance.CollectPiece(collectableType);
            countedForLevelCompleation = true;
        }

        iTween.MoveBy(gameObject, iTween.Hash("delay", .2f, "x", 0, "y", -1.3f, "z", 0, "time", .5f, "easetype", iTween.EaseType.easeOutSine));
        iTween.ScaleBy(gameObject, iTween.Hash("delay", .2f, "x", .3, "y", .3, "z", 1, "time", 0.4f, "easetype", iTween.EaseType.linear));
        return true;
    }
    #endregion

    #region Color Remover
    public void ConvertToColorRemover()
    {
        if (isColorRemover)
        {
            return;
        }
        ClearOtherTypes();

        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.RainbowShellCreated, 0.1f);

        BaseScore = GameConstants.Scoring.ColorRemoverScore;
        isColorRemover = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;

        colorRemoverEffect = Instantiate(colorRemoverEffectPrefab);
        colorRemoverEffect.transform.parent = transform;
        colorRemoverEffect.transform.localPosition = new Vector3(0, 0, 0.02f);

        colorRemoverSparkleEffect = Instantiate(Singleton<ParticleManager>.Instance.pieceEffects.comboShellEffect);
        colorRemoverSparkleEffect.transform.parent = transform;
        colorRemoverSparkleEffect.transform.localPosition = new Vector3(0, 0, -3);

        spriteObject.SetSprite("shell-rainbow");
    }
    private void ConvertFromColorRemover()
    {
        if (!isColorRemover)
        {
            return;
        }
        isColorRemover = false;

        Destroy(colorRemoverEffect);
        Destroy(colorRemoverSparkleEffect);
    }

    private bool OnTouchDownColorRemover()
    {
        if (Input.GetKey(KeyCode.E))
        {
            if (!isColorRemover)
            {
                ConvertToColorRemover();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private bool RemoveColorRemover()
    {
        SharedAnimations.SpiralAway(spriteObject.gameObject, 0.5f, 1f, 0f);
        Destroy(colorRemoverEffect);
        Destroy(colorRemoverSparkleEffect);
        return true;
    }
    #endregion

    #region Bombs
    public static Color StarburstColorForType(ePieceType type)
    {
        switch (type)
        {
	        case ePieceType.Red: return new Color(232f / 255f, 41f / 255f, 12f / 255f);
	        case ePieceType.Blue: return new Color(9f / 255f, 103f / 255f, 235f / 255f);
	        case ePieceType.Green: return new Color(129f / 255f, 202f / 255f, 34f / 255f);
	        case ePieceType.Yellow: return new Color(1f, 202f / 255f, 0f);
	        case ePieceType.Orange: return new Color(1f, 117f / 255f, 4f / 255f);
	        case ePieceType.Purple: return new Color(165f / 255f, 68f / 255f, 238f / 255f);
	        default: return Color.white;
        }
    }
    
    public void Explode()
    {
        Destroy(starburstEffect);
        Destroy(bombSparkleParticleEffect);
        
		ParticleSystem explosion = Singleton<ParticleManager>.Instance.GetExplosion3x3(pieceType);
        explosion.transform.position = transform.localPosition + new Vector3(0, 0, -3);
		Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.BombShellUsed, 0.1f);
    }

    public void ConvertToBomb()
    {
        if (isBomb)
        {
            return;
        }
        ClearOtherTypes();

        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.BombShellCreated, 0.1f);
        isBomb = true;
        BaseScore = GameConstants.Scoring.BombScore;
        HasBeenMatched = false;

        starburstEffect = Instantiate(starburstEffectPrefab);
        starburstEffect.transform.parent = transform;
        starburstEffect.transform.localPosition = new Vector3(0, 0, 0.02f);
        starburstEffect.GetComponent<ExplosionStarburstController>().SetColor(StarburstColorForType(PieceType));

        bombSparkleParticleEffect = Instantiate(Singleton<ParticleManager>.Instance.pieceEffects.comboShellEffect);
        bombSparkleParticleEffect.transform.parent = transform;
        bombSparkleParticleEffect.transform.localPosition = new Vector3(0, 0, -3);
        switch (PieceType)
        {
            case ePieceType.Blue:
                spriteObject.SetSprite("comboshell-blue");
                break;
            case ePieceType.Green:
                spriteObject.SetSprite("comboshell-green");
                break;
            case ePieceType.Red:
                spriteObject.SetSprite("comboshell-red");
                break;
            case ePieceType.Yellow:
                spriteObject.SetSprite("comboshell-yellow");
                break;
            case ePieceType.Orange:
                spriteObject.SetSprite("comboshell-orange");
                break;
            case ePieceType.Purple:
                spriteObject.SetSprite("comboshell-purple");
                break;
        }
    }
    private void ConvertFromBomb()
    {
        if (!isBomb)
        {
            return;
        }

        isBomb = false;

        Destroy(starburstEffect);
        Destroy(bombSparkleParticleEffect);
    }

    private bool OnTouchDownExplode()
    {
        if (Input.GetKey(KeyCode.Q))
        {
            if (!isBomb)
            {
                ConvertToBomb();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }


    private void ExplodeBomb()
    {
        GridPosition clickLoc =  GridCoords;
        for (int y = -explosionRadius; y <= explosionRadius; y++)
        {
            for (int x = -explosionRadius; x <= explosionRadius; x++)
            {
                int xPos = clickLoc.x + x;
                int yPos = clickLoc.y + y;

                if (xPos >= 0 && xPos < Singleton<GridManager>.Instance.GridWidth && yPos >= 0 && yPos < Singleton<GridManager>.Instance.GridHeight)
                {
                    PieceObject p = Singleton<GridManager>.Instance.GetPieceForCoordinates(xPos, yPos);
					if (p!= null && ExplodingPieceCanRemovePiece(p))
                    {
                        p.BaseScore *= 2;

                        if (p.isBasic && !p.isLineRemover && !p.isBomb)
                        {
                            p.isExplodingBoostTarget = true;
                        }

                        Singleton<GridManager>.Instance.HandleMatchedPieces(new List<PieceObject>() { p }, ePieceType.Unmatching);
                    }
                }
            }
        }
    }
	
	private bool ExplodingPieceCanRemovePiece(PieceObject p)
	{
		if (p.isColorRemover) return false;
		if (p.isBottomCollectable) return false;
		if (p.isMarshmallow) return false;
		return true;
	}

	private bool RemoveBomb()
    {
        SharedAnimations.SpiralAway(spriteObject.gameObject, 0.5f, 1f, 0f);
		Explode();
        ExplodeBomb();
        return true;
    }
    #endregion
    
	#region Exploding Boost
	
	// ----------------------------------------------------------------
    //                     BOOST FUNCTIONS
    // ----------------------------------------------------------------
	public void RemoveSquare(bool isPoweredUp)
    {
        ConvertToExplodingBoost();
        if(isPoweredUp)
            explosionRadius = 2;

        Singleton<GridManager>.Instance.HandleMatchedPieces(
            new List<PieceObject>() { this }, 
            ePieceType.Unmatching);
    }

    public void ExplodeBoost()
    {
        Vector3 spawnPos = transform.position;
        spawnPos.z += 0.1f;
        if (explosionRadius == 1)
        {
            Instantiate(whalePrefab, spawnPos, Quaternion.identity);
        }
        else
        {
            Instantiate(largeWhalePrefab, spawnPos, Quaternion.identity);
        }
    }
    
    
	public void ConvertToExplodingBoost()
    {
        if (isExplodingBoost)
        {
            return;
        }
        ClearOtherTypes();
		
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.BombShellCreated);

        if (!countedForLevelCompleation)
        {
            Singleton<GridManager>.Instance.CollectPiece(collectableType);
            countedForLevelCompleation = true;
        }

        isExplodingBoost = true;
        BaseScore = 25;
    }

    private void ConvertFromExplodingBoost()
    {
        if (!isExplodingBoost)
        {
            return;
        }
        isExplodingBoost = false;
    }

    private bool OnTouchDownExplodingBoost()
    {
        return false;
    }

	public void ExplodeBombFromBoost()
    {
        GridPosition clickLoc = GridCoords;
        for (int y = -explosionRadius; y <= explosionRadius; y++)
        {
            for (int x = -explosionRadius; x <= explosionRadius; x++)
            {
                int xPos = clickLoc.x + x;
                int yPos = clickLoc.y + y;

                if (xPos >= 0 && xPos < Singleton<GridManager>.Instance.GridWidth && yPos >= 0 && yPos < Singleton<GridManager>.Instance.GridHeight)
                {
                    PieceObject p = Singleton<GridManager>.Instance.GetPieceForCoordinates(xPos, yPos);
                    if (p != null)
                    {
                        BoostRemoveBomb(p, transform.position);
                    }
                }
            }
        }
    }

   private void BoostRemoveBomb(PieceObject p, Vector3 position)
    {
        if (p.isBasic  || p.isLineRemover || p.isBomb || p.isStackableHazard || p.isSwappingHazard || p.isExplodingHazard || p.isBreakingHazard || p.isOysterPearlHazard || p.isSpawningHazard 
            || p.isColorChangingHazard || p.isTowerHazard || p.isSpreadingHazard || p.isSpreadingHazardGenerator || p.isColorSpawningHazard || p.isExplodingBoost || p.isSpreadingHazard || p.isTurtleHazard || p.isBonfire)
        {
            if (p.isBasic)
            {
                p.isExplodingBoostTarget = true;
            }
            p.StartCoroutine(p.MatchPieceAfterDelay(0.5f, true));
        }

        if (p.isExplodingBoost)
        {
            SharedAnimations.PopOff(p.gameObject, p.spriteObject.gameObject, p.gameObject, p.gameObject, p.spriteObject, null, 2f, 0.5f, 1f, 0.8f, 2f, 1f);
        }
    }

   private bool RemoveExplodingBoost()
   {
       ExplodeBoost();
       ExplodeBombFromBoost();
       destroyDelay = 1.5f;
       removeDelay = 0.5f;

       return true;
   }
   private bool RemoveExplodingBoostTarget()
   {
       SharedAnimations.PopOff(gameObject, spriteObject.gameObject, gameObject, gameObject, spriteObject, null, 2f, 0f, 1f, 0.8f, 2f, 1f);
       return true;
   }
	#endregion //End exploding boost
	
	#region Tentacles
	// ----------------------------------------------------------------
    //                     BOOST FUNCTIONS
    // ----------------------------------------------------------------
	
	public void RemoveRow(bool isPoweredUp)
    {
        ConvertToHorizontalLineBoost();
        if(isPoweredUp)
            range = 3;
        
        Singleton<GridManager>.Instance.HandleMatchedPieces(
            new List<PieceObject>() { this }, 
            ePieceType.Unmatching);
    }

	void CreateTentacle(float yOffset)
	{
        tentacleCamera = Singleton<GridCameraContainer>.Instance.GridCamera;
        if (tentacleCamera == null)
        {
            tentacleCamera = FindObjectOfType<tk2dCamera>();
        }
		Vector3 tentacleSpawnPos = transform.position;

		OrientationManager.eDeviceOrientation orient =  Singleton<OrientationManager>.Instance.GetOrientation();
		float screenWidth = tentacleCamera.ScreenExtents.width;
		if (orient == OrientationManager.eDeviceOrientation.LandscapeLeft || orient == OrientationManager.eDeviceOrientation.LandscapeRight)
			screenWidth = tentacleCamera.ScreenExtents.height;
		tentacleSpawnPos.x = -(screenWidth/2)-3f;
		tentacleSpawnPos.y += yOffset;
		tentacleSpawnPos.z -= 0.6f;
		GameObject tentacleObject = Instantiate(tentaclePrefab, tentacleSpawnPos, Quaternion.identity);

		Vector3 rightCellPosition = Singleton<GridManager>.Instance.GetCellPositionForCoordinates(Singleton<GridManager>.Instance.GridWidth-1,GridCoords.y);
		tentacle = tentacleObject.GetComponent<TentacleExtender>();
		tentacle.targetX = rightCellPosition.x;
		tentacleDistance = rightCellPosition.x - tentacleSpawnPos.x;
	}

	public void StartHorizontalLineBoostRemoval()
	{
        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.SpikedShellUsed, 0.1f);
        for (int i = -(range / 2); i <= (range / 2); i++)
		{
			CreateTentacle(i * GameConstants.Grid.GapBetweenCells);
		}
	}
	
	
	public void ConvertToHorizontalLineBoost()
    {
        if (isHorizontalLineBoost)
        {
            return;
        }
        ClearOtherTypes();
        
        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.SpikedShellCreated, 0.1f);
		if (!countedForLevelCompleation)
        {
            Singleton<GridManager>.Instance.CollectPiece(collectableType);
            countedForLevelCompleation = true;
        }
	
        isHorizontalLineBoost = true;
        BaseScore = 25;
        HasBeenMatched = false;
    }

    private void ConvertFromHorizontalLineBoost()
    {
        if (!isHorizontalLineBoost)
        {
            return;
        }
        isHorizontalLineBoost = false;
    }

    private bool OnTouchDownHorizontalLineBoost()
    {
        return false;
    }

    public void TriggerHorizontalLineBoost()
    {
        GridPosition clickLoc = GridCoords;
        for (int y = -(range/2); y <= (range/2); y++)
        {
            int yPos = clickLoc.y + y;
            for (int x = 0; x < Singleton<GridManager>.Instance.GridWidth; x++)
            {
                if (x >= 0 && x < Singleton<GridManager>.Instance.GridWidth && yPos >= 0 && yPos < Singleton<GridManager>.Instance.GridHeight)
                {
                    PieceObject p = Singleton<GridManager>.Instance.GetPieceForCoordinates(x, yPos);
                    if (p != null)
                    {
                        Vector3 position = p.transform.position;
                        position.x -= tentacleDistance;
                        RemoveLineBoost(p, position, 0.4f);
                    }
                }
            }
        }
    }

    private bool RemoveHorizontalLineBoost()
    {
		StartHorizontalLineBoostRemoval();
        TriggerHorizontalLineBoost();
        destroyDelay = 1.8f;
        removeDelay = 1.8f;
        return true;
    }
	#endregion //End Tentacles
	
    #region Line Blasts
    public void CreateLineRemoverEffect()
    {
        Destroy(lineEffect);
        Destroy(lineSparkleParticleEffect);
        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.SpikedShellUsed, 0.1f);
        if ((direction & eLineRemoverDirection.Vertical) == eLineRemoverDirection.Vertical)
        {
            if(range == 1){
                CreateParticleSystem(Singleton<ParticleManager>.Instance.GetVerticalLineBlast(pieceType));            
            }else{
				CreateParticleSystem(Singleton<ParticleManager>.Instance.GetVerticalLargeBlast(pieceType));
            }
        }
        if((direction & eLineRemoverDirection.Horizontal) == eLineRemoverDirection.Horizontal)
        {
            if(range == 1){
                CreateParticleSystem(Singleton<ParticleManager>.Instance.GetHorizontalLineBlast(pieceType));  
            }else{
                CreateParticleSystem(Singleton<ParticleManager>.Instance.GetHorizontalLargeBlast(pieceType));
            }             
        }
    }

    private void CreateParticleSystem(ParticleSystem blast)
    {
        Vector3 locationBlast = transform.position;
        locationBlast.z = -3f;
        blast.transform.position = locationBlast;
        ParticleTinter tinter = blast.GetComponent<ParticleTinter>();
        Color col = StarburstColorForType(PieceType);
        col.a = 0.5f;
        if (tinter != null)
            tinter.SetColor(col);
    }
    
	public void ConvertToLineRemover(eLineRemoverDirection d)
    {
        if (isLineRemover && direction == d)
        {
            return;
        }
        ClearOtherTypes();

        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.SpikedShellCreated, 0.1f);
        direction = d;
        isLineRemover = true;
        BaseScore = GameConstants.Scoring.LineRemoverScore;
        HasBeenMatched = false;

        lineEffect = Instantiate(lineEffectPrefab);
        lineEffect.transform.parent = transform;
        lineEffect.transform.localPosition = new Vector3(0, 0, 0.02f);
        lineEffect.GetComponent<LineEffectController>().SetColor(StarburstColorForType(PieceType));
        
        if (direction == eLineRemoverDirection.Horizontal)
        {
            lineEffect.transform.Rotate(new Vector3(0f, 0f, 90f));
        }

        lineSparkleParticleEffect = Instantiate(Singleton<ParticleManager>.Instance.pieceEffects.comboShellEffect);
        lineSparkleParticleEffect.transform.parent = transform;
        lineSparkleParticleEffect.transform.localPosition = new Vector3(0, 0, -3);
        switch (PieceType)
        {
            case ePieceType.Blue:
                spriteObject.SetSprite("comboshell-blue");
                break;
            case ePieceType.Green:
                spriteObject.SetSprite("comboshell-green");
                break;
            case ePieceType.Red:
                spriteObject.SetSprite("comboshell-red");
                break;
            case ePieceType.Yellow:
                spriteObject.SetSprite("comboshell-yellow");
                break;
            case ePieceType.Orange:
                spriteObject.SetSprite("comboshell-orange");
                break;
            case ePieceType.Purple:
                spriteObject.SetSprite("comboshell-purple");
                break;
        }
		
        Singleton<GridManager>.Instance.SetBoardIsDirty();
    }

    private void ConvertFromLineRemover()
    {
        if (!isLineRemover)
        {
            return;
        }

        isLineRemover = false;
        direction = eLineRemoverDirection.None;
        Destroy(lineEffect);
        Destroy(lineSparkleParticleEffect);
    }

    private bool OnTouchDownLineRemover()
    {
        if (Input.GetKey(KeyCode.W))
        {
            if (!isLineRemover)
            {
                ConvertToLineRemover(eLineRemoverDirection.Horizontal);
            }
            else if (isLineRemover && direction == eLineRemoverDirection.Horizontal)
            {
                ConvertToLineRemover(eLineRemoverDirection.Vertical);
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }


    public void TriggerLine()
    {
        if ((direction & eLineRemoverDirection.Horizontal) == eLineRemoverDirection.Horizontal)
        {
            for (int y = -(range/2); y <= (range/2); y++)
            {
                int yPos = GridCoords.y + y;
                for (int x = 0; x < Singleton<GridManager>.Instance.GridWidth; x++)
                {
                    LineRemovePiece(x, yPos);
                } 
            }
        }

        if ((direction & eLineRemoverDirection.Vertical) == eLineRemoverDirection.Vertical)
        {
            for (int x = -(range/2); x <= (range/2); x++)
            {
                int xPos = GridCoords.x + x;
                for (int y = 0; y < Singleton<GridManager>.Instance.GridHeight; y++)
                {
                    LineRemovePiece(xPos, y);
                } 
            }
        }
    }

    private void LineRemovePiece(int x, int y)
    {
        PieceObject p = Singleton<GridManager>.Instance.GetPieceForCoordinates(x, y);
        if (p != null && LineRemoverCanRemovePiece(p))
        {
            if (p != this)
            {
                if (p.isBasic && !p.isLineRemover && !p.isBomb)
                {
                    p.isExplodingBoostTarget = true;
                }
                p.BaseScore *= 2;
                Singleton<GridManager>.Instance.HandleMatchedPieces(new List<PieceObject>() { p }, ePieceType.Unmatching);
            }
        }
    }
    private bool LineRemoverCanRemovePiece(PieceObject p)
    {
        if (p.isColorRemover) return false;
        if (p.isBottomCollectable) return false;
        if (p.isMarshmallow) return false;
        return true;
    }
    private bool RemoveLineRemover()
    {
        SharedAnimations.SpiralAway(spriteObject.gameObject, 0.5f, 1f, 0f);
        CreateLineRemoverEffect();
        TriggerLine();
        return true;
    }
	#endregion

	#region Marshmallows
    
    public void ConvertToMarshmallow(eCollectableTypes marshmallowColor = eCollectableTypes.None)
    {
        if (isMarshmallow)
        {
            return;
        }
		if (marshmallowColor == eCollectableTypes.None)
		{
			return;
		}
        collectableType = marshmallowColor;

        ClearOtherTypes();

        isMarshmallow = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;
        BaseScore = GameConstants.Scoring.CollectableBaseScore;

        toastedObject = Instantiate(toastedPrefab);
        toastedObject.transform.parent = transform;
        toastedObject.transform.localPosition = new Vector3(0, 0, 0.01f);
        toastedObject.SetActive(false);
        toastedSprite = toastedObject.GetComponent<AnimationParent>();
		
		if (marshmallowColor == eCollectableTypes.None)
		{
			collectableType = eCollectableTypes.MarshmallowWhite;
		}
		else collectableType = marshmallowColor;
        SetMarshmallowSprite();
    }

    public void Toast() // Convert from regular to toasted
    {
        if (isToasted)
        {
            return;
        }
        isToasted = true;

        SetMarshmallowSprite(); // Get sprites

        if (!countedForLevelCompleation)
        {
            Singleton<GridManager>.Instance.CollectPiece(collectableType);
            countedForLevelCompleation = true;
        }
        Singleton<GridManager>.Instance.HandleMatchedPieces(new List<PieceObject>() { this }, ePieceType.Unmatching);
    }

    private void SetMarshmallowSprite()
    {
        switch (collectableType)
        {
            case eCollectableTypes.MarshmallowPink:
                spriteObject.SetSprite("MarshmallowPink");
                toastedSprite.sprite.SetSprite("MarshmallowToastedPink");
                break;
            case eCollectableTypes.MarshmallowWhite:
                spriteObject.SetSprite("MarshmallowWhite");
                toastedSprite.sprite.SetSprite("MarshmallowToastedWhite");
                break;
        }
        
        toastedObject.SetActive(isToasted);

        if (isToasted)
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "time", GameConstants.Collectables.MarshmallowToastTime, "onupdate", (System.Action<object>)((alpha) =>
            {
                Color color = spriteObject.color;
                color.a = (float)alpha;
                spriteObject.color = color;
                color = toastedSprite.sprite.color;
                color.a = 1 - (float)alpha;
                toastedSprite.sprite.color = color;
            })));
        }
    }

    private void ConvertFromMarshmallow()
    {
        if (!isMarshmallow)
        {
            return;
        }
        isMarshmallow = false;
        isToasted = false;
        ResetMarshmallowAlpha();
        Destroy(toastedObject);
    }
    private void ResetMarshmallowAlpha()
    {
        Color color = spriteObject.color;
        color.a = 1f;
        spriteObject.color = color;
    }

    private bool OnTouchDownMarshmallow()
    {
        if (Input.GetKey(KeyCode.U))
        {
            if (!isMarshmallow)
            {
                ConvertToMarshmallow(eCollectableTypes.MarshmallowWhite);
            }
            else if (collectableType == eCollectableTypes.MarshmallowWhite)
            {
                collectableType = eCollectableTypes.MarshmallowPink;
                isToasted = false;
                SetMarshmallowSprite();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private bool RemoveMarshmallow()
    {
        Vector2 position = transform.position;
        Color color = ColorForType(ePieceType.Blue);
        Singleton<ScoreManager>.Instance.AddFixedValueToScoreAndAnimate(GameConstants.Scoring.MarshmallowCollectionScore, position, color);
        AnimationParent marshmallowSquare = toastedSprite;
        SharedAnimations.PopOff(marshmallowSquare.gameObject, marshmallowSquare.sprite.gameObject, marshmallowSquare.gameObject, marshmallowSquare.gameObject, marshmallowSquare.sprite, null, 2f, 0.5f, -1f, 0.8f, 2f, 1f);
        removeDelay = .5f;
        destroyDelay = 2.5f;

        return true;
    }
    #endregion
    
    #region Shell Shovel
    public void ScoopPiece(bool showShovel = true)
    {
        isScoopedPiece = true;
        
        if(isBasic || isColorRemover || isSwappingHazard )
        {
            isColorRemover = false; //To stop it playing a sound when the sparkles disappear
            Singleton<GridManager>.Instance.HandleMatchedPieces(new List<PieceObject>() { this }, ePieceType.Unmatching);
        }
        else if(isLineRemover || isBomb)
        {
            StartCoroutine(MatchScoopedPieceAfterDelay(GameConstants.Boosts.ScoopRemoveTime));
        }

        if(showShovel)
        {
            Cell cell = Singleton<GridManager>.Instance.GetCellForCoordinates(GridCoords.x, GridCoords.y);

            
            GameObject shovel = Instantiate(shovelPrefab);
            shovel.transform.parent = cell.transform;
            shovel.transform.localPosition = new Vector3(0,0,-2.6f);
        }

        Vector3 position = transform.localPosition;
        position.z -= 2;
        transform.localPosition = position;
    }

    private IEnumerator MatchScoopedPieceAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        Singleton<GridManager>.Instance.HandleMatchedPieces(new List<PieceObject>() { this }, ePieceType.Unmatching);
    }

    private bool RemoveScoopedPiece()
    {
        SharedAnimations.PopOff(gameObject, spriteObject.gameObject, gameObject, gameObject, spriteObject, null, 2f, 0.5f, -1f, 0.8f, 2f, 1f);
        removeDelay = .7f;
        destroyDelay = 1.8f;
        return true;
    }
    #endregion

    #region Jellyfish
    private void RemoveLineBoost(PieceObject p, Vector3 position, float extraTime = 0)
    {
        iTween.ShakeRotation(p.gameObject, new Vector3(0, 0, GameConstants.Boosts.ShakeAmount), GameConstants.Boosts.ShakeTime);
        if ((p.isVerticalLineBoost || p.isHorizontalLineBoost || p.isBasic || p.isSwappingHazard || p.isBreakingHazard || p.isOysterPearlHazard || p.isColorChangingHazard || p.isTowerHazard || p.isSpreadingHazard) && !Singleton<GridManager>.Instance.HasFrontHazard(p))
        {
            iTween.MoveTo(p.gameObject, iTween.Hash("delay", GameConstants.Boosts.ShakeTime + extraTime, "position", position, "time", GameConstants.Boosts.LineRemoveTime, "easetype", iTween.EaseType.linear));
        }

        if (p.isBasic || p.isLineRemover || p.isBomb || p.isStackableHazard || p.isSwappingHazard || p.isBreakingHazard || p.isOysterPearlHazard || p.isSpawningHazard 
          || p.isColorChangingHazard || p.isTowerHazard || p.isExplodingHazard || p.isColorSpawningHazard || p.isBonfire || p.isTurtleHazard || p.isSpreadingHazard)
        {
            p.StartCoroutine(p.MatchPieceAfterDelay(GameConstants.Boosts.RemoveDelay, true));
        }
    }


    private bool RemoveVerticalLineBoost()
    {
		StartVerticalLineBoostRemoval();
        TriggerVerticalLineBoost();
        destroyDelay = 1.8f;
        removeDelay = 1.8f;
        return true;
    }

    public void RemoveColumn(bool isPoweredUp)
    {
        ConvertToVerticalLineBoost();
        if (isPoweredUp)
            range = 3;
        
        Singleton<GridManager>.Instance.HandleMatchedPieces(
            new List<PieceObject>() { this }, 
            ePieceType.Unmatching);
    }

    void CreateJellyFish(float xOffset, float yOffset)
    {
        Vector3 spawnPos = transform.position;
        spawnPos.x += xOffset;
        spawnPos.y = GameConstants.Boosts.JellyfishStartPosition + yOffset; //spawn at bottom of screen
        spawnPos.z = -0.5f;
        Instantiate(jellyfishPrefab, spawnPos, Quaternion.identity);
    }

    public void StartVerticalLineBoostRemoval()
    {
        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.SpikedShellUsed, 0.1f);
        for (int i = -(range / 2); i <= (range / 2); i++)
        {
            CreateJellyFish(i * GameConstants.Grid.GapBetweenCells, 0);
        }
    }

    public void ConvertToVerticalLineBoost()
    {
        if (isVerticalLineBoost)
        {
            return;
        }
        ClearOtherTypes();

        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.SpikedShellCreated, 0.1f);
        if (!countedForLevelCompleation)
        {
            Singleton<GridManager>.Instance.CollectPiece(collectableType);
            countedForLevelCompleation = true;
        }

        isVerticalLineBoost = true;
        BaseScore = 25;
        HasBeenMatched = false;
    }

    private void ConvertFromVerticalLineBoost()
    {
        if (!isVerticalLineBoost)
        {
            return;
        }
        isVerticalLineBoost = false;
    }

    private bool OnTouchDownVerticalLineBoost()
    {
        return false;
    }

	
    public void TriggerVerticalLineBoost()
    {
        GridPosition clickLoc = GridCoords;
        for (int x = -(range/2); x <= (range/2); x++)
        {
            int xPos = clickLoc.x + x;
            for (int y = 0; y < Singleton<GridManager>.Instance.GridHeight; y++)
            {
                if (xPos >= 0 && xPos < Singleton<GridManager>.Instance.GridWidth && y >= 0 && y < Singleton<GridManager>.Instance.GridHeight)
                {
                    PieceObject p = Singleton<GridManager>.Instance.GetPieceForCoordinates(xPos, y);
                    if (p != null)
                    {
                        Vector3 position = p.transform.position;
                        position.y += GameConstants.Boosts.JellyfishRemoveDistance;
                        RemoveLineBoost(p, position, 0);
                    }
                }
            }
        }
    }
    #endregion

    #region Bonfires
    //Actual Bonfire Square
    public void ConvertToBonfire(bool lit)
    {
        if (isBonfire)
        {
            return;
        }
        ClearOtherTypes();

        isBonfire = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;
        BaseScore = GameConstants.Scoring.LightBonfire;
        
        //Set the square to the correct sprite for unlit bonfires
        spriteObject.SetSprite("Campfire");

        if (lit)
        {
            Light();
        }

    }
    private void ConvertFromBonfire()
    {
        if (!isBonfire)
        {
            return;
        }
        isBonfire = false;    
        Extinguish();
    }
    //Bonfire TouchDown
    private bool OnTouchDownBonfire()
    {
        if (Input.GetKey(KeyCode.Y))
        {
            if (!isBonfire)
            {
                ConvertToBonfire(false);
            }
            else
            {
                if (!isLit)
                {
                    Light();
                }
                else
                {
                    ConvertToBasic();
                }

            }
            return true;
        }
        return false;
    }

    public void Light()
    {
        if (fire == null)
        {
            Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.FireIgnited, 0.1f);

            isLit = true;
            fire = Instantiate(firePrefab);
            fire.transform.parent = transform;
            fire.transform.localPosition = new Vector3(0, .2f, -0.1f);
            BaseScore = 0;
        }
    }


    public void Extinguish()
    {
        isLit = false;
        Destroy(fire);
    }

    private bool RemoveBonfire()
    {
        if (!isLit)
        {
            Light();
        }
        return false;
    }
    #endregion
    #region Chests
    public void ConvertToSpawningHazard(SpawningHazardType type)
    {
        if (isSpawningHazard)
        {
            return;
        }
        ClearOtherTypes();
    
        isSpawningHazard = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;
        BaseScore = GameConstants.Scoring.SpawningHazardScore;
        spawningHazardType = type;

        SpriteObject.renderer.enabled = false;

        CreateSpawningPiecePrefabs();
        SetSpawningHazardSprites();
    }

    private void ConvertFromSpawningHazard()
    {
        if (!isSpawningHazard)
        {
            return;
        }
        isSpawningHazard = false;

        SpriteObject.renderer.enabled = true;
        Destroy(spawningPieceUpper, 2f);
        Destroy(spawningPieceMiddle, 2f);
        Destroy(spawningPieceLower, 2f);
    }


    private void CreateSpawningPiecePrefabs()
    {
        spawningPieceUpper = Instantiate(spawningPieceUpperPrefab);
        spawningPieceUpper.transform.parent = gameObject.transform;
        spawningPieceUpper.transform.localPosition = new Vector3(0f, 0f, -0.02f);
        spawningPieceUpperAnim = spawningPieceUpper.GetComponent<AnimationParent>();

        spawningPieceMiddle = Instantiate(spawningPieceMiddlePrefab);
        spawningPieceMiddle.transform.parent = gameObject.transform;
        spawningPieceMiddle.transform.localPosition = new Vector3(0f, 0f, -0.03f);
        spawningPieceMiddleAnim = spawningPieceMiddle.GetComponent<AnimationParent>();

        spawningPieceLower = Instantiate(spawningPieceLowerPrefab);
        spawningPieceLower.transform.parent = gameObject.transform;
        spawningPieceLower.transform.localPosition = new Vector3(0f, 0f, -0.01f);
        spawningPieceLowerAnim = spawningPieceLower.GetComponent<AnimationParent>();
    }

    private void SetSpawningHazardSprites()
    {
        switch(spawningHazardType)
        {
            case SpawningHazardType.Good:
                spawningPieceMiddleAnim.sprite.SetSprite("chest-skull-good");
                break;
            case SpawningHazardType.Bad:
                spawningPieceMiddleAnim.sprite.SetSprite("chest-skull-bad");
                break;
            case SpawningHazardType.Mystery:
                spawningPieceMiddleAnim.sprite.SetSprite("chest-skull-mystery");
                break;
        }
    }

    private bool OnTouchDownSpawningHazard()
    {
        if (Input.GetKey(KeyCode.A))
        {
            if (!isSpawningHazard)
            {
                ConvertToSpawningHazard(SpawningHazardType.Good);
            }
            else if (spawningHazardType == SpawningHazardType.Good)
            {
                spawningHazardType = SpawningHazardType.Bad;
                SetSpawningHazardSprites();
            }
            else if (spawningHazardType == SpawningHazardType.Bad)
            {
                spawningHazardType = SpawningHazardType.Mystery;
                SetSpawningHazardSprites();
            }
            else
            {
                ConvertToBasic();
                Destroy(spawningPieceUpper);
                Destroy(spawningPieceMiddle);
                Destroy(spawningPieceLower);
            }
            return true;
        }
        return false;
    }


    private IEnumerator SpawnFromSpawningHazard(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (spawningHazardType == SpawningHazardType.Mystery)
        {
            spawningHazardType = Utility.RandomBool() ? SpawningHazardType.Good : SpawningHazardType.Bad;
        }

        if (spawningHazardType == SpawningHazardType.Good)
        {            
            eCollectableTypes randomCollectable = Singleton<GridManager>.Instance.GetRandomCollectableType();            
            bool spawnCollectable = Utility.SharedRandom.NextDouble() < GameConstants.Hazards.ChanceToSpawnCollectableIfPresent;

            if (randomCollectable != eCollectableTypes.None && spawnCollectable)
            {
                switch (randomCollectable)
                {
                    case eCollectableTypes.BottomCollectable1:
                        ConvertToBottomCollectableSetDirty(eCollectableTypes.BottomCollectable1);
                        break;
                    case eCollectableTypes.BottomCollectable2:
                        ConvertToBottomCollectableSetDirty(eCollectableTypes.BottomCollectable2);
                        break;
                    case eCollectableTypes.BottomCollectable3:
                        ConvertToBottomCollectableSetDirty(eCollectableTypes.BottomCollectable3);
                        break;
                    case eCollectableTypes.BottomCollectable4:
                        ConvertToBottomCollectableSetDirty(eCollectableTypes.BottomCollectable4);
                        break;
                    case eCollectableTypes.MarshmallowPink:
                        ConvertToMarshmallow(eCollectableTypes.MarshmallowPink);
                        break;
                    case eCollectableTypes.MarshmallowWhite:
                        ConvertToMarshmallow(eCollectableTypes.MarshmallowWhite);
                        break;
                    case eCollectableTypes.SwappingHazard:
                        ConvertToSwappingHazard();
                        break;
                    default:
                        ConvertToBasic();
                        break;
                }
            }
            else
            {
                ConvertToRandomSpecialPiece();
            }
        }
        else if (spawningHazardType == SpawningHazardType.Bad)
        {
            ConvertToRandomHazard();
        }
        if (!isSpreadingHazard)
        {
            SharedAnimations.SpawnIn(spriteObject.gameObject, 1f, true);
        }
    }
	
    private void ConvertToRandomSpecialPiece()
    {
        List<object> specialList = new List<object>() { "LineRemover", "Bomb", "ColorRemover"};
        string randomSpecial = (string) specialList[UnityEngine.Random.Range(0, specialList.Count)];

        Debug.Log("ID: " + gridCoords.ToString() + "Special Created: "  + randomSpecial);

        
        SetPieceType(GetSuitablePieceType());
        switch (randomSpecial)
        {
            case "LineRemover":
                ConvertToLineRemover(Utility.RandomBool() ? eLineRemoverDirection.Horizontal : eLineRemoverDirection.Vertical);
                break;
            case "Bomb":
                ConvertToBomb();
                break;
            case "ColorRemover":
                ConvertToColorRemover();
                break;
        }
    }
    private ePieceType GetSuitablePieceType()
    {
        PieceObject matchPiece = Singleton<GridManager>.Instance.GetRandomBasicPiece();
        ePieceType typeToBecome = ePieceType.Red;
        if (matchPiece != null)
        {
            typeToBecome = matchPiece.PieceType;
        }
        return typeToBecome;

    }

    private void ConvertToRandomHazard()
    {
        Singleton<GridManager>.Instance.UpdateAllPieceCounts();
        ePieceType typeToBecome = GetSuitablePieceType();
        ConvertToBasic();
        SetPieceType(typeToBecome);
        string hazardType = Singleton<GridManager>.Instance.GetRandomBadChestContent();
        switch (hazardType)
        {
            case "Stone":
                int randomStoneHeight = UnityEngine.Random.Range(1, Singleton<GridManager>.Instance.GetMaxStoneHeight()+1);
                ConvertToStackableHazard(randomStoneHeight);
                break;
            case "Crab":
                ConvertToSwappingHazard();
                break;
            case "Coconut":
                ConvertToBreakingHazard();
                break;		
            case "Mine":
                ConvertToExplodingHazard(Singleton<GridManager>.Instance.GetMineStartCount());
                break;
            case "Tiki":
                ConvertToTowerHazard();
                break;
            case "Goo":
                ConvertToSpreadingHazard();
                break;
            case "Oyster":
                ConvertToColorSpawningHazard();
                break;
            default:
                break;
        }
        SpriteObject.color = new Color(1f,1f,1f,1f);
    }

    private bool RemoveSpawningHazard()
    {
        SharedAnimations.PopOff(spawningPieceUpperAnim.gameObject, spawningPieceUpperAnim.sprite.gameObject, spawningPieceUpperAnim.gameObject, spawningPieceUpperAnim.gameObject, spawningPieceUpperAnim.sprite, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        SharedAnimations.PopOff(spawningPieceLowerAnim.gameObject, spawningPieceLowerAnim.sprite.gameObject, spawningPieceLowerAnim.gameObject, spawningPieceLowerAnim.gameObject, spawningPieceLowerAnim.sprite, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        SharedAnimations.PopOff(spawningPieceMiddleAnim.gameObject, spawningPieceMiddleAnim.sprite.gameObject, spawningPieceMiddleAnim.gameObject, spawningPieceMiddleAnim.gameObject, spawningPieceMiddleAnim.sprite, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        
        StartCoroutine(SpawnFromSpawningHazard(.01f));
        HasBeenScored = false;
        return false;
    }

    public void FixChestSpawnedItems()
    {
        if (spriteObject != null)
        {
            spriteObject.color = new Color(1f, 1f, 1f, 1f);
            spriteObject.transform.localRotation = Quaternion.identity;
            spriteObject.transform.localPosition = new Vector3(0f, 0f, 0f);
        }
    }
    #endregion

    #region Coconuts
    public void ConvertToBreakingHazard()
    {
        if (isBreakingHazard)
        {
            return;
        }
        ClearOtherTypes();

        isBreakingHazard = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;
        BaseScore = GameConstants.Scoring.BreakingHazardScore;
        SetBreakingHazardSprites();
    }

    private void ConvertFromBreakingHazard()
    {
        if (!isBreakingHazard)
        {
            return;
        }
        isBreakingHazard = false;
        SpriteObject.renderer.enabled = true;

        Destroy(breakingPieceUpper);
        Destroy(breakingPieceLower);
    }

    void SetBreakingHazardSprites()
    {
        SpriteObject.SetSprite("coconut-full");
        breakingPieceUpper = Instantiate(breakingPieceUpperPrefab);
        breakingPieceUpper.transform.parent = spriteObject.gameObject.transform;
        breakingPieceUpper.transform.localPosition = new Vector3(0f, 0f, -0.02f);
        upperPiece = breakingPieceUpper.GetComponent<AnimationParent>();
        breakingPieceUpper.gameObject.SetActive(false);


        breakingPieceLower = Instantiate(breakingPieceLowerPrefab);
        breakingPieceLower.transform.parent = spriteObject.gameObject.transform;
        breakingPieceLower.transform.localPosition = new Vector3(0f, 0f, -0.01f);
        lowerPiece = breakingPieceLower.GetComponent<AnimationParent>();
        breakingPieceLower.gameObject.SetActive(false);
    }


    private bool OnTouchDownBreakingHazard()
    {
        if (Input.GetKey(KeyCode.O))
        {
            if (!isBreakingHazard)
            {
                ConvertToBreakingHazard();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private bool RemoveBreakingHazard()
    {
        breakingPieceUpper.gameObject.SetActive(true);
        breakingPieceLower.gameObject.SetActive(true);
        SpriteObject.renderer.enabled = false;
        SharedAnimations.PopOff(lowerPiece.gameObject, lowerPiece.sprite.gameObject, lowerPiece.gameObject, lowerPiece.gameObject, lowerPiece.sprite, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        SharedAnimations.PopOff(upperPiece.gameObject, upperPiece.sprite.gameObject, upperPiece.gameObject, upperPiece.gameObject, upperPiece.sprite, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        destroyDelay = 2f;

        return true;
    }

    #endregion

    #region Crabs
    public void ConvertToSwappingHazard()
    {
        if (isSwappingHazard)
        {
            return;
        }
		ConvertToBasic();
		ClearOtherTypes();

		collectableType = eCollectableTypes.SwappingHazard; // your score will be collected by this
		
        isSwappingHazard = true;
        HasBeenMatched = false;

        swappingHazardTop = Instantiate(swappingHazardTopPrefab);
        swappingHazardTop.transform.parent = SpriteObject.gameObject.transform;
        
        swappingHazardTop.transform.localPosition = new Vector3(0, 0, -0.1f);
        swappingHazardTop.transform.localScale = new Vector3(1, 1, 1);
        crabFront = swappingHazardTop.GetComponent<CrabEyeballController>();

        //get a random value 1,4 and assign the matching direction to facingDirection
        //enum array to support enum changes
        Array enumValues = System.Enum.GetValues(typeof(eMoveDirection));
        facingDirection = (eMoveDirection)enumValues.GetValue(1 + Utility.SharedRandom.Next(enumValues.Length - 1));


        BaseScore = GameConstants.Scoring.CrabScore;
        StartCoroutine(SetEyesBasedOnFacingDirection());
    }

    private void ConvertFromSwappingHazard()
    {
        if (!isSwappingHazard)
        {
            return;
        }

        isSwappingHazard = false;
        
        Destroy(swappingHazardTop);

    }

    private bool OnTouchDownSwappingHazard()
    {
        if (Input.GetKey(KeyCode.I))
        {
            if (!isSwappingHazard)
            {
                ConvertToSwappingHazard();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private IEnumerator SetEyesBasedOnFacingDirection(float delay = 0)
    {
        if(delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (willRemoveSwappingHazard)
        {
            yield break;
        }

        switch (facingDirection)
        {
            case eMoveDirection.Down:
                crabFront.SetEyeDirection(CrabEyeballController.EyeDirection.Down);
                break;
            case eMoveDirection.Right:
                crabFront.SetEyeDirection(CrabEyeballController.EyeDirection.Right);
                break;
            case eMoveDirection.Up:
                crabFront.SetEyeDirection(CrabEyeballController.EyeDirection.Up);
                break;
            case eMoveDirection.Left:
                crabFront.SetEyeDirection(CrabEyeballController.EyeDirection.Left);
                break;
            default:
                crabFront.SetEyeDirection(CrabEyeballController.EyeDirection.Front);
                break;
        }
    }

    public bool FindAndSwap()
    {
        bool swapCompleted = false;
        // Should be out of a match
        if (HasBeenMatched)
        {
            return swapCompleted;
        }

        GridPosition pos = GridCoords;
        PieceObject swapPiece = null;
        eMoveDirection dir1 = eMoveDirection.None;
        eMoveDirection dir2 = eMoveDirection.None;

        switch (facingDirection)
        {
            case eMoveDirection.Up:
                //if facing wall, then set to null
                if (pos.y == Singleton<GridManager>.Instance.GridHeight - 1)
                {
                    swapPiece = null;
                }
                else
                {
                    swapPiece = Singleton<GridManager>.Instance.GetPieceForCoordinates(pos.x, pos.y + 1);
                }
                dir1 = eMoveDirection.Left;
                dir2 = eMoveDirection.Right;
                break;
            case eMoveDirection.Right:
                if (pos.x == Singleton<GridManager>.Instance.GridWidth - 1)
                {
                    swapPiece = null;
                }
                else
                {
                    swapPiece = Singleton<GridManager>.Instance.GetPieceForCoordinates(pos.x + 1, pos.y);
                }
                dir1 = eMoveDirection.Up;
                dir2 = eMoveDirection.Down;
                break;
            case eMoveDirection.Down:
                if (pos.y == 0)
                {
                    swapPiece = null;
                }
                else
                {                    
                    swapPiece = Singleton<GridManager>.Instance.GetPieceForCoordinates(pos.x, pos.y - 1);
                }
                dir1 = eMoveDirection.Left;
                dir2 = eMoveDirection.Right;
                break;
            case eMoveDirection.Left:
                if (pos.x == 0)
                {
                    swapPiece = null;
                }
                else
                {
                    swapPiece = Singleton<GridManager>.Instance.GetPieceForCoordinates(pos.x - 1, pos.y);
                }
                dir1 = eMoveDirection.Up;
                dir2 = eMoveDirection.Down;
                break;
        }

        if (swapPiece != null && !swapPiece.IsBlocking() && !swapPiece.isSwappingHazard && !swapPiece.willSwapWithSwappingHazard)
        {
            SwapPieceWithTarget(swapPiece);
            swapCompleted = true;
		}
		
		facingDirection = Utility.RandomBool() ? dir1 : dir2;
		StartCoroutine(SetEyesBasedOnFacingDirection(RemoveDefaultTime));

        return swapCompleted;
    }

    private void SwapPieceWithTarget(PieceObject p)
    {
        p.willSwapWithSwappingHazard = true;
        Singleton<GridManager>.Instance.SwapPieces(this, p, SoundController.ClipName.ShellSwap);
        if (p.isMarshmallow || p.isBottomCollectable)
        {
            Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.CrabEating, 0.1f); 
            SharedAnimations.SpiralAway(p.SpriteObject.gameObject, 0.5f, 1f, 0f);
            p.ClearPiece();
        }
    }


    public bool RemoveSwappingHazard()
    {
        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.CrabRemoved, 0.1f);
        
        willRemoveSwappingHazard = true;
        crabFront.ResetEyes();

        SharedAnimations.PopOff(gameObject, spriteObject.gameObject, gameObject, gameObject, spriteObject, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        destroyDelay = 2f;
        if(Singleton<GridManager>.Instance != null && !countedForLevelCompleation)
        {
            Singleton<GridManager>.Instance.CollectPiece(collectableType);
            countedForLevelCompleation = true;
        }
        return true;
    }
    #endregion

    #region Goo

    public void ConvertToSpreadingHazard(bool instantConvert = false)
    {
        if (isSpreadingHazard)
        {
            return;
        }

        Cell c = Singleton<GridManager>.Instance.GetCellForCoordinates(GridCoords.x, GridCoords.y);
        if (c.AmountOfFrontHazard() > 0)
        {
            return;
        }

        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.GooCreated, 0.1f);

		int currentSpriteId = spriteObject.spriteId;
        ClearOtherTypes();
		spriteObject.SetSprite(currentSpriteId);
        isSpreadingHazard = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;
        BaseScore = GameConstants.Scoring.SpreadingHazardScore;

        spriteObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        spreadingHazardRotation = UnityEngine.Random.Range(0,4) * 90;
        
        if(!instantConvert) {
            spread = Instantiate(spreadPrefab);
            spread.transform.parent = gameObject.transform;
            spread.transform.localPosition = new Vector3(0f, 0f, 0.01f);
            spread.transform.localEulerAngles = new Vector3(0,0,spreadingHazardRotation);

            spread.transform.localScale = new Vector3(Single.Epsilon, Single.Epsilon, Single.Epsilon);
            iTween.ScaleTo(spread, iTween.Hash("scale", Vector3.one, "time", GameConstants.Hazards.GooSpreadTime, "easetype", iTween.EaseType.easeInOutSine, "oncompletetarget",gameObject, "oncomplete", "FixSprites"));

            AViTween.FadeTo(spriteObject.gameObject, 0, 0.4f, 0);
        }
        else
        {
            FixSprites();
        }
    }

    private void FixSprites() {
        spriteObject.SetSprite("goo");
        Color finalColor = spriteObject.color;
        finalColor.a = 1f;
        spriteObject.color = finalColor;
        spriteObject.transform.localEulerAngles = new Vector3(0f, 0f, spreadingHazardRotation);
        spriteObject.gameObject.AddComponent<SqueezePulseAnimation>();
        
        if (spread != null)
        {
            Destroy(spread);
        }
    }

    private void ConvertFromSpreadingHazard()
    {
        if (!isSpreadingHazard)
        {
            return;
        }

        Destroy(spriteObject.gameObject.GetComponent<SqueezePulseAnimation>());
        isSpreadingHazard = false;
        spriteObject.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        Destroy(spread);
    }

    private bool OnTouchDownSpreadingHazard()
    {
        if (Input.GetKey(KeyCode.F))
        {
            if (!isSpreadingHazard)
            {
                ConvertToSpreadingHazard();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private bool RemoveSpreadingHazard()
    {
        SharedAnimations.SpiralAway(SpriteObject.gameObject, 0.5f, 1f, 0f);
        Singleton<GridManager>.Instance.SpreadingHazardWasMatchedThisTurn = true;

        return true;
    }
    #endregion

    #region Goo pipes
    public void ConvertToSpreadingHazardGenerator()
    {
        if (isSpreadingHazardGenerator)
        {
            return;
        }
        ClearOtherTypes();

        isSpreadingHazardGenerator = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;
        BaseScore = GameConstants.Scoring.SpreadingHazardGeneratorScore;

        SpriteObject.SetSprite("goo-pipe");
        generator = Instantiate(generatorPrefab);
        generator.transform.parent = SpriteObject.transform.parent;
        generator.transform.localPosition = new Vector3(0,0,0.01f);
    }

    private void ConvertFromSpreadingHazardGenerator()
    {
        if (!isSpreadingHazardGenerator)
        {
            return;
        }

        isSpreadingHazardGenerator = false;
        Destroy(generator);
    }

    private bool OnTouchDownSpreadingHazardGenerator()
    {
        if (Input.GetKey(KeyCode.G))
        {
            if (!isSpreadingHazardGenerator)
            {
                ConvertToSpreadingHazardGenerator();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private bool RemoveSpreadingHazardGenerator()
    {
        return false;
    }

    public void AddSpreadOptions(ref List<PieceObject> options )
    {
        if (spreadingNeighboursChecked)
        {
            return;
        }
        spreadingNeighboursChecked = true;

        if (GridCoords.y < Singleton<GridManager>.Instance.GridHeight - 1)
        {
            Cell c = Singleton<GridManager>.Instance.GetCellForCoordinates(GridCoords.x, GridCoords.y + 1);
            if (c.FrontHazard == null)
            {
                CheckNeighbour(ref options, Singleton<GridManager>.Instance.GetPieceForCoordinates(GridCoords.x, GridCoords.y + 1));
            }
        }

        if (GridCoords.y >= 1)
        {
            Cell c = Singleton<GridManager>.Instance.GetCellForCoordinates(GridCoords.x, GridCoords.y - 1); 
            if (c.FrontHazard == null)
            {
                CheckNeighbour(ref options, Singleton<GridManager>.Instance.GetPieceForCoordinates(GridCoords.x, GridCoords.y - 1));
            }
        }

        if (GridCoords.x >= 1)
        {
            Cell c = Singleton<GridManager>.Instance.GetCellForCoordinates(GridCoords.x-1, GridCoords.y);
            if (c.FrontHazard == null)
            {
                CheckNeighbour(ref options, Singleton<GridManager>.Instance.GetPieceForCoordinates(GridCoords.x - 1, GridCoords.y));
            }
        }

        if (GridCoords.x < Singleton<GridManager>.Instance.GridWidth - 1)
        {
            Cell c = Singleton<GridManager>.Instance.GetCellForCoordinates(GridCoords.x + 1, GridCoords.y);
            if (c.FrontHazard == null)
            {
                CheckNeighbour(ref options, Singleton<GridManager>.Instance.GetPieceForCoordinates(GridCoords.x + 1, GridCoords.y));
            }
        }

    }

    private static void CheckNeighbour(ref List<PieceObject> options, PieceObject piece)
    {
        if (piece == null)
        {
            return;
        }
        if (piece.isBasic || piece.isSwappingHazard || piece.isColorChangingHazard || piece.isLineRemover || piece.isBomb || piece.isColorRemover)
        {
            options.Add(piece);
        }

        if (piece.isSpreadingHazard) // recurse
        {
            piece.AddSpreadOptions(ref options);
        }
    }
    #endregion

    #region Mines
    public void ConvertToExplodingHazard(int startCount = 5)
    {
        if (isExplodingHazard)
        {
            return;
        }
        ClearOtherTypes();

        isExplodingHazard = true;
        HasBeenMatched = false;
        movesUntilExplode = startCount;
        maxMoves = startCount;
        PieceType = ePieceType.Unmatching;
        BaseScore = GameConstants.Scoring.ExplodingHazardScore;
        SpriteObject.SetSprite("mine");
        moveDisplay = Instantiate(moveDisplayPrefab);
        Vector3 pos = moveDisplay.transform.localPosition;
        moveDisplay.transform.parent = spriteObject.transform;
        moveDisplay.transform.localPosition = pos;
        moveDisplayText = moveDisplay.GetComponent<tk2dTextMesh>();
        moveDisplayText.text = movesUntilExplode.ToString();
    }

    private void ConvertFromExplodingHazard()
    {
        if (!isExplodingHazard)
        {
            return;
        }
        isExplodingHazard = false;
        Destroy(moveDisplay);
    }

    private bool OnTouchDownExplodingHazard()
    {
        if (Input.GetKey(KeyCode.P))
        {
            if (!isExplodingHazard)
            {
                ConvertToExplodingHazard();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    public void DecrementCounter()
    {
        if (incrementedThisTurn)
        {
            incrementedThisTurn = false;
            return;
        }
        movesUntilExplode--;
        moveDisplayText.text = movesUntilExplode.ToString();
        if (movesUntilExplode <= 0)
        {
            ExplodeExplodingHazard();
        }
    }

    public void IncrementCounter(int i)
    {
        if (incrementedThisTurn)
        {
            return;
        }
        incrementedThisTurn = true;
        movesUntilExplode += i;
        movesUntilExplode = Mathf.Min(movesUntilExplode, maxMoves);
        moveDisplayText.text = movesUntilExplode.ToString();
    }

    private bool RemoveExplodingHazard()
    {
        IncrementCounter(GameConstants.Hazards.MineIncreaseAmount);
        HasBeenScored = false;
        return false;
    }

    private void ExplodeExplodingHazard()
    {
        Singleton<SoundController>.Instance.PlayNonStackedSoundClip(SoundController.ClipName.MineExplosion, 0.1f);
        ParticleSystem blast = Singleton<ParticleManager>.Instance.pieceEffects.explodingHazard;
        Vector3 locationBlast = transform.position;
        locationBlast.z = -3f;
        Instantiate(blast, locationBlast, Quaternion.identity);
        StartCoroutine(FailAfterDelay(0.8f));
    }

    private IEnumerator FailAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        Singleton<GridManager>.Instance.ExplosionFailedLevel();
    }
    #endregion

    #region Oysters
    public void ConvertToColorSpawningHazard()
    {
        if (isColorSpawningHazard)
        {
            return;
        }
        
        ClearOtherTypes();
        isColorSpawningHazard = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;
        BaseScore = GameConstants.Scoring.OysterScore;

        SpriteObject.renderer.enabled = false;
        CreateColorSpawningPiecePrefabs();
    }

    private void ConvertFromColorSpawningHazard()
    {
        if (!isColorSpawningHazard)
        {
            return;
        }
        isColorSpawningHazard = false;
        SpriteObject.renderer.enabled = true;
        Destroy(colorSpawningPieceUpper, 2f);
        Destroy(colorSpawningPieceLower, 2f);
    }

    private void CreateColorSpawningPiecePrefabs()
    {
        colorSpawningPieceUpper = Instantiate(colorSpawningPieceUpperPrefab);
        colorSpawningPieceUpper.transform.parent = gameObject.transform;
        colorSpawningPieceUpper.transform.localPosition = new Vector3(0f, 0f, -0.02f);
        colorSpawningPieceUpperAnim = colorSpawningPieceUpper.GetComponent<AnimationParent>();

        colorSpawningPieceLower = Instantiate(colorSpawningPieceLowerPrefab);
        colorSpawningPieceLower.transform.parent = gameObject.transform;
        colorSpawningPieceLower.transform.localPosition = new Vector3(0f, 0f, -0.01f);
        colorSpawningPieceLowerAnim = colorSpawningPieceLower.GetComponent<AnimationParent>();
    }

    private bool OnTouchDownColorSpawningHazard()
    {
        if (Input.GetKey(KeyCode.H))
        {
            if (!isColorSpawningHazard)
            {
                ConvertToColorSpawningHazard();
            }
            else
            {
                ConvertToBasic();
                Destroy(colorSpawningPieceUpper);
                Destroy(colorSpawningPieceLower);
            }
            return true;
        }
        return false;
    }

    private IEnumerator SpawnFromColorSpawningHazard(float delay)
    {
        yield return new WaitForSeconds(delay);
        ConvertToOysterPearl();
        SharedAnimations.SpawnIn(spriteObject.gameObject, 1f, false);
    }
    
    private bool RemoveColorSpawningHazard()
    {
        SharedAnimations.PopOff(colorSpawningPieceUpperAnim.gameObject, colorSpawningPieceUpperAnim.sprite.gameObject, colorSpawningPieceUpperAnim.gameObject, colorSpawningPieceUpperAnim.gameObject, colorSpawningPieceUpperAnim.sprite, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        SharedAnimations.PopOff(colorSpawningPieceLowerAnim.gameObject, colorSpawningPieceLowerAnim.sprite.gameObject, colorSpawningPieceLowerAnim.gameObject, colorSpawningPieceLowerAnim.gameObject, colorSpawningPieceLowerAnim.sprite, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        StartCoroutine(SpawnFromColorSpawningHazard(.5f));
        HasBeenScored = false;
        return false;
    }

    #endregion

    #region Oyster Pearls
    public void ConvertToOysterPearl()
    {
        if (isOysterPearlHazard)
        {
            return;
        }
        ClearOtherTypes();
    
        isOysterPearlHazard = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;
        BaseScore = GameConstants.Scoring.OysterPearlScore;
        SetOysterPearlSprites();
    }

    private void ConvertFromOysterPearlHazard()
    {
        if (!isOysterPearlHazard)
        {
            return;
        }
        isOysterPearlHazard = false;
        SpriteObject.renderer.enabled = true;
    }


    private void SetOysterPearlSprites()
    {
        SpriteObject.SetSprite("oyster-pearl");
    }


    private bool OnTouchOysterPearlHazard()
    {
        if (Input.GetKey(KeyCode.X))
        {
            if (!isOysterPearlHazard)
            {
                ConvertToOysterPearl();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private bool RemoveOysterPearl()
    {
        SharedAnimations.PopOff(gameObject, spriteObject.gameObject, gameObject, gameObject, spriteObject, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        return true;
    }
    #endregion

    #region Magic Pearls
    public void ConvertToColorChangingHazard()
    {
        if (isColorChangingHazard)
        {
            return;
        }
        ClearOtherTypes();

        isColorChangingHazard = true;
        HasBeenMatched = false;
        BaseScore = GameConstants.Scoring.ColorChangingHazardScore;

        CreateColorChangingPrefabs();
    }

    private void ConvertFromColorChangingHazard()
    {
        if (!isColorChangingHazard)
        {
            return;
        }
        isColorChangingHazard = false;
        SpriteObject.renderer.enabled = true;

        Destroy(colorChanger);
    }

    private void CreateColorChangingPrefabs()
    {
        SpriteObject.renderer.enabled = false;
        colorChanger = Instantiate(colorChangingHazardPrefab);
        colorChanger.transform.parent = spriteObject.gameObject.transform;
        colorChanger.transform.localPosition = new Vector3(0f, 0f, -0.01f);
        colorChangingHazardController = colorChanger.GetComponent<ColorChangingHazardController>();

        nextColor = GetNextColor(PieceType);
        colorChangingHazardController.ChangeToColor(PieceType, nextColor);
    }

    private bool OnTouchDownColorChangingHazard()
    {
        if (Input.GetKey(KeyCode.S))
        {
            if (!isColorChangingHazard)
            {
                ConvertToColorChangingHazard();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private ePieceType GetNextColor(ePieceType exclusion)
    {
        //have to hard code this i'm afraid
        List<ePieceType> options = new List<ePieceType>
        {
            ePieceType.Red,
            ePieceType.Blue,
            ePieceType.Green,
            ePieceType.Yellow,
            ePieceType.Orange,
            ePieceType.Purple,
        };
        options.Remove(exclusion); 
        return options[UnityEngine.Random.Range(0, options.Count())];
    }
    
    public void ChangeColor()
    {
        ePieceType currentColor = nextColor;
        nextColor = GetNextColor(currentColor);
        pieceType = currentColor;
        colorChangingHazardController.ChangeToColor(currentColor, nextColor);
    }


    private bool RemoveColorChangingHazard()
    {
        SharedAnimations.PopOff(gameObject, spriteObject.gameObject, gameObject, gameObject, spriteObject, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        return true;
    }
    #endregion

    #region Stackable Hazards
    public void ConvertToStackableHazard(int height)
    {
        if (isStackableHazard)
        {
            return;
        }
        ClearOtherTypes();
        
        isStackableHazard = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;
        spriteObject.enabled = false;
        
        BaseScore = GameConstants.Scoring.StoneScore;
        RemainingInStack = height;
        hazardStack = new AnimationParent[4];
        for (int i = 0; i < 4; i++) 
        {

            GameObject stone = Instantiate(stackableHazardPrefab);
            stone.name = "Stackable" + i;
            stone.transform.parent = spriteObject.gameObject.transform;
            stone.transform.localPosition = new Vector3(0, 0, -0.1f*(i+1));
            stone.layer = LayerMask.NameToLayer("Grid");
            AnimationParent a = stone.GetComponent<AnimationParent>();
            a.sprite.SetSprite("stone01");
            a.gameObject.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-30f, 30));
            stone.SetActive(false);
            hazardStack[i] = a;
        }

        SetSpritesBasedOnHeight();
    }
    private void ConvertFromStackableHazard()
    {
        if (!isStackableHazard)
        {
            return;
        }

        for (int i = 0; i < 4; i++) 
        {
            Destroy(hazardStack[i].gameObject);
        }
        hazardStack = null;
        isStackableHazard = false;
        spriteObject.enabled = true;
    }
    private bool OnTouchDownStackableHazard()
    {
        if (Input.GetKey(KeyCode.T))
        {
            if (!isStackableHazard)
            {
                ConvertToStackableHazard(1);
            }
            else
            {
                if (RemainingInStack < 5)
                {
                    RemainingInStack++;
                    SetSpritesBasedOnHeight();
                }
                else
                {
                    ConvertToBasic();
                }
            }
            return true;
        }
        return false;
    }


    void SetSpritesBasedOnHeight()
    {
        spriteObject.SetSprite("stone01");
        spriteObject.gameObject.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-30f, 30));
        for (int i = 0; i < 4; i++)
        {
            AnimationParent a = hazardStack[i];
            a.gameObject.SetActive(i + 1 < RemainingInStack);
            a.gameObject.transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-30f, 30));
            if (i == 0) a.sprite.SetSprite("stone02");
            if (i == 1) a.sprite.SetSprite("stone03");
            if (i == 2) a.sprite.SetSprite("stone04");
            if (i == 3) a.sprite.SetSprite("stone05");
        }
    }

    
    //This is used on the delay of match corrections.
    IEnumerator RemoveFromStackAfterDelay(float removeDelay)
    {
        yield return new WaitForSeconds(removeDelay);
        RemoveFromStack();
    }

    private bool RemoveFromStack()
    {
        RemainingInStack--;
        if (RemainingInStack < 0)
        {
            return false;
        }
        else if (RemainingInStack == 0)
        {
            SharedAnimations.PopOff(gameObject, spriteObject.gameObject, gameObject, gameObject, spriteObject, delegate(object a) { HasBeenMatched = false; }, 2f, 0f, -1f, 0.8f, 2f, 1f);
            HasBeenScored = false;
            return true;
        }
        else
        {
            HasBeenScored = false;
            RemoveStackableHazardLayer();
        }
        return false;
    }

    public void RemoveStackableHazardLayer()
    {
        AnimationParent a = hazardStack[RemainingInStack - 1];
        SharedAnimations.PopOff(a.gameObject, a.sprite.gameObject, a.gameObject, a.gameObject, a.sprite, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
    }
    #endregion

    #region Tiki
    public void ConvertToTowerHazard()
    {
        if (isTowerHazard)
        {
            return;
        }
        ClearOtherTypes();
    
        isTowerHazard = true;
        HasBeenMatched = false;

        spriteObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        
        BaseScore = GameConstants.Scoring.TowerHazardScore;
        SetTowerHazardSprites();
    }

    private void ConvertFromTowerHazard()
    {
        if (!isTowerHazard)
        {
            return;
        }
        isTowerHazard = false;
    }

    private void SetTowerHazardSprites()
    {

        switch (PieceType)
        {
            case ePieceType.Red:
                SpriteObject.SetSprite("tiki-red");
                break;
            case ePieceType.Green:
                SpriteObject.SetSprite("tiki-green");
                break;
            case ePieceType.Blue:
                SpriteObject.SetSprite("tiki-blue");
                break;
            case ePieceType.Yellow:
                SpriteObject.SetSprite("tiki-yellow");
                break;
            case ePieceType.Orange:
                SpriteObject.SetSprite("tiki-orange");
                break;
            case ePieceType.Purple:
                SpriteObject.SetSprite("tiki-purple");
                break;
        }
    }


    private bool OnTouchDownTowerHazard()
    {
        if (Input.GetKey(KeyCode.D))
        {
            if (!isTowerHazard)
            {
                ConvertToTowerHazard();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private bool RemoveTowerHazard()
    {
        SharedAnimations.PopOff(gameObject, SpriteObject.gameObject, gameObject, gameObject, SpriteObject, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
        destroyDelay = 2f;
        return true;
    }
    #endregion

    #region Turtles
    public void ConvertToTurtleHazard()
    {
        if (isTurtleHazard)
        {
            return;
        }
        ClearOtherTypes();

        isTurtleHazard = true;
        HasBeenMatched = false;
        PieceType = ePieceType.Unmatching;

        BaseScore = GameConstants.Scoring.TurtleScore;
        SetTurtleSprites();
    }

    private void ConvertFromTurtleHazard()
    {
        if (!isTurtleHazard)
        {
            return;
        }
        
        isTurtleHazard = false;
        SpriteObject.renderer.enabled = true;

        Destroy(turtleHead.gameObject);
        Destroy(turtleBody);
    }

    void SetTurtleSprites()
    {
        SpriteObject.renderer.enabled = false;

        turtleBody = Instantiate(turtleBodyPrefab);
        turtleBody.transform.parent = spriteObject.gameObject.transform;
        turtleBody.transform.localPosition = new Vector3(0, 0, 0);

        GameObject head = Instantiate(turtleHeadPrefab);
        turtleHead = head.GetComponent<AnimationParent>();
        turtleHead.transform.parent = spriteObject.gameObject.transform;
        turtleHead.transform.localPosition = new Vector3(0, -0.34f, -0.02f);
        turtleHead.gameObject.transform.localScale = new Vector3(.5f, .5f, 1);
		
		Color col = turtleHead.sprite.color;
		col.a = 0;
		turtleHead.sprite.color = col;
    }

    public void UpdateTurtleEndMove()
    {
        if (isHeadOut)
        {
            if (matchedThisTurn)
            {
                matchedThisTurn = false;
            }
            else
            {
                HideHead();
                isHeadOut = false;
            }
        }
    }

    private bool OnTouchDownTurtleHazard()
    {
        if (Input.GetKey(KeyCode.C))
        {
            if (!isTurtleHazard)
            {
                ConvertToTurtleHazard();
            }
            else
            {
                ConvertToBasic();
            }
            return true;
        }
        return false;
    }

    private void ShowHead()
    {
        Hashtable ht = iTween.Hash("delay", 0, "x", 1, "y", 1, "z", 1, "time", 0.2f, "easetype", iTween.EaseType.linear);
        iTween.ScaleTo(turtleHead.gameObject, ht);
        AViTween.FadeTo(turtleHead.sprite.gameObject, 1, 0.1f, 0.1f);
    }


    private void HideHead()
    {
        Hashtable ht = iTween.Hash("delay", 0, "x", .5f, "y", .5f, "z", 1, "time", 0.2f, "easetype", iTween.EaseType.linear);
        iTween.ScaleTo(turtleHead.gameObject, ht);
        AViTween.FadeTo(turtleHead.sprite.gameObject, 0, 0.1f, 0.1f);
    }

    private bool RemoveTurtleHazard(bool boosterUpUsed)
    {
        if (isHeadOut)
        {
            SharedAnimations.PopOff(gameObject, spriteObject.gameObject, gameObject, gameObject, spriteObject, null, 2f, 0f, -1f, 0.8f, 2f, 1f);
            destroyDelay = 2f;
            return true;
        }
        
        ShowHead();
		HasBeenMatched = false;
        HasBeenScored = false;
        isHeadOut = true;
        
        if(!boosterUpUsed)
        {
            matchedThisTurn = true;
        }

        return false;
    }

    #endregion
}
