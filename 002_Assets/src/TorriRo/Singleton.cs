using UnityEngine;

namespace TorriRo
{
	// Base of the game's managers: Instance is the live object of type T, made on a new GameObject when there is none.
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		protected static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						GameObject owner = new GameObject(typeof(T).Name);
						DontDestroyOnLoad(owner);
						instance = owner.AddComponent<T>();
					}
				}
				return instance;
			}
		}

		// True when a live T exists; never makes one.
		public static bool HasInstance()
		{
			if (instance == null)
				instance = FindObjectOfType<T>();
			return instance != null;
		}
	}
}
