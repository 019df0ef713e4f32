using UnityEngine;
using TorriRo;

// A booster button of the pre-level panel. Tapping it selects the booster for the level (it is used up when the level starts);
// with none left it opens the panel that sells them. A booster is locked until the player's progress unlocks it.
public class PreLevelBoostButton : MonoBehaviour
{
	public ePreLevelBoostType BoostType;
	public AVtk2dButton button;
	public tk2dSprite icon;
	public tk2dTextMesh countLabel;
	public GameObject selectedObject;

	public bool isSelected { get; protected set; }

	private bool isUnlocked;
	private MenuPreLevel menu;

	void Awake()
	{
		button.UIItem.OnClick += () =>
		{
			Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
			ToggleBoost(true);
		};
	}

	public void SetMenu(MenuPreLevel menu)
	{
		this.menu = menu;
		isUnlocked = Singleton<GameData>.Instance.IsPreLevelBoosterUnlocked(BoostType);
		UpdateDisplay();
	}

	// Locks or unlocks the booster for this level whatever the player's progress; a locked booster can be deselected too
	public void SetUnlocked(bool unlocked, bool deselect)
	{
		isUnlocked = unlocked;
		if (!unlocked && deselect && isSelected)
		{
			isSelected = false;
			menu.ActivateBoost(this, false);
		}
		UpdateDisplay();
	}

	// Selects or deselects the booster. fromTap: the player tapped it, so with none left the booster shop opens
	public void ToggleBoost(bool fromTap)
	{
		if (!isUnlocked)
		{
			return;
		}

		if (!isSelected && Singleton<GameData>.Instance.GetPreLevelBooster(BoostType) <= 0)
		{
			if (fromTap)
			{
				// Come back to this panel with the same boosters chosen and the bought one selected
				MenuPreLevel.SaveBoosters = true;
				menu.ActivateBoost(this, true);
				MenuGetPreBoosters.SetPurchaseBoostType(BoostType);
				MenuManager.Instance.GetCurrentMenu().PushSubMenu(eSubMenus.MapGetPreBoostersMenu);
			}
			return;
		}

		isSelected = !isSelected;
		menu.ActivateBoost(this, isSelected);
		UpdateDisplay();
	}

	void UpdateDisplay()
	{
		icon.SetSprite(isUnlocked ? UnlockedSpriteName() : LockedSpriteName());
		countLabel.gameObject.SetActive(isUnlocked);
		countLabel.text = Singleton<GameData>.Instance.GetPreLevelBooster(BoostType).ToString();
		countLabel.Commit();
		selectedObject.SetActive(isSelected);
	}

	string UnlockedSpriteName()
	{
		switch (BoostType)
		{
			case ePreLevelBoostType.ColourRemover: return GameConstants.SpriteNames.BoosterRainbowShellSmall;
			case ePreLevelBoostType.LineRemover: return GameConstants.SpriteNames.BoosterSpikedShellSmall;
			case ePreLevelBoostType.ExtraMoves: return GameConstants.SpriteNames.BoosterExtraMovesSmall;
			default: return GameConstants.SpriteNames.BoosterExtraTimeSmall;
		}
	}

	string LockedSpriteName()
	{
		switch (BoostType)
		{
			case ePreLevelBoostType.ColourRemover: return GameConstants.SpriteNames.BoosterRainbowShellSmallLocked;
			case ePreLevelBoostType.LineRemover: return GameConstants.SpriteNames.BoosterSpikedShellSmallLocked;
			case ePreLevelBoostType.ExtraMoves: return GameConstants.SpriteNames.BoosterExtraMovesSmallLocked;
			default: return GameConstants.SpriteNames.BoosterExtraTimeSmallLocked;
		}
	}
}
