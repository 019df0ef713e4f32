/*
 * Switches the main camera to clear with the skybox while the loading panel is shown, and sets
 * clearing back to Nothing when the panel is destroyed.
 */
using System;
using UnityEngine;
using TorriRo;

public class MenuLoadingPanel : BaseSubMenu
{
	public tk2dTextMesh LoadingText;
		
	public override void OnShow (BaseMenu parent, float delay = 0, Action onShowAction = null)
	{
		base.OnShow (parent, delay, onShowAction);
		
		Camera.main.clearFlags = CameraClearFlags.Skybox;
	}
	
	private void OnDestroy()
	{
		// Camera.main can be null at destroy time, for example during scene teardown.
		if(Camera.main != null)
		{
			Camera.main.clearFlags = CameraClearFlags.Nothing;
		}
	}
}
