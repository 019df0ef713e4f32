using UnityEngine;

namespace TorriRo
{
	public class AVDebug
	{
		public static void LogError(string message)
		{
			Debug.LogError(message);
		}

		public static void LogWarning(string message)
		{
			Debug.LogWarning(message);
		}
	}
}
