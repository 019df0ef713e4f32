/*
 * Hazard layer that adds no rotation, sprite choice or score.
 */
using UnityEngine;

public class FrontHazardHandler : HazardBase {
	
	override protected void RotatePieces(){
		
	}
	
	override protected void SetSprite(int i){
		
	}
	
	override protected void HandleScore(){
	}
}
