/*
 * On start, moves the sprite's object onto the layer named by LayerName, "Grid" unless set in the
 * Inspector.
 */
using UnityEngine;

public class AnimationParent : MonoBehaviour
{
	public tk2dSprite sprite;
	
	[SerializeField]
	private string LayerName = "Grid";
	
	void Start ()
	{
		sprite.gameObject.layer = LayerMask.NameToLayer(LayerName);
	}
}
