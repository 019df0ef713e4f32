using UnityEngine;

// Swings its object to and fro about where it rests, while enabled; disabling it puts the object back at rest
public class OscillationAnimation : MonoBehaviour
{
	public Vector3 amplitude = new Vector3(0f, 0.1f, 0f);
	public float frequency = 2f;

	private Vector3 restPosition;
	private float elapsed;

	void Awake()
	{
		restPosition = transform.localPosition;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		transform.localPosition = restPosition + amplitude * Mathf.Sin(elapsed * frequency * Mathf.PI * 2f);
	}

	void OnDisable()
	{
		elapsed = 0f;
		transform.localPosition = restPosition;
	}
}
