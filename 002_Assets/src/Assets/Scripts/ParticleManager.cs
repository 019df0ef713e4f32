using System;
using UnityEngine;
using TorriRo;

// Holds the particle effect prefabs of the grid. pieceEffects are prefabs the pieces copy themselves;
// the Get methods make a new effect (tinted to the colour of the piece that set it off) that removes itself once played.
public class ParticleManager : Singleton<ParticleManager>
{
	[Serializable]
	public class PieceEffects
	{
		public ParticleSystem comboShellEffect;
		public ParticleSystem rainbowShellEffect;
		public ParticleSystem explodingHazard;
		public ParticleSystem gooExplosion;
	}

	public PieceEffects pieceEffects;

	public ParticleSystem explosion3x3;
	public ParticleSystem horizontalLineBlast;
	public ParticleSystem verticalLineBlast;
	public ParticleSystem horizontalLargeBlast;
	public ParticleSystem verticalLargeBlast;
	public ParticleSystem powerupTrail;
	public GameObject rainbowEffect;
	public float effectLifetime = 2f;

	public ParticleSystem GetExplosion3x3(PieceObject.ePieceType pieceType)
	{
		return CreateTinted(explosion3x3, pieceType);
	}

	public ParticleSystem GetHorizontalLineBlast(PieceObject.ePieceType pieceType)
	{
		return CreateTinted(horizontalLineBlast, pieceType);
	}

	public ParticleSystem GetVerticalLineBlast(PieceObject.ePieceType pieceType)
	{
		return CreateTinted(verticalLineBlast, pieceType);
	}

	public ParticleSystem GetHorizontalLargeBlast(PieceObject.ePieceType pieceType)
	{
		return CreateTinted(horizontalLargeBlast, pieceType);
	}

	public ParticleSystem GetVerticalLargeBlast(PieceObject.ePieceType pieceType)
	{
		return CreateTinted(verticalLargeBlast, pieceType);
	}

	public ParticleSystem GetPowerupTrail()
	{
		ParticleSystem trail = Instantiate(powerupTrail);
		DestroyAfterLifetime(trail.gameObject);
		return trail;
	}

	public GameObject GetRainbowEffect()
	{
		GameObject effect = Instantiate(rainbowEffect);
		DestroyAfterLifetime(effect);
		return effect;
	}

	ParticleSystem CreateTinted(ParticleSystem prefab, PieceObject.ePieceType pieceType)
	{
		ParticleSystem effect = Instantiate(prefab);
		DestroyAfterLifetime(effect.gameObject);
		ParticleTinter tinter = effect.GetComponent<ParticleTinter>();
		if (tinter != null)
		{
			tinter.SetColor(PieceObject.StarburstColorForType(pieceType));
		}
		return effect;
	}

	// The effects made here have played out after effectLifetime seconds
	void DestroyAfterLifetime(GameObject effect)
	{
		AutoDestruct destruct = effect.AddComponent<AutoDestruct>();
		destruct.timeToDeath = effectLifetime;
		destruct.Reset();
	}
}
