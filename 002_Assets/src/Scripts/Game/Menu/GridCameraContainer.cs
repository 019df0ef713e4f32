/*
 * Keeps the grid camera's zoom matched to the screen shape. Start records the camera's
 * pixels-per-meter and native aspect, then raises the camera and background by offset. Update then
 * rescales pixels-per-meter every frame, using a fixed 48 on wide screens.
 */
using UnityEngine;
using TorriRo;

public class GridCameraContainer : TorriRo.Singleton<GridCameraContainer> {
	public GameObject CameraRotator;
	public GameObject GridCameraBackground;
	public tk2dCamera GridCamera;
	public float offset;
	
	private float originalPTM = -1f;
	private float originalRatio = -1f;

	public void Start () 
	{
	   if(GridCamera == null) return;

		originalPTM = GridCamera.CameraSettings.orthographicPixelsPerMeter;
		originalRatio = (float)GridCamera.nativeResolutionWidth / (float)GridCamera.nativeResolutionHeight;
		                                                 
		Vector3 grid_pos = GridCamera.transform.localPosition;
	    grid_pos.y += offset;
	    GridCamera.transform.localPosition = grid_pos;
								
		Vector3 bg_pos = GridCameraBackground.transform.localPosition;
	    bg_pos.y += offset;
	    GridCameraBackground.transform.localPosition = bg_pos;
	}
	
	public void EnableCamera () {
		CameraRotator.SetActive(true);
		GridCameraBackground.SetActive(true);
	}
	
	public void DisableCamera () {
		CameraRotator.SetActive(false);
		GridCameraBackground.SetActive(false);
	}

	private void Update()
	{
		float currentRatio = (float) Screen.width / (float)Screen.height;
	
		// Zoom follows the aspect: with a native 640×960 (0.667) and an original 100, a 0.5625
		// screen gives 100 × 0.5625 / 0.667 ≈ 84.4.
		float newPTM = originalPTM * currentRatio / originalRatio;
		
		if(GridCamera == null) return;
	
		GridCamera.CameraSettings.orthographicPixelsPerMeter = newPTM;
		
		// Ratios of 0.745 and above, such as 3:4 at 0.75, replace the computed value.
		if(currentRatio >= 0.745f)
		{
			GridCamera.CameraSettings.orthographicPixelsPerMeter = 48;
		}
		
	}
	
}
