/*
 * Hazard with two independent parts, bottom and right. Each toggle flips its flag, which starts
 * off, and shows or hides that part. Removing a layer scores a fixed 1000.
 */
using UnityEngine;
using TorriRo;

public class DriftwoodHazardHandler : HazardBase {

	public GameObject bottom;
	public GameObject right;
	private bool bottomOn;
	private bool rightOn;
	
	override protected void RotatePieces(){
		
	}
	
	public bool HasBottom(){
		return bottomOn;
	}
	
	public bool HasRight(){
		return rightOn;
	}
	
	public void ToggleBottom(){
		bottomOn = !bottomOn;
		bottom.SetActive(bottomOn);
	}
	
	public void ToggleRight(){
		rightOn = !rightOn;
		right.SetActive(rightOn);
	}
	
	override protected void SetSprite(int i){
	}
	
	override protected void HandleScore(){
		ScoreManager.Instance.AddFixedValueToScore(1000);
	}
}
