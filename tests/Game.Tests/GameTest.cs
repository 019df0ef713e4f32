using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
	// Each test starts on a fresh engine with an empty save folder; both are put back afterwards.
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
	}
}
