using UnityEngine;

// Tints every particle system of an effect (its own and its children's) to one colour
public class ParticleTinter : MonoBehaviour
{
	public void SetColor(Color col)
	{
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
		{
			particles.startColor = col;
		}
	}
}
