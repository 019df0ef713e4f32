/*
 * Makes the object blink repeatedly. After a random wait of 5 to 14 s, it squashes Y scale to 0
 * over 0.3 s, then restores it. The iTween oncomplete callbacks chain Blink, Unblink and Reblink
 * into an endless cycle.
 */
using UnityEngine;
using System.Collections;

public class TurtleEyes : MonoBehaviour 
{
	void Start ()
	{
		StartCoroutine(Blink());
	}

	IEnumerator Blink()
	{
		yield return new WaitForSeconds(5 + Random.Range(0, 10));

		Hashtable hash = iTween.Hash("delay", 0, "x", 1.0f, "y", 0.0f, "z", 1, "time", 0.3f, "oncomplete", "Unblink", "easetype", iTween.EaseType.linear);
		iTween.ScaleTo(gameObject, hash);
	}

	void Unblink()
	{
		Hashtable hash = iTween.Hash("delay", 0, "x", 1.0f, "y", 1.0f, "z", 1, "time", 0.3f, "oncomplete", "Reblink", "easetype", iTween.EaseType.linear);
		iTween.ScaleTo(gameObject, hash);
	}

	void Reblink()
	{
		StartCoroutine(Blink());
	}
}
