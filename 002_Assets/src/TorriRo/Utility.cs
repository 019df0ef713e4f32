using UnityEngine;

namespace TorriRo
{
	public class Utility
	{
		static System.Random sharedRandom;

		// One generator for the game, drawn from UnityEngine.Random so a seeded run repeats.
		public static System.Random SharedRandom
		{
			get
			{
				if (sharedRandom == null)
					sharedRandom = new UnityRandom();
				return sharedRandom;
			}
		}

		public static bool RandomBool()
		{
			return Random.value < 0.5f;
		}

		// The size of the screen in world units, as the main camera sees it.
		public static Vector2 ScreenSizeWorldspace
		{
			get
			{
				Camera camera = Camera.main;
				Vector3 bottomLeft = camera.ScreenToWorldPoint(new Vector3(0, 0, 0));
				Vector3 topRight = camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
				return new Vector2(Mathf.Abs(topRight.x - bottomLeft.x), Mathf.Abs(topRight.y - bottomLeft.y));
			}
		}

		// System.Random's Next and NextDouble all draw through Sample.
		class UnityRandom : System.Random
		{
			// Random.value may be 1, which Sample must stay below
			protected override double Sample()
			{
				return Random.value % 1.0;
			}
		}
	}
}
