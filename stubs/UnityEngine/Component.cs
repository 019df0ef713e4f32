// Stand-in for Unity's UnityEngine.Component and Behaviour (written from the game's calls).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject engineGameObject;

		public GameObject gameObject { get { return engineGameObject; } internal set { engineGameObject = value; } }
		public Transform transform { get { return engineGameObject.transform; } }
		public override string name { get { return engineGameObject.name; } set { engineGameObject.name = value; } }
		public Renderer renderer { get { return engineGameObject.GetComponent<Renderer>(); } }
		public Collider collider { get { return engineGameObject.GetComponent<Collider>(); } }

		public Component GetComponent(Type type) { return engineGameObject.GetComponent(type); }
		public T GetComponent<T>() { return engineGameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return engineGameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return engineGameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return engineGameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return engineGameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return engineGameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			engineGameObject.SendMessage(methodName, value, options);
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		internal bool engineAwoken, engineStarted, engineOnEnabled;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				EngineHost.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && engineGameObject.activeInHierarchy; } }
	}
}
