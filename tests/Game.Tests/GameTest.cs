using System;
using System.IO;
using System.Linq;
using TorriRo;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Each test starts on a fresh engine with an empty save folder; both are put back afterwards.
	// The helpers the test classes share: the Player's commands, what the screen shows, and the errors the game threw.
	public abstract class GameTest : IDisposable
	{
		protected readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		readonly string oldDataPath = Application.persistentDataPath;

		protected GameTest()
		{
			EngineHost.Reset();
			BaseMenu.IsInAnimatedTransition = false;
			Application.persistentDataPath = folder;
			Directory.CreateDirectory(folder);
		}

		public virtual void Dispose()
		{
			EngineHost.Reset();
			Application.persistentDataPath = oldDataPath;
			Directory.Delete(folder, true);
		}

		// The Player's typed commands, one after another
		protected static void Do(params string[] lines)
		{
			foreach (string line in lines)
				Player.Command(line);
		}

		// Starts the level as MenuPreLevel does, and runs through the target banner and the pieces popping in
		protected static void StartLevel(int level)
		{
			MenuManager.Instance.ReplaceMenu(eMenus.LevelHudScreen, true, () =>
			{
				UnityEngine.Object.Instantiate(Resources.Load("Prefabs/LevelManagers/LevelManager"));
				Singleton<GridManager>.Instance.StartWithLevel(level);
			});
			EngineHost.RunSeconds(10f);
		}

		// The active object whose path ends in NAME (a name, or the end of a path such as "PreLevelPanel(Clone)/LevelText"), or null
		protected static GameObject Find(string name)
		{
			return EngineHost.AllObjects.FirstOrDefault(go => go.activeInHierarchy && PathOf(go).EndsWith("/" + name));
		}

		// The text of that object: null if none is shown, "" if it has no text
		protected static string Text(string name)
		{
			GameObject go = Find(name);
			return go == null ? null : go.GetComponent<tk2dTextMesh>() != null ? go.GetComponent<tk2dTextMesh>().text : "";
		}

		// "/Root/Parent/NAME"
		protected static string PathOf(GameObject go)
		{
			string path = "/" + go.name;
			for (Transform t = go.transform.parent; t != null; t = t.parent)
				path = "/" + t.name + path;
			return path;
		}

		// Nothing the game threw since the engine was reset; if it did, what
		protected static void NoErrors()
		{
			Assert.True(EngineHost.Errors.Count == 0, string.Join("\n", EngineHost.Errors.Select(e => e.ToString())));
		}
	}
}
