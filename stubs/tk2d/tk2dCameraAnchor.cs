// Stand-in for 2D Toolkit's tk2dCameraAnchor (written from the game's calls): plain state, moves nothing.
using UnityEngine;

public class tk2dCameraAnchor : MonoBehaviour
{
	public Camera AnchorCamera { get; set; }

	public void ForceUpdateTransform()
	{
	}
}
