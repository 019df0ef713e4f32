/*
 * Represents one grid square together with its BackgroundCell and any hazard handlers on it.
 * CreateBackgroundCell sets the coordinates, spawns and lays out the background, and flags the
 * grid's outer edges as space for the border builder. Each hazard handler is instantiated from its
 * prefab on the first Add call, parented to this cell's parent, and reused afterwards. Query
 * methods forward to the handlers and return defaults when a handler is absent. In edit mode, a
 * BoxCollider lets a mouse release toggle the cell and report the change to GridManager.
 */
using UnityEngine;
using System;
using XMLDatabaseManager;
using TorriRo;

[System.Serializable]
public class Cell : MonoBehaviour
{
	/// <summary>
	/// Prefabs instantiated by the Create methods below; each handler is built only on the first
	/// request and then kept.
	/// </summary>
	public BackgroundCell backgroundCellPrefab;
	public GameObject depthMaskPrefab;
	public GameObject rearHazard;
	public GameObject frontHazard;
	public GameObject driftwoodHarard;
	public GameObject whirlPoolHazard;
	public GameObject inPortalHazard;
	public GameObject outPortalHazard;
	public GameObject currentHazard;
	
	/// <summary>
	/// Set by CreateBackgroundCell; current and whirlpool handlers copy it when created, so
	/// CreateBackgroundCell should run before they are added.
	/// </summary>
	public GridPosition GridCoordinates { get; protected set; }
	public BackgroundCell BackgroundCell { get; set; }	

	public RearHazardHandler RearHazard { get; set; }
	
	public FrontHazardHandler FrontHazard { get; set; }
	
	public CurrentHazardHandler CurrentHazard { get; set; }
	
	public DriftwoodHazardHandler DriftwoodHazard { get; set; }
	
	public WhirlpoolHazardHandler WhirlpoolHazard { get; set; }
	
	public OutPortalHazardHandler OutPortalHazard { get; set; }
	
	public InPortalHazardHandler InPortalHazard { get; set; }

	
	private bool hasStarted;
	private BoxCollider col;
	
	private int currentAmountOfCurrentHazard;
	private int currentAmountOfWhirlpoolHazard;
	private int currentAmountOfInPortalHazard;
	private int currentAmountOfOutPortalHazard;

	/// <summary>
	/// Static, so every cell shares one size taken from the first background cell ever created, and
	/// all later cells are laid out with it.
	/// </summary>
	private static float squareWidth;
	private static float squareHeight;

    public static string DisabledIndicator = "x";
    public static string EmptyIndicator = "o";

    public bool HasInPortal()
    {
        return InPortalHazard != null;
    }

    public bool HasOutPortal()
    {
        return OutPortalHazard != null;
    }

    /// <summary>
    /// An in-portal wins when both kinds exist; -1 means the cell has no portal.
    /// </summary>
    public int getPortalID()
    {
        if (HasInPortal()) return InPortalHazard.GetID();

        if (HasOutPortal()) return OutPortalHazard.GetID();

        return -1;
    }

    /// <summary>
    /// Writes the same ID to both handlers when the cell holds both kinds of portal, and does
    /// nothing when it has neither.
    /// </summary>
    public void SetPortalID(int portalID)
    {
        if (HasInPortal())
        {
            InPortalHazard.SetID(portalID);
        }

        if (HasOutPortal())
        {
            OutPortalHazard.SetID(portalID);
        }
    }

    public enum Direction
    {
        UP,
        DOWN,
        LEFT,
        RIGHT
    }

    /// <summary>
    /// Unlike getPortalID, the out-portal takes precedence here; a cell with no portal reports UP.
    /// </summary>
    public Direction GetPortalDirection()
    {
        if (HasOutPortal())
        {
            return OutPortalHazard.GetDirection();
        }

        if (HasInPortal())
        {
            return InPortalHazard.GetDirection();
        }

        return Direction.UP;
    }

    public void AddInPortal()
    {
        CreateInPortalHazard();
    }

    public void AddOutPortal()
    {
        CreateOutPortalHazard();
    }

    public void SetPortalDirection(Direction direction)
    {
        if (HasInPortal())
        {
            InPortalHazard.SetDirection(direction);
        }

        if (HasOutPortal())
        {
            OutPortalHazard.SetDirection(direction);
        }
    }

