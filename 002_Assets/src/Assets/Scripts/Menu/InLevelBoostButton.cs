using UnityEngine;
using TorriRo;

// A booster button of the level HUD. MenuLevelHud handles its taps: it turns the button on, and the next piece tapped
// gets the booster (GridManager uses one up). It shows how many are left, and stays locked until the player's progress unlocks it.
public class InLevelBoostButton : MonoBehaviour
{
	public eInLevelBoostType BoostType;
	public AVtk2dButton button;
	public tk2dTextMesh countLabel;
	public GameObject activeObject;
	public GameObject lockedObject;

	// A tutorial turned the booster on: that use is free
	public bool TutorialShown { get; private set; }

	private bool isActive;
	private bool isLocked;

	void Start()
	{
		UpdateAvailability();
	}

	public bool IsUnlocked()
	{
		return !isLocked && Singleton<GameData>.Instance.IsInLevelBoosterUnlocked(BoostType);
	}

	// Locks the button whatever the player's progress (at the end of a level)
	public void SetLocked(bool locked)
	{
		isLocked = locked;
		UpdateAvailability();
	}

	// Turns the button on or off and tells whether it is on now. A tutorial turns it on to show it used on the piece at tutorialGridPosition.
	public bool ToggleActive(bool fromTutorial = false, GridPosition tutorialGridPosition = null)
	{
		isActive = !isActive;
		if (isActive && fromTutorial)
		{
			TutorialShown = true;
		}
		activeObject.SetActive(isActive);
		return isActive;
	}

	public void Deactivate(bool boosterWasUsed)
	{
		isActive = false;
		if (boosterWasUsed)
		{
			// The tutorial's free use is over
			TutorialShown = false;
		}
		activeObject.SetActive(false);
	}

	public void UpdateAvailability()
	{
		bool unlocked = IsUnlocked();
		lockedObject.SetActive(!unlocked);
		countLabel.gameObject.SetActive(unlocked);
		countLabel.text = Singleton<GameData>.Instance.GetInLevelBooster(BoostType).ToString();
		countLabel.Commit();
	}
}
