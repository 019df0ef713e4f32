// Stand-in for the Unity player's frame loop and scene loading: the host (Player, tests) drives the stand-in engine through this class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal class Invocation
		{
			public MonoBehaviour owner;
			public string methodName;
			public double due;
			public int frame;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();          // live GameObjects, in creation order
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // their scripts
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static int buildingTemplate;  // > 0 while a prefab file is read: new objects are templates
		internal static int deferWake;         // > 0 while a scene or a clone is built: Awake/OnEnable wait
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static readonly List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();
		static int pendingLevel = -1;
		static bool inFrame, dirty;

		public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		// Debug.Log* and the game's exceptions go to standard error only when true.
		public static bool Verbose;

		// Exceptions thrown by the game's messages and coroutines (Unity logs them and goes on).
		public static readonly List<Exception> Errors = new List<Exception>();

		public static event Action<string> UrlOpened;
		public static event Action QuitRequested;

		public static GameObject[] AllObjects { get { return Live.ToArray(); } }

		internal static List<GameObject> Live { get { Compact(); return objects; } }

		static MonoBehaviour[] Scripts() { Compact(); return behaviours.ToArray(); }

		// Destroyed objects are dropped from the lists in one go.
		static void Compact()
		{
			if (!dirty) return;
			dirty = false;
			objects.RemoveAll(o => o.engineDestroyed);
			behaviours.RemoveAll(b => b.engineDestroyed);
		}

		public static void RegisterScene(int index, Action setup) { scenes[index] = setup; }

		public static void SetMouse(Vector3 screenPosition, bool held) { Input.SetMouse(screenPosition, held); }

		public static void PressKey(KeyCode key) { Input.PressKey(key); }

		public static void Deserialize(GameObject root) { Serialization.Deserialize(root); }

		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

		public static void Focus(bool focused) { Broadcast("OnApplicationFocus", focused); }

		public static void Quit()
		{
			Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		// Runs S seconds of frames (60 a second, whatever Time.timeScale is).
		public static void RunSeconds(float seconds)
		{
			int frames = (int)Math.Round(seconds * 60.0);
			for (int i = 0; i < frames; i++) Frame();
		}

		public static void Frame()
		{
			if (inFrame) throw new InvalidOperationException("Frame() called inside a frame");
			inFrame = true;
			try
			{
				Time.BeginFrame();
				Input.BeginFrame();
				MonoBehaviour[] scripts = Scripts();
				foreach (MonoBehaviour mb in scripts)
					if (Ready(mb) && !mb.engineStarted)
					{
						mb.engineStarted = true;
						IEnumerator routine = Messages.Send(mb, "Start") as IEnumerator;
						if (routine != null) mb.StartCoroutine(routine);
					}
				if (Time.timeScale > 0)
					Call(scripts, "FixedUpdate");
				Call(scripts, "Update");
				RunInvokes();
				Coroutine.Resume(false);
				Call(scripts, "LateUpdate");
				Coroutine.Resume(true);
				DestroyDue();
				if (pendingLevel >= 0)
				{
					int level = pendingLevel;
					pendingLevel = -1;
					LoadScene(level);
				}
			}
			finally
			{
				inFrame = false;
			}
		}

		public static void Reset()
		{
			// again for the objects that OnDestroy makes while everything goes (a singleton asked for once more)
			for (int pass = 0; pass < 10 && objects.Exists(go => !go.engineDestroyed); pass++)
				foreach (GameObject go in objects.ToArray())
					if (go.transform.parentTransform == null) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			invokes.Clear();
			Coroutine.running.Clear();
			pendingDestroy.Clear();
			scenes.Clear();
			pendingLevel = -1;
			deferWake = buildingTemplate = 0;
			Time.Reset();
			Input.Reset();
			Resources.ClearCache();
			PlayerPrefs.Unload();
			Random.InitState(0);
			Application.loadedLevel = 0;
			Errors.Clear();
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			if (Verbose) Console.Error.WriteLine(e);
		}

		internal static void OpenURL(string url) { if (UrlOpened != null) UrlOpened(url); }

		internal static void RequestQuit() { if (QuitRequested != null) QuitRequested(); }

		internal static void LoadLevel(int index)
		{
			if (inFrame) pendingLevel = index;
			else LoadScene(index);
		}

		static void LoadScene(int index)
		{
			Action setup;
			if (!scenes.TryGetValue(index, out setup))
			{
				Debug.LogError("Level " + index + " is not registered");
				return;
			}
			foreach (GameObject go in AllObjects)
				if (!go.engineDestroyed && go.transform.parentTransform == null && !go.keepOnLoad) DestroyNow(go);
			Application.loadedLevel = index;
			deferWake++;
			try
			{
				setup();
			}
			finally
			{
				deferWake--;
			}
			if (deferWake == 0)
				foreach (GameObject go in AllObjects)
					if (go.alive && go.transform.parentTransform == null && go.activeSelf) Wake(go);
		}

		static bool Ready(MonoBehaviour mb) { return !mb.engineDestroyed && mb.engineAwoken && mb.enabled && mb.engineGameObject.activeInHierarchy; }

		static void Call(MonoBehaviour[] scripts, string message)
		{
			foreach (MonoBehaviour mb in scripts)
				if (mb.engineStarted && Ready(mb)) Messages.Send(mb, message);
		}

		static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour mb in Scripts())
				if (!mb.engineDestroyed && mb.engineAwoken && mb.engineGameObject.activeInHierarchy) Messages.Send(mb, message, arg);
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
				if (i.frame < Time.frameCount && Time.timeAsDouble >= i.due && invokes.Remove(i) && !i.owner.engineDestroyed)
					Messages.Send(i.owner, i.methodName);
		}

		// ---- life cycle ----

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && deferWake == 0 && c.engineGameObject.alive && c.engineGameObject.activeInHierarchy) WakeScript(mb);
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			if (!go.alive) return;
			bool now = go.activeInHierarchy;
			if (now && !was && deferWake == 0) Wake(go);
			else if (was && !now) Sleep(go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.engineAwoken || mb.engineDestroyed || !mb.engineGameObject.alive) return;
			if (mb.enabled && !mb.engineOnEnabled && mb.engineGameObject.activeInHierarchy)
			{
				mb.engineOnEnabled = true;
				Messages.Send(mb, "OnEnable");
			}
			else if (!mb.enabled && mb.engineOnEnabled)
			{
				mb.engineOnEnabled = false;
				Messages.Send(mb, "OnDisable");
			}
		}

		// Awake and OnEnable for the scripts of an object that has become active, then its active children.
		internal static void Wake(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!go.alive || !go.activeInHierarchy) return;
				if (c is MonoBehaviour && !c.engineDestroyed) WakeScript((MonoBehaviour)c);
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf && go.activeInHierarchy) Wake(child.gameObject);
		}

		static void WakeScript(MonoBehaviour mb)
		{
			if (!mb.engineAwoken)
			{
				mb.engineAwoken = true;
				Messages.Send(mb, "Awake");
			}
			if (mb.enabled && !mb.engineOnEnabled && !mb.engineDestroyed && mb.engineGameObject.activeInHierarchy)
			{
				mb.engineOnEnabled = true;
				Messages.Send(mb, "OnEnable");
			}
		}

		// OnDisable for an object that has become inactive, and its coroutines stop.
		static void Sleep(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				mb.StopAllCoroutines();
				if (mb.engineOnEnabled)
				{
					mb.engineOnEnabled = false;
					Messages.Send(mb, "OnDisable");
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) Sleep(child.gameObject);
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + delay - 1e-6));
		}

		static void DestroyDue()
		{
			for (int round = 0; round < 100; round++)
			{
				List<Object> due = new List<Object>();
				pendingDestroy.RemoveAll(p =>
				{
					if (p.Value > Time.timeAsDouble) return false;
					due.Add(p.Key);
					return true;
				});
				if (due.Count == 0) return;
				foreach (Object o in due) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.engineDestroyed) return;
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null)
			{
				if (go.alive && go.activeInHierarchy) Sleep(go);
				DestroyTree(go);
				Transform parent = go.transform.parentTransform;
				if (parent != null) parent.children.Remove(go.transform);
			}
			else if (c is Transform)
				Debug.LogError("Destroying the transform component is not allowed.");
			else if (c != null)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) EndScript(mb, true);
				c.engineGameObject.components.Remove(c);
				c.engineDestroyed = true;
			}
			else
				obj.engineDestroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour) EndScript((MonoBehaviour)c, false);
				c.engineDestroyed = true;
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (!child.gameObject.engineDestroyed) DestroyTree(child.gameObject);
			go.engineDestroyed = dirty = true;
		}

		static void EndScript(MonoBehaviour mb, bool disable)
		{
			if (mb.engineDestroyed) return;
			mb.StopAllCoroutines();
			mb.CancelInvoke();
			if (disable && mb.engineOnEnabled) Messages.Send(mb, "OnDisable");
			mb.engineOnEnabled = false;
			if (mb.engineAwoken) Messages.Send(mb, "OnDestroy");
			dirty = true;
		}
	}
}
