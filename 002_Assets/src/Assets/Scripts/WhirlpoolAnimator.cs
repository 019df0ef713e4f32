using UnityEngine;

// Spins the whirlpool sprite; angleSpeed is in degrees per second (negative spins clockwise)
public class WhirlpoolAnimator : MonoBehaviour
{
	public float angleSpeed = -90f;

	void Update()
	{
		transform.Rotate(new Vector3(0f, 0f, angleSpeed * Time.deltaTime));
	}
}
