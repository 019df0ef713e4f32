/*
 * Plays a one-shot warning. The object grows from near-zero scale to full size while the text and
 * the bordered label's colors fade in over 1.5 s. After a 0.5 s pause the colors fade out and the
 * text rises 5 units over another 1.5 s. Last, the object and its optional root are destroyed, so
 * a full run takes about 3.5 s, with each stage started by iTween completion callbacks named as
 * strings.
 */
using UnityEngine;
using TorriRo;

// Attach to a TextMesh, animates a message when played and then self-destructs
public class GridWarningAnimation : MonoBehaviour {
	public tk2dTextMesh WarningText;
	public BorderedLabel borderedLabel;
	public GameObject rootRestroyObject;
	
	
	
	void Start () {
		BeginAnimationSequence();
	}
	
	private void BeginAnimationSequence(){
		transform.localScale = new Vector3(0.0001f, 0.0001f, 1f);
		AViTween.FadeFrom(WarningText.gameObject, 0f, 1f, 1.5f, 0f, null, iTween.LoopType.none);
		
		
		iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", 1.5f,
		                                       "onupdate", new System.Action<object>((alpha) => {
			// Only alpha changes: each update rebuilds both colors from their current RGB, so
			// tints set in the inspector are kept.
			borderedLabel.foreground = new Color(borderedLabel.foreground.r,
					                             borderedLabel.foreground.g,
					                             borderedLabel.foreground.b,
					                             (float)alpha);
			borderedLabel.background = new Color(borderedLabel.background.r,
					                               borderedLabel.background.g,
					                               borderedLabel.background.b,
					                               (float)alpha);
			
		})));
		
		iTween.ScaleTo(gameObject, iTween.Hash("time", 1.5f, "scale", new Vector3(1f, 1f, 1f), "easeType", "easeOutSine", 
		                       "oncompletetarget", gameObject, "oncomplete", "FadeOutAnimation"));
		
		
		
		
	}
	
	private void FadeOutAnimation(){
		iTween.ValueTo(gameObject, iTween.Hash("delay",0.5f, "from", 1, "to", 0, "time", 1.5f, 
		                                       "onupdate", new System.Action<object>((alpha) => {
			borderedLabel.foreground = new Color(borderedLabel.foreground.r,
					                             borderedLabel.foreground.g,
					                             borderedLabel.foreground.b,
					                             (float)alpha);
			
			borderedLabel.background = new Color(borderedLabel.background.r,
					                             borderedLabel.background.g,
					                             borderedLabel.background.b,
					                             (float)alpha);
		})));
		iTween.MoveBy(WarningText.gameObject, iTween.Hash("time", 1.5f, "delay", 0.5f, "y", 5f, "easeType", "easeInSine", 
		                              "oncompletetarget", gameObject, "oncomplete", "DestroyObject"));
		
		
		
	}
	
	private void DestroyObject(){
		if(rootRestroyObject != null) Destroy(rootRestroyObject);
		Destroy(gameObject);
	}
}
