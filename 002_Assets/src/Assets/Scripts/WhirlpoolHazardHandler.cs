/*
 * Rotates the 2x2 block of pieces whose top-left cell is this hazard's coordinates: (x,y),
 * (x+1,y), (x,y-1) and (x+1,y-1). HandleWhirlpool swaps the four slots in the grid array, tweens
 * each piece to its new cell, and marks the board dirty once the tweens end. SetCW and SetCCW set
 * the turn direction and mirror the spinning animation to match.
 */
using UnityEngine;
using System.Collections;
using TorriRo;

public class WhirlpoolHazardHandler : HazardBase {
	
	public WhirlpoolAnimator whirlAnimator;
	private GridPosition coordinates;
	private bool isCW = true;
	
	public void SetCCW(){
		isCW = false;
		// Counter-clockwise keeps angleSpeed non-negative and mirrors the animator in x. SetCW
		// keeps it non-positive with normal scale.
		if(whirlAnimator.angleSpeed < 0){whirlAnimator.angleSpeed *= -1;}
		whirlAnimator.transform.localScale = new Vector3(-1,1,1);
	}
	
	public void SetGridCoord(GridPosition gridCoordinates){
		coordinates = gridCoordinates;
	}
	
	public void SetCW(){
		isCW = true;
		if(whirlAnimator.angleSpeed > 0){whirlAnimator.angleSpeed *= -1;}
		whirlAnimator.transform.localScale = new Vector3(1,1,1);
	}
	
	override protected void RotatePieces(){
		//does nothing
	}
	
	public void HandleWhirlpool(){
		int index1 = GridManager.Instance.GetIndexFromCoordinates(coordinates.x, coordinates.y);
		int index2 = GridManager.Instance.GetIndexFromCoordinates(coordinates.x+1, coordinates.y);
		int index3 = GridManager.Instance.GetIndexFromCoordinates(coordinates.x, coordinates.y-1);
		int index4 = GridManager.Instance.GetIndexFromCoordinates(coordinates.x+1, coordinates.y-1);
		
		PieceObject p1 = GridManager.Instance.GetPieceForIndex(index1);
		PieceObject p2 = GridManager.Instance.GetPieceForIndex(index2);
		PieceObject p3 = GridManager.Instance.GetPieceForIndex(index3);
		PieceObject p4 = GridManager.Instance.GetPieceForIndex(index4);
		
		// Grid positions are read before any move, because movePiece changes them.
		GridPosition p1Coord = p1.GridCoords;
		GridPosition p2Coord = p2.GridCoords;
		GridPosition p3Coord = p3.GridCoords;
		GridPosition p4Coord = p4.GridCoords;
		
		// Clockwise sends piece 1 to 2, 2 to 4, 4 to 3 and 3 to 1. The three swaps give the same
		// result: starting from [p1,p2,p3,p4], swapping slots 1-3, then 3-4, then 4-2 leaves
		// [p3,p1,p4,p2].
		if(IsCW()){
			GridManager.Instance.SwapPiecesInArray(index1,index3);
			GridManager.Instance.SwapPiecesInArray(index3,index4);
			GridManager.Instance.SwapPiecesInArray(index4,index2);
			
			movePiece(p1,p2Coord);
			movePiece(p2,p4Coord);
			movePiece(p4,p3Coord);
			movePiece(p3,p1Coord);
		}else{
			// The reverse cycle: swapping slots 1-2, then 2-4, then 4-3 leaves [p2,p4,p1,p3].
			GridManager.Instance.SwapPiecesInArray(index1,index2);
			GridManager.Instance.SwapPiecesInArray(index2,index4);
			GridManager.Instance.SwapPiecesInArray(index4,index3);
		
			movePiece(p1,p3Coord);
			movePiece(p3,p4Coord);
			movePiece(p4,p2Coord);
			movePiece(p2,p1Coord);
		}
		
		p1.CheckBottomCollectableRemoval();
		p2.CheckBottomCollectableRemoval();
		p3.CheckBottomCollectableRemoval();
		p4.CheckBottomCollectableRemoval();
		
		StartCoroutine(SettleBoard());
	}
	
	private static IEnumerator SettleBoard(){
	    // Waits just past swapMoveTime so the tweens have ended before the board is marked dirty.
	    yield return new WaitForSeconds(GridManager.swapMoveTime+.001f);
		GridManager.Instance.SetBoardIsDirty();
	}
	
	private void movePiece(PieceObject piece, GridPosition targetCoords){
		if(piece != null){
			Vector3 targetPosition = GridManager.Instance.GetCellPositionForCoordinates(targetCoords.x, targetCoords.y);
			
			foreach(iTween tween in piece.GetComponents<iTween>()){
				Destroy(tween);
			}
			iTween.MoveTo(piece.gameObject, targetPosition, GridManager.swapMoveTime);
		    piece.ChangeGridPosition(targetCoords);
		}
	}
	
	public bool IsCW(){
		return isCW;	
	}
	
	override protected void SetSprite(int i){
		//override but dont use
	}
	
	override protected void HandleScore(){
		//has no score assosciated
	}
}
