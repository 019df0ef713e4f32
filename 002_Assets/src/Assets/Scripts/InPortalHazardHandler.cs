/*
 * Portal marker that stores its portal id, shown as text, and its facing. SetDirection rotates the
 * marker about z: UP is 0 degrees, LEFT 90, DOWN 180 and RIGHT 270.
 */
using UnityEngine;

public class InPortalHazardHandler : HazardBase {

	private int id;
	public tk2dTextMesh text;
	private Cell.Direction direction;

	public void SetID(int id){
		this.id = id;
		// Shows the id as plain text, so an id of 3 displays as 3.
		text.text = ("" + id);
	}
	public int GetID(){
		return id;
	}
	
	public Cell.Direction GetDirection(){
		return direction;
	}
	
	public void SetDirection(Cell.Direction direction){
		this.direction = direction;
		switch(direction){
		case Cell.Direction.DOWN:
			gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0,0,180));
			break;
		case Cell.Direction.RIGHT:
			gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0,0,270));
			break;
		case Cell.Direction.LEFT:
			gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0,0,90));
			break;
		case Cell.Direction.UP:
			gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0,0,0));
			break;	
		}
	}
	
	override protected void SetSprite(int i){}
	
	override protected void HandleScore(){}
	
	override protected void RotatePieces(){}
}
