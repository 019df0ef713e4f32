/*
 * A sub-menu whose yes and close buttons both play the button sound and pop this sub-menu off its
 * parent.
 */
using UnityEngine;

public class RecivedLifeFromVideo : BaseSubMenu
{
    public TorriRo.AVtk2dButton YesButton = null;
    public TorriRo.AVtk2dButton CloseButton = null;


    // Use this for initialization
    void Start()
    {


        // Both buttons share one handler, so yes and close behave identically.
        YesButton.UIItem.OnClick += closePanelWithCompletionHandler;
        CloseButton.UIItem.OnClick += closePanelWithCompletionHandler;


    }

    void closePanelWithCompletionHandler()
    {
        TorriRo.Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
        parentMenu.PopSubMenu();
    }

    public override void OnShow(BaseMenu parent, float delay = 0.0f, System.Action onShowAction = null)
    {
        base.OnShow(parent, delay, onShowAction);
    }
}
