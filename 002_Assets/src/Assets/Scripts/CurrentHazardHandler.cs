/*
 * Moves board pieces one step along a loop of current cells each turn. Each current cell first
 * links itself to its downstream neighbour with CalculateToAndFrom. Once every cell has done so,
 * the last cell of each chain closes the loop back to the chain's first cell through a portal in
 * CalculateToAndFromWithPortal. SetUpCurrentVisuals then picks the straight, corner or fade
 * animation from those links. HandleCurrent walks the loop upstream through fromCell, shifts every
 * piece one cell downstream, and marks the board dirty after the tweens finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using TorriRo;

public class CurrentHazardHandler : HazardBase {

	
	/// <summary>
	/// Downstream cell this current pushes into. For the last cell of a chain it becomes the
	/// chain's first cell.
	/// </summary>
	public GridPosition toCell;
	/// <summary>
	/// Upstream cell feeding this one. It stays offGrid until an upstream neighbour or the closing
	/// portal sets it. FindBeginningCell treats offGrid as the start of a chain.
	/// </summary>
	public GridPosition fromCell = offGrid;
	/// <summary>
	/// Set when no current cell lies in this cell's direction, so pieces leave through a portal
	/// here.
	/// </summary>
	public bool toPortal= false;
	/// <summary>
	/// Set on the first cell of a chain when the end cell links back to it.
	/// </summary>
	public bool startPortal= false;
	/// <summary>
	/// True when the chain's end and start cells touch. In that case no fade animations are played.
	/// </summary>
	public bool startEndAreAdjsent;
	/// <summary>
	/// HandleCurrent sets this on every cell of the loop it moves, so other cells of the same loop
	/// do not move it again. Nothing here clears it.
	/// </summary>
	public bool processedThisTurn = false;
	private GridPosition coordinates;
	
	/// <summary>
	/// Values start at 1, so SetDirection turns (value - 1) into quarter turns.
	/// </summary>
	public enum Direction : int
	{
		Up = 1,
		Right,
		Down,
		Left
	}
	
	public tk2dSprite sprite;
	public tk2dSpriteAnimator spriteAnimator;
	public Direction direction = Direction.Up;

	public string straightAnimName = string.Empty;
	public string cornerAnimName = string.Empty;
	public string fadeInAnimName = string.Empty;
	public string fadeOutAnimName = string.Empty;

	/// <summary>
	/// Shared marker for a cell with no upstream neighbour. fromCell starts as this same instance.
	/// </summary>
	private static GridPosition offGrid = new GridPosition(-1,-1);

	public void SetGridCoord(GridPosition gridCoordinates){
		coordinates = gridCoordinates;
	}
	public void SetFromCell(GridPosition gp){
		fromCell = gp;
	}
	
	/// <summary>
	/// Computes the neighbour one step in the current's direction (Up is y + 1, Right is x + 1). If
	/// that cell is missing or has no current, this cell is a chain end and toPortal is set.
	/// Otherwise this cell is recorded as the neighbour's fromCell, so once every current cell has
	/// run this, each cell knows its upstream source.
	/// </summary>
	public void CalculateToAndFrom(){
		toCell = null;
		toPortal = false;
		switch(direction){
		case Direction.Up:
			toCell = new GridPosition(coordinates.x, coordinates.y + 1);
			break;
		case Direction.Down:
			toCell = new GridPosition(coordinates.x, coordinates.y - 1);
			break;
		case Direction.Left:
			toCell = new GridPosition(coordinates.x - 1, coordinates.y);
			break;
		case Direction.Right:
			toCell = new GridPosition(coordinates.x + 1, coordinates.y);
			break;
		}
		Cell toCellObj = GridManager.Instance.GetCellForCoordinates(toCell.x, toCell.y);
		if(toCellObj == null || !toCellObj.HasCurrent()){
			toPortal = true;
			Debug.Log ("has to have portal at " + coordinates);
	    }else{
			toCellObj.CurrentHazard.SetFromCell(new GridPosition(coordinates.x, coordinates.y));
			Debug.Log ("setting + " + toCell + " fromCell to " + toCellObj.CurrentHazard.fromCell);
		}
	}
	
	/// <summary>
	/// Acts only on chain ends. Every cell's CalculateToAndFrom has to run first, because this
	/// walks the fromCell links back to the chain's start. It then points toCell at that start and
	/// makes the start's fromCell point here, turning the chain into a loop that HandleCurrent can
	/// walk.
	/// </summary>
	public void CalculateToAndFromWithPortal(){
		if(toPortal){
			//calculate cell to and from for the portal piece
			Debug.Log ("portal " + fromCell + " fromCell coord = " + coordinates);
			GridPosition beginning = FindBeginningCell(fromCell);
			toCell = new GridPosition(beginning.x, beginning.y);
			//now adjust so that this leads to the first piece of pipe in the chain.
			Cell beginningCell = GridManager.Instance.GetCellForCoordinates(beginning.x, beginning.y);
			beginningCell.CurrentHazard.fromCell = new GridPosition(coordinates.x, coordinates.y);
			//set the start portal flag on the beginning pipe
			beginningCell.CurrentHazard.startPortal = true;
			//set the flag so the rotation is correct
			startEndAreAdjsent = CheckCellsAreAdjecent(coordinates, beginningCell.CurrentHazard.coordinates);
			beginningCell.CurrentHazard.startEndAreAdjsent = startEndAreAdjsent;
		}
	}

	/// <summary>
	/// True only for cells one step apart in a row or column: (2,3) and (3,3) give true, while the
	/// diagonal pair (2,3) and (3,4) gives false.
	/// </summary>
	private bool CheckCellsAreAdjecent(GridPosition a, GridPosition b){
		if (Math.Abs (a.x - b.x) == 1 && a.y == b.y) {
			return true;
		}
		if (Mathf.Abs (a.y - b.y) == 1 && a.x == b.x) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Follows fromCell links upstream recursively. It stops at a missing cell, or at a current
	/// cell whose fromCell is still offGrid, and returns that position. On an out-portal cell it
	/// jumps to the matching entrance portal's cell and continues from that cell's fromCell, so
	/// chains joined by portals are followed as one. A portal id of -1 or no entrance cell also
	/// stops the walk.
	/// </summary>
	private GridPosition FindBeginningCell(GridPosition gp){
		Debug.Log ("chain + " + gp);
		Cell cell = GridManager.Instance.GetCellForCoordinates(gp.x, gp.y);
		if (cell == null || (cell.HasCurrent() && cell.CurrentHazard.fromCell == offGrid) ) {
			return gp;
		}
		if(cell.HasOutPortal()){
			int id = cell.getPortalID();
			if(id == -1){
				return gp;
			}
			Cell startCell = GridManager.Instance.FindEntrancePortal(id);
			if(startCell == null){
				return gp;
			}
			return FindBeginningCell(startCell.CurrentHazard.fromCell);
		}
	    return FindBeginningCell(cell.CurrentHazard.fromCell);
	}
	
	public void SetDirection(Direction direction){
		this.direction = direction;
		// Up gives 0 degrees, Right -90, Down -180 and Left -270 about z.
		transform.localRotation = Quaternion.Euler(new Vector3(0,0,(((int)direction)-1)*-90)); 
	}

	/// <summary>
	/// Reads the flags and links set by CalculateToAndFromWithPortal, so it has to run after it.
	/// </summary>
	public void SetUpCurrentVisuals(){
		Vector3 pos = transform.localPosition;
		pos.z = -0.9f;
		transform.localPosition = pos;
		
		if(!(sprite == null) && !(spriteAnimator == null)){
			// When the ends are not adjacent, the first cell fades in and the last fades out
			// instead of showing a pipe shape.
			if(!startEndAreAdjsent){
				if(startPortal){	
					spriteAnimator.Play(fadeInAnimName);
					return;
				}
				if(toPortal){
					spriteAnimator.Play(fadeOutAnimName);
					return;
				}
			}
			int turnDirection = GetPathTurnDirection();
			if(turnDirection == 0){
				spriteAnimator.Play(straightAnimName);
			}else if (turnDirection == 1){
				spriteAnimator.Play(cornerAnimName);
				sprite.transform.localRotation = Quaternion.Euler(0,0,180);
			}else if (turnDirection == -1){
	        	spriteAnimator.Play(cornerAnimName);
				Vector3 scale = sprite.scale;
				scale.y = -scale.y;
				sprite.scale = scale;
				sprite.transform.localRotation = Quaternion.Euler(0,0,0);
	        }
		}
	}
	
	/// <summary>
	/// Returns 0 when from and to share a row or column, because the path is straight. Otherwise it
	/// takes the cross product of (to - from) and (this - from). From (0,0), this (0,1), to (1,1)
	/// gives 1*1 - 1*0 = 1; from (0,0), this (1,0), to (1,1) gives 1*0 - 1*1 = -1. The sign says
	/// which side of the diagonal this cell sits on.
	/// </summary>
	private int GetPathTurnDirection(){		
		if(fromCell.y == toCell.y){return 0;}
		if(fromCell.x == toCell.x){return 0;}
		
		float directionalValue = (((float)toCell.x - (float)fromCell.x) * ((float)coordinates.y - (float)fromCell.y)) - (((float)toCell.y - (float)fromCell.y) * (((float)coordinates.x - (float)fromCell.x)));
		if(directionalValue < 0){
			return -1;
	    }
		return 1;
	}
	
	public Direction GetCurrentDirection(){
		return direction;
	}
	
	override protected void RotatePieces(){}
	
	/// <summary>
	/// Walks from this cell upstream through fromCell until it returns here, marking each cell
	/// processed, so it relies on the loop closed by CalculateToAndFromWithPortal. The list ends
	/// with this cell again: if A.fromCell is B, B's is C and C's is A, the list is [A, B, C, A].
	/// </summary>
	public void HandleCurrent(){
		if(!processedThisTurn){
			//find full path
			List<Cell> allSites = new List<Cell>();
			allSites.Add(GridManager.Instance.GetCellForCoordinates(coordinates.x, coordinates.y));
			bool pathContinues = true;
			while(pathContinues){
				GridPosition current = allSites[allSites.Count-1].CurrentHazard.fromCell;
				allSites[allSites.Count-1].CurrentHazard.processedThisTurn = true;
				if (current.x != coordinates.x || current.y != coordinates.y){
					allSites.Add(GridManager.Instance.GetCellForCoordinates(current.x, current.y));
				}else{
					pathContinues = false;
				}
			}
			//add the first coord again, so we now how much to move it
			allSites.Add(allSites[0]);
			
			//now we have all the sites, move them along the current, starting at the back
			if(allSites.Count>1){
				PieceObject piece = GridManager.Instance.GetPieceForCoordinates(allSites[0].GridCoordinates.x, allSites[0].GridCoordinates.y);
				this.MovePiece(piece, allSites[allSites.Count-1].GridCoordinates);
				// Each step sends the piece at allSites[i] to allSites[i-1], its downstream
				// neighbour, and swaps its array slot with this cell's slot, which carries pieces
				// around the loop. For [A, B, C, A], A's piece goes to C, C's to B and B's to A,
				// and the slots end as A holding B's piece, B holding C's and C holding A's.
				for (int i = allSites.Count-1; i > 0; i--){
					int index = GridManager.Instance.GetIndexFromCoordinates(allSites[0].GridCoordinates.x, allSites[0].GridCoordinates.y);
	            	int toIndex = GridManager.Instance.GetIndexFromCoordinates(allSites[i].GridCoordinates.x, allSites[i].GridCoordinates.y);
					piece = GridManager.Instance.GetPieceForCoordinates(allSites[i].GridCoordinates.x, allSites[i].GridCoordinates.y);
					GridManager.Instance.SwapPiecesInArray(toIndex, index);
					// The chain's end cell sends its piece through the portal to the chain's
					// start.
					if(allSites[i].CurrentHazard.toPortal){
						this.MovePieceIntoPortal(piece, allSites[i-1].GridCoordinates);
					}else{
						this.MovePiece(piece, allSites[i-1].GridCoordinates);
					}
				}
				StartCoroutine(SettleBoard());
			}
		}
	}
	
	/// <summary>
	/// Marks the board dirty 0.1 seconds after the move tweens, which last swapMoveTime, have
	/// finished.
	/// </summary>
	private static IEnumerator SettleBoard(){
        yield return new WaitForSeconds(GridManager.swapMoveTime+.1f);
        GridManager.Instance.SetBoardIsDirty();
	}
	
	/// <summary>
	/// Animates a piece leaving through this cell's portal and arriving at targetCoords. A copy of
	/// the portal sprite shrinks to 0.2 and slides 1.35 units in the current's direction before it
	/// is destroyed. The piece itself is placed 1.35 units out from the target cell, on the side
	/// given by that cell's portal direction, scaled to 0.2, and grown back to full size while it
	/// slides into place.
	/// </summary>
	private void MovePieceIntoPortal(PieceObject piece, GridPosition targetCoords){
		if(piece != null){
			//calculate the locatons
			Cell localCell = GridManager.Instance.GetCellForCoordinates(coordinates.x, coordinates.y);
			Cell otherCell = GridManager.Instance.GetCellForCoordinates(targetCoords.x, targetCoords.y);
			
			Vector3 targetPosition = GridManager.Instance.GetCellPositionForCoordinates(targetCoords.x, targetCoords.y);;
			Vector3 exitPosition = GridManager.Instance.GetCellPositionForCoordinates(targetCoords.x, targetCoords.y);;
			
			tk2dSprite portal = piece.getCopyOfPortalSprite();
			Vector3 copyLocation = piece.transform.position;
			switch(direction){
			case Direction.Up: 
				copyLocation.y += 1.35f;
				break;
			case Direction.Right:
				copyLocation.x += 1.35f;
				break;
			case Direction.Left:
				copyLocation.x -= 1.35f;
				break;
			case Direction.Down:
				copyLocation.y -= 1.35f;
				break;
			}
			iTween.ScaleTo(portal.gameObject, new Vector3(.2f,.2f,.2f), GridManager.swapMoveTime);
			iTween.MoveTo(portal.gameObject, iTween.Hash("position", copyLocation, "time", GridManager.swapMoveTime, "oncomplete", new Action<System.Object>((target)=>{Destroy (portal.gameObject);})));
			
			Cell.Direction portalDir = otherCell.GetPortalDirection();
			switch(portalDir){
			case Cell.Direction.DOWN:
				exitPosition.y -= 1.35f;
				break;
			case Cell.Direction.UP:
				exitPosition.y += 1.35f;
				
				break;
			case Cell.Direction.LEFT:
				exitPosition.x -= 1.35f;
				
				break;
			case Cell.Direction.RIGHT:
				exitPosition.x += 1.35f;
				
				break;
			}
			
			// Running tweens are removed first so they do not fight the new placement.
			foreach(iTween tween in piece.GetComponents<iTween>())
					Destroy(tween);
			
			exitPosition.z = -1.0f;
			piece.gameObject.transform.localPosition = exitPosition;
			piece.gameObject.transform.localScale = new Vector3(.2f,.2f,.2f);
			iTween.ScaleTo(piece.gameObject, iTween.Hash("scale", new Vector3(1,1,1), "time", GridManager.swapMoveTime, "oncomplete", new Action<System.Object>((target)=>{piece.transform.localScale = Vector3.one;})));
			// StartMove starts the slide one frame later, at end of frame.
			StartCoroutine(StartMove(piece,targetPosition));
			piece.ChangeGridPosition(targetCoords);
		}
	}

	private static IEnumerator StartMove(PieceObject piece, Vector3 targetPosition){
		yield return new WaitForEndOfFrame();
		iTween.MoveTo(piece.gameObject, iTween.Hash("position", targetPosition, "time", GridManager.swapMoveTime, "oncomplete", new Action<System.Object>((target)=>{piece.transform.localScale = Vector3.one;})));
	}
	
	/// <summary>
	/// Stops any running tweens on the piece, tweens it to the target cell's position over
	/// swapMoveTime, and records its new grid position.
	/// </summary>
	private void MovePiece(PieceObject piece, GridPosition targetCoords){
		if(piece != null){
			Vector3 targetPosition = GridManager.Instance.GetCellPositionForCoordinates(targetCoords.x, targetCoords.y);
			
			foreach(iTween tween in piece.GetComponents<iTween>()){
				Destroy(tween);
			}
			iTween.MoveTo(piece.gameObject, targetPosition, GridManager.swapMoveTime);
		    piece.ChangeGridPosition(targetCoords);
		}
	}
	
	override protected void SetSprite(int i){
		
	}
	
	override protected void HandleScore(){
		
	}
}
