using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TorriRo;

// Shows the tutorials of the levels (Resources/Story/Tutorials.txt). A level the player has not seen the tutorial of opens
// with its speech, and only the move the tutorial asks for is allowed until it is made. Every story is a tutorial played
// inside its level, so unlocking a level on the map starts none.
public class StoryManager : Singleton<StoryManager>
{
	// The story shown once every level is finished is kept under this level number
	public const int FinishedAllLevelsTutorial = GameConstants.NumberOfLevels + 1;

	const string TutorialsPath = "Story/Tutorials";
	const string SpeechPath = "Prefabs/Story/Speech";

	public Action StoryFinishedHandler;
	public Action<eInLevelBoostType, GridPosition> StoryActivatedBoostHandler;

	private List<Story> stories;
	private Story loadedStory;
	private Story activeStory;
	private GameObject speech;
	private bool paused;
	private bool moveMade;

	public bool hasActiveStory
	{
		get { return activeStory != null; }
	}

	public bool hasStoryLoaded
	{
		get { return loadedStory != null; }
	}

	// The tutorial to play at the start of the level, or null when it has none or the player has seen it
	public Story CheckForAndLoadTutorial(int levelNumber, bool isReplay)
	{
		paused = false;
		loadedStory = null;
		if (stories == null)
		{
			stories = new List<Story>();
			TextAsset file = (TextAsset)Resources.Load(TutorialsPath);
			foreach (string line in file.text.Split('\n'))
			{
				if (line.Trim().Length > 0 && !line.StartsWith("#"))
				{
					stories.Add(new Story(line));
				}
			}
		}

		foreach (Story story in stories)
		{
			if (story.Level == levelNumber && (isReplay || !Singleton<GameData>.Instance.HasSeenStoryAlready(levelNumber, true)))
			{
				loadedStory = story;
			}
		}
		return loadedStory;
	}

	// True when unlocking the level starts a story on the map: no story plays there
	public bool LevelHasNowUnlocked(int level, int delay)
	{
		return false;
	}

	public bool LevelHasNowUnlockedWillShowTutorial(int level)
	{
		return false;
	}

	// Story.StartStory: the story is now playing and shows its speech
	public void ShowStory(Story story)
	{
		loadedStory = null;
		activeStory = story;
		moveMade = false;
		speech = (GameObject)Instantiate(Resources.Load(SpeechPath));
		tk2dTextMesh label = speech.GetComponent<tk2dTextMesh>();
		label.text = story.Speech;
		label.Commit();
		speech.SetActive(!paused);
	}

	// Turns the booster on for the piece through the level HUD. Huds of earlier levels stay subscribed after they are gone: only live ones are told.
	public void ActivateBoost(eInLevelBoostType boost, GridPosition coords)
	{
		if (StoryActivatedBoostHandler == null)
		{
			return;
		}
		foreach (Delegate handler in StoryActivatedBoostHandler.GetInvocationList())
		{
			if (handler.Target is UnityEngine.Object && (UnityEngine.Object)handler.Target == null)
			{
				StoryActivatedBoostHandler -= (Action<eInLevelBoostType, GridPosition>)handler;
			}
			else
			{
				((Action<eInLevelBoostType, GridPosition>)handler)(boost, coords);
			}
		}
	}

	void Update()
	{
		// A booster tutorial's move is made once the grid has used up the booster it turned on
		if (activeStory != null && activeStory.Boost != eInLevelBoostType.None && !moveMade && Singleton<GridManager>.Instance.activeBoost == eInLevelBoostType.None)
		{
			StartCoroutine(HideSpeechToSeeMove());
		}
	}

	public void PauseStory()
	{
		if (activeStory == null && loadedStory == null)
		{
			return;
		}
		paused = true;
		if (speech != null)
		{
			speech.SetActive(false);
		}
	}

	public void ResumeStory()
	{
		paused = false;
		if (speech != null && !moveMade)
		{
			speech.SetActive(true);
		}
	}

	// Leaving the level: the story ends unseen and the grid allows every move again
	public void CancelAnyActiveStory()
	{
		if (activeStory != null)
		{
			Singleton<GridManager>.Instance.TutorialIsActive = false;
		}
		EndStory();
	}

	// The wanted move is made: hides the speech so the player can see it, lets it play out on the grid, then the story is seen and over
	public IEnumerator HideSpeechToSeeMove()
	{
		moveMade = true;
		if (speech != null)
		{
			speech.SetActive(false);
		}
		yield return new WaitForSeconds(0.5f);
		while (activeStory != null && !Singleton<GridManager>.Instance.CanMakeMove)
		{
			yield return null;
		}
		if (activeStory == null)
		{
			yield break;
		}

		Singleton<GameData>.Instance.SetSeenStory(activeStory.Level, true);
		Singleton<GridManager>.Instance.TutorialRequiresSpecificMove = false;
		Singleton<GridManager>.Instance.TutorialIsActive = false;
		Action finished = StoryFinishedHandler;
		EndStory();
		if (finished != null)
		{
			finished();
		}
	}

	void EndStory()
	{
		if (speech != null)
		{
			Destroy(speech);
		}
		speech = null;
		activeStory = null;
		loadedStory = null;
		paused = false;
		StoryFinishedHandler = null;
	}
}
