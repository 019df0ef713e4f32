using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using TorriRo;

public class CurrentHazardHandler : HazardBase {

	
	public GridPosition toCell;
	public GridPosition fromCell = offGrid;
	public bool toPortal= false;
	public bool startPortal= false;
	public bool startEndAreAdjsent;
	public bool processedThisTurn = false;
	private GridPosition coordinates;
	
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

	private static GridPosition offGrid = new GridPosition(-1,-1);

	public void SetGridCoord(GridPosition gridCoordinates){
		coordinates = gridCoordinates;
	}
	public void SetFromCell(GridPosition gp){
		fromCell = gp;
	}
	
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

	private bool CheckCellsAreAdjecent(GridPosition a, GridPosition b){
		if (Math.Abs (a.x - b.x) == 1 && a.y == b.y) {
			return true;
		}
		if (Mathf.Abs (a.y - b.y) == 1 && a.x == b.x) {
			return true;
		}
		return false;
	}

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
		transform.localRotation = Quaternion.Euler(new Vector3(0,0,(((int)direction)-1)*-90)); 
	}

	public void SetUpCurrentVisuals(){
		Vector3 pos = transform.localPosition;
		pos.z = -0.9f;
		transform.localPosition = pos;
		
		if(!(sprite == null) && !(spriteAnimator == null)){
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
	
	public void HandleCurrent(){
		if(!processedThisTurn){
			//find full path
			List<Cell> allSites = new List<Cell>();
			allSites.Add(GridManager.Instance.GetCellForCoordinates(coordinates.x, coordinates.y));
			bool hasChecked = true;
			while(hasChecked){
				GridPosition current = allSites[allSites.Count-1].CurrentHazard.fromCell;
				allSites[allSites.Count-1].CurrentHazard.processedThisTurn = true;
				if (current.x != coordinates.x || current.y != coordinates.y){
					allSites.Add(GridManager.Instance.GetCellForCoordinates(current.x, current.y));
				}else{
					hasChecked = false;
				}
			}
			//add the first coord again, so we now how much to move it
			allSites.Add(allSites[0]);
			
			//now we have all the sites, move them along the current, starting at the back
			if(allSites.Count>1){
	        	int index = GridManager.Instance.GetIndexFromCoordinates(allSites[0].GridCoordinates.x, allSites[0].GridCoordinates.y);
				PieceObject temp = GridManager.Instance.GetPieceForCoordinates(allSites[0].GridCoordinates.x, allSites[0].GridCoordinates.y);
				this.MovePiece(temp, allSites[allSites.Count-1].GridCoordinates);
				for (int i = allSites.Count-1; i > 0; i--){
					index = GridManager.Instance.GetIndexFromCoordinates(allSites[0].GridCoordinates.x, allSites[0].GridCoordinates.y);
	            	int toIndex = GridManager.Instance.GetIndexFromCoordinates(allSites[i].GridCoordinates.x, allSites[i].GridCoordinates.y);
					temp = GridManager.Instance.GetPieceForCoordinates(allSites[i].GridCoordinates.x, allSites[i].GridCoordinates.y);
					GridManager.Instance.SwapPiecesInArray(toIndex, index);
					if(allSites[i].CurrentHazard.toPortal){
						this.MovePieceIntoPortal(temp, allSites[i-1].GridCoordinates);
					}else{
						this.MovePiece(temp, allSites[i-1].GridCoordinates);
					}
				}
				StartCoroutine(SettleBoard());
			}
		}
	}
	
	private static IEnumerator SettleBoard(){
        yield return new WaitForSeconds(GridManager.swapMoveTime+.1f);
        GridManager.Instance.SetBoardIsDirty();
	}
	
	private void MovePieceIntoPortal(PieceObject p1, GridPosition p2){
		if(p1 != null){
			//calculate the locatons
			Cell localCell = GridManager.Instance.GetCellForCoordinates(coordinates.x, coordinates.y);
			Cell otherCell = GridManager.Instance.GetCellForCoordinates(p2.x, p2.y);
			
			Vector3 posOne = GridManager.Instance.GetCellPositionForCoordinates(p2.x, p2.y);;
			Vector3 posTwo = GridManager.Instance.GetCellPositionForCoordinates(p2.x, p2.y);;
			
			tk2dSprite portal = p1.getCopyOfPortalSprite();
			Vector3 copyLocation = p1.transform.position;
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
				posTwo.y -= 1.35f;
				break;
			case Cell.Direction.UP:
				posTwo.y += 1.35f;
				
				break;
			case Cell.Direction.LEFT:
				posTwo.x -= 1.35f;
				
				break;
			case Cell.Direction.RIGHT:
				posTwo.x += 1.35f;
				
				break;
			}
			
			foreach(iTween _v in p1.GetComponents<iTween>())
					Destroy(_v);
			
			posTwo.z = -1.0f;
			p1.gameObject.transform.localPosition = posTwo;
			p1.gameObject.transform.localScale = new Vector3(.2f,.2f,.2f);
			iTween.ScaleTo(p1.gameObject, iTween.Hash("scale", new Vector3(1,1,1), "time", GridManager.swapMoveTime, "oncomplete", new Action<System.Object>((target)=>{p1.transform.localScale = Vector3.one;})));
			StartCoroutine(StartMove(p1,posOne));
			p1.ChangeGridPosition(p2);
		}
	}

	private static IEnumerator StartMove(PieceObject p1, Vector3 posTwo){
		yield return new WaitForEndOfFrame();
		iTween.MoveTo(p1.gameObject, iTween.Hash("position", posTwo, "time", GridManager.swapMoveTime, "oncomplete", new Action<System.Object>((target)=>{p1.transform.localScale = Vector3.one;})));
	}
	
	private void MovePiece(PieceObject p1, GridPosition p2){
		if(p1 != null){
			Vector3 p2Pos = GridManager.Instance.GetCellPositionForCoordinates(p2.x, p2.y);
			
			foreach(iTween _v in p1.GetComponents<iTween>()){
				Destroy(_v);
			}
			iTween.MoveTo(p1.gameObject, p2Pos, GridManager.swapMoveTime);
		    p1.ChangeGridPosition(p2);
		}
	}
	
	override protected void SetSprite(int i){
		
	}
	
	override protected void HandleScore(){
		
	}
}
