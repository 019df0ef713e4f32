using UnityEngine;

// Makes its object pulse, squeezing it wider then taller, while enabled; disabling or removing it restores its scale
public class SqueezePulseAnimation : MonoBehaviour
{
	public float squeezeAmount = 0.08f;
	public float pulsesPerSecond = 1f;

	private Vector3 restScale;
	private float elapsed;

	void Awake()
	{
		restScale = transform.localScale;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float squeeze = squeezeAmount * Mathf.Sin(elapsed * pulsesPerSecond * Mathf.PI * 2f);
		transform.localScale = new Vector3(restScale.x * (1f + squeeze), restScale.y * (1f - squeeze), restScale.z);
	}

	void OnDisable()
	{
		elapsed = 0f;
		transform.localScale = restScale;
	}
}
