/*
 * Asks whether the player is enjoying the game. Yes swaps this submenu for the rate-us submenu. No
 * and Close first run the optional completionHandler, then replace everything with the map screen
 * and clear the level. Showing the menu records that the rate-me popup has been seen.
 */
using UnityEngine;
using TorriRo;

public class MenuAreYouEnjoying : BaseSubMenu
{
	public AVtk2dButton YesButton;
	
	public AVtk2dButton NoButton;

	public AVtk2dButton CloseButton;

	public System.Action completionHandler;
	
	void Start()
	{
		YesButton.UIItem.OnClick += () =>
		{
			parentMenu.ReplaceSubMenu(eSubMenus.LevelRateUsMenu);
		};
		
		NoButton.UIItem.OnClick += closePanelWithCompletionHandler;
		
		CloseButton.UIItem.OnClick += closePanelWithCompletionHandler;
	}
	
	private void closePanelWithCompletionHandler()
	{
		if(completionHandler != null)
		{
			completionHandler();
		}
		
		// Close all the submenus
		MenuManager.Instance.ReplaceMenu(eMenus.MapScreen, true, () => 
		{
			// clean up the level
			Singleton<GridManager>.Instance.ClearLevel();
		});
	}
	
	public override void OnShow (BaseMenu parent, float delay = 0, System.Action onShowAction = null)
	{
		base.OnShow (parent, delay, onShowAction);
		
		Singleton<GameData>.Instance.SetHasSeenRateMePopup();
	}
}
