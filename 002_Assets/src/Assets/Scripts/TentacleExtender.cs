using UnityEngine;

// A squid tentacle that reaches across the grid from where it was made to targetX, stays a moment,
// pulls back and then removes itself
public class TentacleExtender : MonoBehaviour
{
	public float targetX;
	public float extendTime = 0.4f;
	public float holdTime = 0.4f;

	private float startX;
	private float elapsed;

	void Start()
	{
		startX = transform.position.x;
	}

	void Update()
	{
		elapsed += Time.deltaTime;

		float reach;
		if (elapsed < extendTime)
		{
			reach = elapsed / extendTime;
		}
		else if (elapsed < extendTime + holdTime)
		{
			reach = 1f;
		}
		else if (elapsed < extendTime * 2f + holdTime)
		{
			reach = 1f - (elapsed - extendTime - holdTime) / extendTime;
		}
		else
		{
			Destroy(gameObject);
			return;
		}

		Vector3 position = transform.position;
		position.x = Mathf.Lerp(startX, targetX, reach);
		transform.position = position;
	}
}
