// Stand-in for Unity's UnityEngine.GameObject (written from the game's calls).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool template;  // part of a prefab loaded from file: never alive
		internal bool keepOnLoad;
		internal bool active = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			template = EngineHost.buildingTemplate > 0;
			Transform t = new Transform();
			t.gameObject = this;
			components.Add(t);
			if (!template) EngineHost.objects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)components[0]; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentTransform)
					if (!t.gameObject.active) return false;
				return true;
			}
		}

		internal bool alive { get { return !template && !engineDestroyed; } }

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			EngineHost.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour && alive) EngineHost.behaviours.Add((MonoBehaviour)c);
			EngineHost.ComponentAdded(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.engineDestroyed) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Collect(list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			if (includeInactive || activeInHierarchy) Collect(list, includeInactive, false);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parentTransform)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		void Collect<T>(List<T> list, bool includeInactive, bool selfOnly)
		{
			foreach (Component c in components)
				if (c is T && !c.engineDestroyed) list.Add((T)(object)c);
			if (selfOnly) return;
			foreach (Transform child in transform.children.ToArray())
				if (includeInactive || child.gameObject.active) child.gameObject.Collect(list, includeInactive, false);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineHost.AllObjects)
			{
				if (!go.activeInHierarchy) continue;
				if (name.Contains("/"))
				{
					string path = "";
					for (Transform t = go.transform; t != null; t = t.parentTransform) path = "/" + t.gameObject.name + path;
					if (path == name || path == "/" + name.TrimStart('/')) return go;
				}
				else if (go.name == name) return go;
			}
			return null;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
		}

		bool Deliver(string methodName, object value)
		{
			if (!alive || !activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				MethodInfo m = Messages.Find(mb.GetType(), methodName);
				if (m == null) continue;
				any = true;
				Messages.Call(mb, m, value);
			}
			return any;
		}
	}
}
