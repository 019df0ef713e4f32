using System;
using TorriRo;

// A tutorial or story scene that StoryManager loads for a level
public class Story
{
	public void StartStory()
	{
		// No story has pages yet: it ends as soon as it starts
		Action finished = Singleton<StoryManager>.Instance.StoryFinishedHandler;
		if (finished != null)
		{
			finished();
		}
	}
}
