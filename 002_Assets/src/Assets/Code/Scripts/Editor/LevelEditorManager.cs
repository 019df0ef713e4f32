/*
 * Switches the level editor on and off. Turning it on hands the grid manager the editor HUD, shows
 * spawners, pauses the story, hides the level HUD and raises the top cameras' viewports, leaving a
 * bottom strip for the editor. Turning it off reverses these steps and then destroys this manager.
 * Start calls EnableEditor directly, without setting the backing flag, so levelEditorEnabled reads
 * false until something assigns it. The setter runs EnableEditor or DisableEditor on every
 * assignment, even when the value is unchanged.
 */
using UnityEngine;
using SmartLocalization;

using UnityEngine.UI;
using TorriRo;



public class LevelEditorManager : Singleton<LevelEditorManager> 
{
    private bool _levelEditorEnabled;
    public bool levelEditorEnabled
    {
        get
        {
            return _levelEditorEnabled;
        }
        set
        {
            _levelEditorEnabled = value;
            if ( _levelEditorEnabled )
            {
                EnableEditor();
            }
            else
            {
                DisableEditor();
            }
        }
    }


    /// <summary>
    /// topCameras needs at least two slots, because EnableEditor overwrites elements 0 and 1 with
    /// the main camera and the grid camera, replacing whatever the inspector held there.
    /// </summary>
    [SerializeField]
    tk2dCamera[] topCameras;
    [SerializeField]
    tk2dCamera gridCamera;
    [SerializeField]
    tk2dCamera bottomCamera;

    [SerializeField]
    GameObject parent;
    [SerializeField]
    GameObject editorHUD;

    GameObject MenuHud = null;

    void Start () 
    {
        if ( Singleton<GridManager>.Instance.topMask != null )
        {
            Singleton<GridManager>.Instance.topMask.SetActive(false);
        }
        EnableEditor();
    }

    void EnableEditor()
    {


        //Set Cameras to the correct layouts.
        topCameras[0] = Camera.main.GetComponent<tk2dCamera>();
        // Slot 1 and gridCamera end up as the same camera, so that camera receives both the
        // viewport change and the zoom.
        topCameras[1] = Singleton<GridCameraContainer>.Instance.GridCamera;

        gridCamera = Singleton<GridCameraContainer>.Instance.GridCamera;

        // The level HUD is looked up only while MenuHud is still null and is then cached, so
        // DisableEditor re-shows that same object. If the current menu is not a MenuLevelHud,
        // MenuHud stays null and the HUD is left untouched.
        if ( MenuHud == null )
		{
			MenuLevelHud MenuLevelHudInstance = MenuManager.Instance.GetCurrentMenu () as MenuLevelHud;

			if ( MenuLevelHudInstance != null )
			{
				MenuHud = MenuLevelHudInstance.gameObject;
			}
		}
		
		Singleton<GridManager>.Instance.StartEditorMode(editorHUD);
        Singleton<GridManager>.Instance.SetSpawnersVisible(true);
        Singleton<StoryManager>.Instance.PauseStory();
        parent.SetActive(true);
		if ( MenuHud != null )
			MenuHud.SetActive (false);
        foreach( tk2dCamera c in topCameras )
        {
            // Rect(0, 0.2, 1, 1) starts the viewport 20% up the screen. Its height of 1 runs past
            // the top edge, where Unity clips it to the screen, leaving the bottom fifth uncovered
            // by the top cameras.
            c.CameraSettings.rect = new Rect(0, 0.2f, 1, 1);
        }

        gridCamera.ZoomFactor = 0.9f;
        bottomCamera.CameraSettings.rect = new Rect(0, 0, 1, 1);

    }


    void DisableEditor ()
    {
        //Reset Camera Layouts
        //Re-Enable Main HUD
        Singleton<GridManager>.Instance.StopEditorMode();
        Singleton<StoryManager>.Instance.ResumeStory();
        parent.SetActive(false);
		if ( MenuHud != null )
			MenuHud.SetActive (true);
        foreach ( tk2dCamera c  in topCameras )
        {
            c.CameraSettings.rect = new Rect(0, 0, 1, 1);
        }

        gridCamera.ZoomFactor = 1;
        bottomCamera.CameraSettings.rect = new Rect(0, 0, 1, 1);

        // Disabling ends this manager: the instance reference is cleared and its GameObject
        // destroyed. A later assignment to levelEditorEnabled therefore has to go to a new
        // manager.
        instance = null;
        Destroy(this.gameObject);
    }
}
