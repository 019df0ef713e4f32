using System;
using System.Collections;
using UnityEngine;

namespace TorriRo
{
	// Rewarded videos. Stand-in: a video that is shown plays to its end at once and reports finished on the next frame.
	public class AVUnityAdManager : Singleton<AVUnityAdManager>
	{
		const string RewardedPlacement = "rewardedVideo";

		public Action<string> OnRewardVideoFinished;

		public void Init()
		{
			TorriRo.WindowsPlugin.Utility.DebugLog("AVUnityAdManager", "Init");
		}

		public void ShowVideo()
		{
			StartCoroutine(PlayVideo());
		}

		IEnumerator PlayVideo()
		{
			TorriRo.WindowsPlugin.Utility.DebugLog("AVUnityAdManager", "ShowVideo " + RewardedPlacement);
			yield return null;
			if (OnRewardVideoFinished != null)
				OnRewardVideoFinished(RewardedPlacement);
		}
	}
}