    /// <summary>
    /// An existing handler is reused, so repeated AddOutPortal calls make only one. The object goes
    /// under this cell's parent, not the cell, at that parent's x/y origin and local z -0.9.
    /// </summary>
    private void CreateOutPortalHazard()
    {
        if (OutPortalHazard == null)
        {
            GameObject hazardObject = Instantiate(outPortalHazard);
            hazardObject.transform.parent = transform.parent;
            hazardObject.transform.localPosition = new Vector3(0,0,-0.9f);
            OutPortalHazard = hazardObject.GetComponent<OutPortalHazardHandler>();
        }
    }
    private void CreateInPortalHazard()
    {
        if (InPortalHazard == null)
        {
            GameObject hazardObject = Instantiate(inPortalHazard);
            hazardObject.transform.parent = transform.parent;
            hazardObject.transform.localPosition = new Vector3(0,0,-0.9f);
            InPortalHazard = hazardObject.GetComponent<InPortalHazardHandler>();
        }
    }

    public void SetCurrentDirection(CurrentHazardHandler.Direction direction)
    {
        if (CurrentHazard != null)
        {
            CurrentHazard.SetDirection(direction);
        }
    }

    public bool HasCurrent()
    {
        return CurrentHazard != null;
    }

    /// <summary>
    /// There is no null check, so callers must confirm HasCurrent first.
    /// </summary>
    public CurrentHazardHandler.Direction GetCurrentDirection()
    {
        return CurrentHazard.GetCurrentDirection();
    }

    /// <summary>
    /// Returns true only when a new handler was made; AddCurrent ignores the result.
    /// </summary>
    private bool CreateCurrentHazard()
    {
        if (CurrentHazard == null)
        {
            GameObject hazardObject = Instantiate(currentHazard);
            hazardObject.transform.parent = transform.parent;
            hazardObject.transform.localPosition = new Vector3(0,0,-0.01f);
            CurrentHazard = hazardObject.GetComponent<CurrentHazardHandler>();
            CurrentHazard.SetGridCoord(GridCoordinates);
            return true;
        }

        return false;
    }

    public void AddCurrent()
    {
        CreateCurrentHazard();
    }

    public bool HasWhirlpoolCCW()
    {
        return WhirlpoolHazard != null && !WhirlpoolHazard.IsCW();
    }

    public bool HasWhirlpoolCW()
    {
        return WhirlpoolHazard != null && WhirlpoolHazard.IsCW();
    }

    /// <summary>
    /// Creation is skipped if a whirlpool already exists, so calling this on a clockwise whirlpool
    /// switches its direction rather than adding a second one.
    /// </summary>
    public void AddWhirlPoolCCW()
    {
        CreateWhirlPoolHazard();
        WhirlpoolHazard.SetCCW();
    }

    public void AddWhirlPoolCW()
    {
        CreateWhirlPoolHazard();
        WhirlpoolHazard.SetCW();
    }

    private bool CreateWhirlPoolHazard()
    {
        if (WhirlpoolHazard == null)
        {
            GameObject hazardObject = Instantiate(whirlPoolHazard);
            hazardObject.transform.parent = transform.parent;
            hazardObject.transform.localPosition = new Vector3(0, 0, -0.01f);
            WhirlpoolHazard = hazardObject.GetComponent<WhirlpoolHazardHandler>();
            WhirlpoolHazard.SetGridCoord(GridCoordinates);
            return true;
        }

        return false;
    }

    public void HandleWhirlpool()
    {
        if (WhirlpoolHazard != null)
        {
            WhirlpoolHazard.HandleWhirlpool();
        }
    }

    public bool HasBottomDriftWood()
    {
        return DriftwoodHazard != null && DriftwoodHazard.HasBottom();
    }

    public bool HasRightDriftWood()
    {
        return DriftwoodHazard != null && DriftwoodHazard.HasRight();
    }

    /// <summary>
    /// Keeps the prefab's own z while centring x and y on the parent's origin; the other hazards
    /// set z explicitly.
    /// </summary>
    private void CreateDriftwoodHazardPrefab()
    {
        if (DriftwoodHazard == null)
        {
            GameObject hazardObject = Instantiate(driftwoodHarard);

            //add it to this grid object
            hazardObject.transform.parent = transform.parent;
            hazardObject.transform.localPosition = new Vector3(0, 0, hazardObject.transform.localPosition.z);
           
            DriftwoodHazard = hazardObject.GetComponent<DriftwoodHazardHandler>();
        }
    }

    /// <summary>
    /// The HasBottom check turns ToggleBottom into a set, so repeated calls leave the bottom piece
    /// on instead of flipping it off.
    /// </summary>
    public void AddDriftwoodBottom()
    {
        CreateDriftwoodHazardPrefab();
        if (!DriftwoodHazard.HasBottom())
        {
            DriftwoodHazard.ToggleBottom();
        }
    }

    public void AddDriftwoodRight()
    {
        CreateDriftwoodHazardPrefab();
        if (!DriftwoodHazard.HasRight())
        {
            DriftwoodHazard.ToggleRight();
        }
    }

