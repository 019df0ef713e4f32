/*
 * Shows the paywall-unlocked confirmation, and both of its buttons replace it with the pre-level
 * menu. OnInitialize shows the star total against (LevelProgress - 1) * 3 and unlocks the level on
 * the map when the current menu is a MenuMap. OnShow unlocks it in GameData.
 */
using UnityEngine;
using System;
using TorriRo;

public class MenuMapPayWallUnlocked : BaseSubMenu{

	public AVtk2dButton closeButton;
	public AVtk2dButton ContinueButton;
	public tk2dTextMesh starsLabel;

	public override void OnInitialize(){
		closeButton.UIItem.OnClick += () => {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			this.parentMenu.ReplaceSubMenu(eSubMenus.PreLevelMenu);
		};
		
		ContinueButton.UIItem.OnClick += () => {
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			this.parentMenu.ReplaceSubMenu(eSubMenus.PreLevelMenu);
		};
		
		MenuMap currMenu = MenuManager.Instance.GetCurrentMenu() as MenuMap;
		
		if(currMenu != null){
			starsLabel.text = Singleton<GameData>.Instance.TotalNumberOfStars + "/" + ((Singleton<GameData>.Instance.LevelProgress -1) * 3);
			currMenu.UnlockPayWallLevel();
		}

	}
	
	public override void OnShow(BaseMenu parent, float delay = 0f, System.Action onShowAction = null){
		base.OnShow(parent, delay, onShowAction);
		Singleton<GameData>.Instance.UnlockPayWall();
	}
}
