/*
 * Sets the name text's alpha from its world x in every LateUpdate. The text is fully visible
 * between −6.5 and 4, fades linearly over 0.5 units at each edge, and is hidden beyond −7 and 4.5.
 * For example, x = −6.8 gives (−6.8 + 7) / 0.5 = 0.4. The color is written only when the alpha
 * changes.
 */
using UnityEngine;
using TorriRo;

public class LeaderboardTextFadeOut : MonoBehaviour {

	public TextMesh NameText;
	
	float lastAlpha = -1f;
	float leftFadeOutPos = -7f;
	float rightFadeOutPos = 4.5f;
	float buffer = 0.5f;
	
	void LateUpdate () {
	
		float currentXPos = transform.position.x;
	

		float newAlpha = 1;
		
		if(currentXPos < leftFadeOutPos || currentXPos > rightFadeOutPos){
			newAlpha = 0;	
		}else 	if(currentXPos < leftFadeOutPos + buffer){
			newAlpha = (currentXPos - leftFadeOutPos) / buffer;
		}else if(currentXPos > rightFadeOutPos - buffer){
			newAlpha = (rightFadeOutPos - currentXPos) / buffer;	
		}
		
		if(lastAlpha != newAlpha){
			Color color = NameText.color;
			color.a = newAlpha;
			NameText.color = color;
			
			lastAlpha = newAlpha;
		}
	}
	
}
