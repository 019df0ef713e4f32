using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TorriRo.Extensions
{
	public static class TorriRoExtensions
	{
		// Runs the action after delay seconds of game time, on the behaviour's coroutines.
		public static void DelayedAction(this MonoBehaviour behaviour, float delay, Action action)
		{
			behaviour.StartCoroutine(RunAfter(delay, action));
		}

		static IEnumerator RunAfter(float delay, Action action)
		{
			yield return new WaitForSeconds(delay);
			if (action != null)
				action();
		}

		public static void RemoveAllChildrenImmediate(this MonoBehaviour behaviour)
		{
			Transform parent = behaviour.transform;
			for (int i = parent.childCount - 1; i >= 0; i--)
				UnityEngine.Object.DestroyImmediate(parent.GetChild(i).gameObject);
		}

		// Fisher-Yates on UnityEngine.Random.
		public static void Shuffle<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
		}
	}
}
