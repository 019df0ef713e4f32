/*
 * Holds a tk2d label, two fixed colors given as 0–255 components divided by 255, and a serialized
 * label type that defaults to Body.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LabelColor : MonoBehaviour {
	[SerializeField] tk2dTextMesh label;
	Color bodyColor = new Color(90f/255f, 52f/255f, 18f/255f);
	Color levelTargets = new Color(142f/255f, 83f/255f, 29f/255f);
	
	
	public enum LabelType {
		
		None,
		Body,
		LevelTargets
		
	}
	
	[SerializeField] LabelType newLabelType = LabelType.Body;
	LabelType currentLabelType;

}
