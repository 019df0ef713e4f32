using UnityEngine;

// The loading screen's background picture, stretched to cover the whole screen seen by the main camera
public class StretchBackground : MonoBehaviour
{
	public void StretchToFullScreen()
	{
		Camera camera = Camera.main;
		Renderer picture = renderer;
		if (camera == null || picture == null)
		{
			// Nothing is drawn: there is nothing to stretch
			return;
		}

		Vector3 screenSize = camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0f)) - camera.ScreenToWorldPoint(Vector3.zero);
		Vector3 pictureSize = picture.bounds.size;

		Vector3 scale = transform.localScale;
		scale.x *= Mathf.Abs(screenSize.x) / pictureSize.x;
		scale.y *= Mathf.Abs(screenSize.y) / pictureSize.y;
		transform.localScale = scale;
	}
}