    // Use this for initialization
    void Start ()
    {
        if (hasStarted)
        {
            return;
        }

        hasStarted = true;
        CreateCollider();
	}

    /// <summary>
    /// The BoxCollider is added once and reused. Its enabled state copies
    /// GridManager.Instance.GridCellsEditable at call time, so a later change to that setting needs
    /// another call to take effect.
    /// </summary>
    public void CreateCollider()
    {
        if (col == null)
        {
            col = gameObject.AddComponent<BoxCollider>();
        }
        col.enabled = GridManager.Instance.GridCellsEditable;
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, but clearing col makes TouchIsColliding fail at
    /// once; CreateCollider can add a fresh collider later.
    /// </summary>
    public void RemoveCollider()
    {
        Destroy(col);
        col = null;
    }

    // Update is called once per frame
    void Update()
    {
        // Every cell polls this each frame; TouchIsColliding replaces the converted point's z with
        // the cell's own z, so the bounds test is made in the cell's plane.
        if (Input.GetMouseButtonUp(0) && TouchIsColliding(Camera.main.ScreenToWorldPoint(Input.mousePosition)))
        {
            MouseUp();
        }
	}

    private bool TouchIsColliding(Vector3 touchPos)
    {
        touchPos.z = transform.position.z; // No depth
        return col != null && col.enabled && col.bounds.Contains(touchPos);
    }

    /// <summary>
    /// Flips the cell and then reads the new state: a newly enabled cell asks GridManager to add a
    /// cell and piece before enabling it, and a newly disabled cell has them removed before it is
    /// disabled.
    /// </summary>
    private void MouseUp()
    {
        SetCellEnabled(!CellIsEnabled());
        if (CellIsEnabled())
        {
            GridManager.Instance.AddCellAndPieceAtPosition(GridCoordinates.x, GridCoordinates.y);
            GridManager.Instance.EnableCell(GridCoordinates.x, GridCoordinates.y);
        }
        else
        {
            GridManager.Instance.RemoveCellAndPieceAtPosition(GridCoordinates.x, GridCoordinates.y);
            GridManager.Instance.DisableCell(GridCoordinates.x, GridCoordinates.y);
        }
	}

	/// <summary>
	/// pieceVerticalSpacing is written only while the static size is still 0, that is on the very
	/// first call in the process, and is left untouched on every later call.
	/// </summary>
	public void CreateBackgroundCell (GameObject parent, int x, int y, float gridWidth, float gridHeight, ref float pieceVerticalSpacing)
	{
		GridCoordinates = new GridPosition(x, y);
		
		//add a background cell
		BackgroundCell backgroundCell = Instantiate(backgroundCellPrefab, transform.position, Quaternion.identity);
		backgroundCell.name = "Cell " + (x+1);
		backgroundCell.Reset ();
		backgroundCell.transform.parent = parent.transform;
		
		if(squareWidth == 0)
		{
			squareWidth = backgroundCell.GetWidth();
			squareHeight = backgroundCell.GetHeight();
			
			pieceVerticalSpacing = squareHeight;
		}
		
		backgroundCell.SetAlternateColour(IsGridPositionAlternate(x, y));		
		backgroundCell.SetGridCoordinates(x, y);
		// Centres the grid on parent's origin: with gridWidth 8 and squareWidth 1, x 0 sits at 1 *
		// (0 + 0.5 - 4) = -3.5 and x 7 sits at 3.5.
		backgroundCell.transform.localPosition = new Vector3(squareWidth * (x + 0.5f - ((gridWidth) / 2) ), squareHeight * (y + 0.5f - ((gridHeight) / 2)), 0.0f);
		BackgroundCell = backgroundCell;
		
		//add any adjacent spaces
		
		if(x == 0)
		{
			// Positions outside the grid count as space, which is what makes BorderGenerator draw
			// around the outer edge; a corner cell such as (0, 0) gets flags from both its column
			// and row checks.
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.Left);
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.BottomLeft);
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.TopLeft);
		}
		// The int x is compared with the float gridWidth - 1, so this matches only when gridWidth
		// is a whole number.
		if(x == gridWidth - 1)
		{
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.Right);
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.BottomRight);
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.TopRight);
		}
		if(y == 0)
		{
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.Bottom);
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.BottomRight);
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.BottomLeft);
		}
		if(y == gridHeight - 1)
		{
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.Top);
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.TopLeft);
			backgroundCell.AddAdjacentSpace(BackgroundCell.eAdjacentSpace.TopRight);
		}
		
	}

	/// <summary>
	/// Rear hazards sit at local z -0.01 at the parent's origin.
	/// </summary>
	private void CreateRearHazardPrefab()
	{		
		if (RearHazard == null)
		{
			GameObject hazardObject = Instantiate(rearHazard, Vector3.zero, Quaternion.identity);
			
			//add it to this grid object
			hazardObject.transform.parent = transform.parent;
			hazardObject.transform.localPosition = new Vector3(0,0,-0.01f);
			RearHazard = hazardObject.GetComponent<RearHazardHandler>();
		}
	}
	
	/// <summary>
	/// Every call forwards amount to the same handler, so repeated calls go through
	/// RearHazardHandler.CreateHazard rather than creating new objects.
	/// </summary>
	public void AddRearHazard(int amount)
	{
		CreateRearHazardPrefab();

        RearHazard.CreateHazard(amount);
	}

	public void RemoveRearHazardLayer()
	{
		if (RearHazard != null)
		{
			RearHazard.RemoveLayer();
		}
	}

	public int AmountOfRearHazard()
	{
		if (RearHazard != null)
		{
			return RearHazard.AmountOfHazard;		
		}
		return 0;
	}

	private void CreateFrontHazardPrefab()
	{		
		if (FrontHazard == null)
		{
			GameObject hazardObject = Instantiate(frontHazard);
			
			//add it to this grid object
			hazardObject.transform.parent = transform.parent;
			hazardObject.transform.localPosition = new Vector3(0,0,hazardObject.transform.localPosition.z);
			FrontHazard = hazardObject.GetComponent<FrontHazardHandler>(); 
		}
	}
	
	public void AddFrontHazard(int amount)
	{
		CreateFrontHazardPrefab();
		
		FrontHazard.CreateHazard(amount);
	}

    /// <summary>
    /// Returns the handler's result, or false when there is no front hazard; the rear version
    /// returns nothing.
    /// </summary>
    public bool RemoveFrontHazardLayer()
    {
        if (FrontHazard != null)
        {
            return FrontHazard.RemoveLayer();
        }

        return false;
    }

    public int AmountOfFrontHazard()
    {
        if (FrontHazard != null)
        {
            return FrontHazard.AmountOfHazard;
        }

        return 0;
    }
	
    /// <summary>
    /// Checkerboard test that is true when x and y have the same parity, e.g. (0, 0) and (1, 1) but
    /// not (1, 0). C#'s % gives -1 for odd negatives, so a negative odd x never matches.
    /// </summary>
    private static bool IsGridPositionAlternate(int x, int y)
    {
        bool alt = false;
        if (x % 2 == 0)
        {
            if (y % 2 == 0)
            {
                alt = true;
            }
        } 
        else 
        {
            if (y % 2 == 1)
            {
                alt = true;
            }
        }

        return alt;
	}
	
	/// <summary>
	/// Relies on BackgroundCell, which exists only after CreateBackgroundCell.
	/// </summary>
	public bool CellIsEnabled()
	{
		return BackgroundCell.CellIsEnabled;
	}

    public void SetCellEnabled(bool b)
    {
        BackgroundCell.SetCellEnabled(b);
    }

    public void AddAdjacentSpace(BackgroundCell.eAdjacentSpace space)
    {
        BackgroundCell.AddAdjacentSpace(space);
    }

    public void RemoveAdjacentSpace(BackgroundCell.eAdjacentSpace space)
    {
        BackgroundCell.RemoveAdjacentSpace(space);
    }

    /// <summary>
    /// Any front hazard layer blocks the cell on its own. Otherwise the piece GridManager holds
    /// here decides, and an empty cell is not blocked.
    /// </summary>
    public bool IsBlocked()
    {
        if (AmountOfFrontHazard() > 0)
        {
            return true;
        }

        PieceObject pieceObject = GridManager.Instance.GetPieceForCoordinates(GridCoordinates.x, GridCoordinates.y);

        if (pieceObject != null && pieceObject.IsBlocking())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only for an enabled, unblocked cell that holds a piece which is none of the hazard
    /// kinds checked below.
    /// </summary>
    public bool ShouldShuffle()
    {
        PieceObject pieceObject = GridManager.Instance.GetPieceForCoordinates(GridCoordinates.x, GridCoordinates.y);
        if (CellIsEnabled() == false)
        {
            return false;
        }

        if (IsBlocked())
        {
            return false;
        }
                
        if (pieceObject == null)
        {
            return false;
        }

        if (pieceObject.IsHazard())
        {
            return false;
        }

        if (pieceObject.isExplodingHazard)
        {
            return false;
        }

        if (pieceObject.isOysterPearlHazard)
        {
            return false;
        }

        if (pieceObject.isColorSpawningHazard)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// GetComponentInChildren also checks BackgroundCell's own object, and by default only searches
    /// active objects.
    /// </summary>
    public bool HasBottomCollector()
    {
        BottomCollector collector = BackgroundCell.GetComponentInChildren<BottomCollector>();

        return collector != null;
    }
}
