/*
 * In-level pause panel with sound toggles, resume, quit and a level-editor entry.
 * regularMusicVolume is read once in OnInitialize. Each OnShow plays music at a quarter of that
 * value, and resume, or hiding the quit confirmation panel, puts it back.
 */
using UnityEngine;
using TorriRo;
using System;

public class HudSettingsPanel : BaseSubMenu 
{
    public AVtk2dButton resumeButton;
    public AVtk2dButton quitButton;
	public AVtk2dButton editorModeButton; 
    public ToggleButton musicToggle;
    public ToggleButton sfxToggle;
    
    /// <summary>
    /// This is static so the quit confirmation panel can restore the same level this panel lowered
    /// the music from.
    /// </summary>
    public static float regularMusicVolume = 1;


    public override void OnInitialize()
    {
        sfxToggle.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            
            // Each tap flips the mute flag, and the disabled overlay shows only while muted.
            // OnShow sets both overlays again from the flags each time the panel appears.
            Singleton<SoundController>.Instance.sfxIsMuted = !Singleton<SoundController>.Instance.sfxIsMuted;
            sfxToggle.DisabledObject.SetActive(Singleton<SoundController>.Instance.sfxIsMuted);
        };
        
        musicToggle.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            
            Singleton<SoundController>.Instance.musicIsMuted = !Singleton<SoundController>.Instance.musicIsMuted;
            musicToggle.DisabledObject.SetActive(Singleton<SoundController>.Instance.musicIsMuted);
        };
        
        resumeButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            CloseSubMenu();
            Singleton<SoundController>.Instance.SetBackgroundMusicVolume(regularMusicVolume);

			Singleton<StoryManager>.Instance.ResumeStory();

            // work around a potential bug that sometimes impacts puzzle orientation
            Singleton<GridManager>.Instance.EnsureGridPositions();
        };
        
        quitButton.UIItem.OnClick += () =>
        {
            Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
            // Opens the confirmation over this panel; the music stays lowered until that panel
            // hides.
            parentMenu.ShowSubMenu(eSubMenus.HudQuitConfirmMenu, null);
        };

		editorModeButton.UIItem.OnClick += () =>
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);

			// Activate the level editor
			GameObject levelEditor = (GameObject)Resources.Load("Prefabs/LevelManagers/LevelEditorManager");
			// Loads the editor prefab from Resources on every tap and instantiates a new copy each
			// time.
			Instantiate(levelEditor);
			CloseSubMenu();
		};
        
        regularMusicVolume = Singleton<SoundController>.Instance.GetBackgroundMusicVolume();
    }
    
    public override void OnShow(BaseMenu parent, float delay = 0, Action onShowAction = null)
    {
        base.OnShow(parent, delay, onShowAction);
        
        sfxToggle.DisabledObject.SetActive(Singleton<SoundController>.Instance.sfxIsMuted);
        musicToggle.DisabledObject.SetActive(Singleton<SoundController>.Instance.musicIsMuted);
        
        // With a stored volume of 0.8, the music drops to 0.2 while the panel is up.
        Singleton<SoundController>.Instance.SetBackgroundMusicVolume(regularMusicVolume * 0.25f);
    }
}
