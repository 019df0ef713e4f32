using System;
using System.Collections;
using TorriRo;

// Shows the tutorials and story scenes of the levels and the map. No story content is written yet:
// no level has a tutorial, so no story is ever loaded or active.
public class StoryManager : Singleton<StoryManager>
{
	// The story shown once every level is finished is kept under this level number
	public const int FinishedAllLevelsTutorial = GameConstants.NumberOfLevels + 1;

	public Action StoryFinishedHandler;
	public Action<eInLevelBoostType, GridPosition> StoryActivatedBoostHandler;

	public bool hasActiveStory
	{
		get { return false; }
	}

	public bool hasStoryLoaded
	{
		get { return false; }
	}

	// The tutorial to play at the start of the level, or null when it has none
	public Story CheckForAndLoadTutorial(int levelNumber, bool isReplay)
	{
		return null;
	}

	// True when unlocking the level starts a story on the map
	public bool LevelHasNowUnlocked(int level, int delay)
	{
		return false;
	}

	public bool LevelHasNowUnlockedWillShowTutorial(int level)
	{
		return false;
	}

	public void PauseStory()
	{
	}

	public void ResumeStory()
	{
	}

	public void CancelAnyActiveStory()
	{
	}

	// Hides the speech bubble so the player can see the move the tutorial asks for
	public IEnumerator HideSpeechToSeeMove()
	{
		yield break;
	}
}
