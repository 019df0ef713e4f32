// Stand-in for 2D Toolkit's tk2dCamera (written from the game's calls): settings only; extents follow the screen size.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public tk2dCameraSettings CameraSettings = new tk2dCameraSettings();
	public int nativeResolutionWidth = 640;
	public int nativeResolutionHeight = 960;
	public float ZoomFactor = 1f;

	// The world-space rectangle the camera shows, centred on it.
	public Rect ScreenExtents
	{
		get
		{
			float pixelsPerUnit = CameraSettings.orthographicPixelsPerMeter * ZoomFactor;
			float width = Screen.width / pixelsPerUnit;
			float height = Screen.height / pixelsPerUnit;
			return new Rect(-width / 2f, -height / 2f, width, height);
		}
	}
}
