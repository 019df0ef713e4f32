/*
 * Base for hazards built as a stack of zero to two layer objects cloned from one prefab and
 * parented here. Subclasses choose each layer's sprite, rotate the layers and award score. Layers
 * are removed top first, and the hazard destroys its own object once the last one is gone.
 */
using UnityEngine;
using System.Collections.Generic;
using TorriRo;

public abstract class HazardBase : MonoBehaviour {
	
	//Private Members
    [SerializeField]
	private GameObject hazardPrefab;
	
	//Protected members
	protected List<GameObject> hazards;
	
	//Public Database Members
	public int AmountOfHazard{
		// Creates the list on first use, so the count is 0 before CreateHazard runs.
		get{
			InitArrayIfNecessary();
			return hazards.Count;
		}
		protected set{}
	}
	
	private void InitArrayIfNecessary(){
		if(hazards == null){
			hazards = new List<GameObject>();
		}
	}

	public void CreateHazard(int hazardAmount){
		// Amounts outside 0 to 2 are logged and leave the existing layers untouched.
		if(hazardAmount > 2 || hazardAmount < 0){
			AVDebug.LogError("You can have between 0 and 2 levels of rear hazard");
			return;
		}
		InitArrayIfNecessary();
		foreach(GameObject hazard in hazards){
			Destroy(hazard);
		}
		hazards.Clear ();

		for(int i = 0; i < hazardAmount; i++){
			GameObject newHazard = Instantiate(hazardPrefab, Vector3.zero, Quaternion.identity);
			newHazard.transform.parent = this.transform;
			newHazard.transform.localPosition = Vector3.zero;
			// The layer is added before SetSprite runs, so subclasses can index hazards[i].
			hazards.Add(newHazard);

			//Handle the gameObjects sprite
			SetSprite(i);
		}
		
		RotatePieces();
	}
	
	abstract protected void RotatePieces();

    public bool RemoveLayer()
    {
		if(AmountOfHazard == 0){
			//already clear
			return false;
		}
		
		GameObject hazardToRemove = hazards[AmountOfHazard-1];
		hazards.RemoveAt(AmountOfHazard - 1);
		
		
		tk2dSprite sprite = hazardToRemove.GetComponentInChildren<tk2dSprite>();
		// Fades the sprite's alpha from 1 to 0 over 0.3 seconds. The layer, and the hazard itself
		// when that was the last layer, are destroyed after the same 0.3 seconds.
		iTween.ValueTo(hazardToRemove, 
		               	iTween.Hash(
			"from", 1,
			"to",0,
			"time",0.3f,
			"onupdate",new System.Action<object>((alpha)=>{
				Color col = sprite.color;
				col.a = (float)alpha;
				sprite.color = col;
		   })));
		
		HandleScore();
		Destroy(hazardToRemove,.3f);
		if(AmountOfHazard == 0){
		   Destroy(gameObject, .3f);
		}
        return true;
    }

	abstract protected void HandleScore();
	
	abstract protected void SetSprite(int i);
}
