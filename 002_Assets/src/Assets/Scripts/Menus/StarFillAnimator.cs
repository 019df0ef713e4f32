using System.Collections;
using UnityEngine;

// A star of the level complete panel: AnimateStarFill shows the filled star, growing it from nothing to its size
public class StarFillAnimator : MonoBehaviour
{
	public GameObject FilledStar;
	public float fillTime = 0.4f;

	public void AnimateStarFill()
	{
		StartCoroutine(GrowFilledStar());
	}

	IEnumerator GrowFilledStar()
	{
		Vector3 fullScale = FilledStar.transform.localScale;
		FilledStar.SetActive(true);

		for (float elapsed = 0f; elapsed < fillTime; elapsed += Time.deltaTime)
		{
			FilledStar.transform.localScale = fullScale * (elapsed / fillTime);
			yield return null;
		}
		FilledStar.transform.localScale = fullScale;
	}
}
