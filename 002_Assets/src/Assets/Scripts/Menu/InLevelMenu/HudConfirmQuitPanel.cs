using UnityEngine;
using TorriRo;

public class HudConfirmQuitPanel : BaseSubMenu 
{
    public AVtk2dButton quitButton;
    public AVtk2dButton resumeButton;

    private bool quitHasBeenPressed;

	public override void OnInitialize ()
	{
		quitHasBeenPressed = false;
		
		quitButton.UIItem.OnClick += () =>
		{
			// Ignores repeat presses during the menu transition. The flag is reset only in
			// OnInitialize.
			if (!quitHasBeenPressed)
			{
				quitHasBeenPressed = true;
				
				// deactivate iap booster and grant new life if a user leaves before making a move
				if (Singleton<GridManager>.Instance.NumberOfMovesMade == 0)
				{
					Singleton<LivesHandler>.Instance.AddLiveForEndOfLevel(); // refund a life if lost
					Singleton<GridManager>.Instance.ReturnActivatedPreLevelBoosters(); // free boosters free - no boosties
				}
				
				// record data for level quit
				Singleton<Analytics>.Instance.RecordLevelAborted(Singleton<GridManager>.Instance.CurrentLevel);
				
                // Stop all sound
                Singleton<SoundController>.Instance.StopClip();
                Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);

				// allow story to continue
				Singleton<StoryManager>.Instance.CancelAnyActiveStory();

				// The level is cleared only in the completion callback, after the map screen has
				// replaced this menu.
				MenuManager.Instance.ReplaceMenu(eMenus.MapScreen, true, 
					() => 
					{
						// Replace map with level map, and remove current level
						Singleton<GridManager>.Instance.ClearLevel();
					}
				);
			}
		};
		
		resumeButton.UIItem.OnClick += () =>
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			CloseSubMenu();
		};
	}
    
    public override void OnHide(bool quickHide = false, bool animateAway = false)
    {
		base.OnHide(quickHide, animateAway);
        // Restores the full music volume that HudSettingsPanel lowers while it is shown.
        Singleton<SoundController>.Instance.SetBackgroundMusicVolume(HudSettingsPanel.regularMusicVolume);
    }
}
