/*
 * A sub-menu whose close button plays the press sound and pops it off the parent menu; OnShow adds
 * nothing to the base show.
 */
using System;
using UnityEngine;
using TorriRo;

public class HouseAdDisplay : BaseSubMenu
{
    public AVtk2dButton CloseButton;

    void Start () {
        CloseButton.UIItem.OnClick += closePanelWithCompletionHandler;
    }

    private void closePanelWithCompletionHandler()
    {
        Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
        parentMenu.PopSubMenu();
    }
    
    public override void OnShow(BaseMenu parent, float delay = 0, Action onShowAction = null)
    {
        // setup panel
        base.OnShow(parent, delay, onShowAction);
    }
}
