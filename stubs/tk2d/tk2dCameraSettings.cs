// Stand-in for 2D Toolkit's tk2dCameraSettings (written from the game's calls).
using System;
using UnityEngine;

[Serializable]
public class tk2dCameraSettings
{
	public float orthographicPixelsPerMeter = 100f;
	public Rect rect = new Rect(0f, 0f, 1f, 1f);
}
