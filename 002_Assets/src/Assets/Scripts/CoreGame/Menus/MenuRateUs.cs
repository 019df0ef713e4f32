/*
 * Shows a rating prompt whose three buttons all close it the same way. The close plays a click,
 * invokes the optional completionHandler, returns to the map screen and clears the current level.
 * Yes also sends the user to rate the app before closing.
 */
using TorriRo;
using System;
using UnityEngine;

public class MenuRateUs : BaseSubMenu
{
    public AVtk2dButton YesButton;
    public AVtk2dButton NoButton;
    public AVtk2dButton CloseButton;

	public Action completionHandler;

    
// Use this for initialization
    private void Start()
    {
        YesButton.UIItem.OnClick += () =>
        {
            RatingsManager.TakeUserToRateApp();
			closePanelWithCompletionHandler();
        };

        NoButton.UIItem.OnClick += closePanelWithCompletionHandler;
        CloseButton.UIItem.OnClick += closePanelWithCompletionHandler;
    }

	private void closePanelWithCompletionHandler()
	{
		Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
		// The handler runs before the menu is replaced, so it can act while the level is still
		// loaded.
		if (completionHandler != null) completionHandler();

        MenuManager.Instance.ReplaceMenu(eMenus.MapScreen, true, () =>
            {
                Singleton<GridManager>.Instance.ClearLevel();
            });
	}
}
