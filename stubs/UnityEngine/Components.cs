// Stand-in for Unity's built-in components (Camera, renderers, colliders, ParticleSystem, Animator, TextMesh): plain state holders (written from the game's calls).
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	// An orthographic view of Screen.width x Screen.height pixels centred on the camera, m_OrthographicSize world units half-high.
	public sealed class Camera : Behaviour
	{
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;

		public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }

		// The enabled camera tagged "MainCamera", else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (GameObject go in EngineHost.Live)
				{
					if (!go.activeInHierarchy) continue;
					Camera c = go.GetComponent<Camera>();
					if (c == null || !c.enabled) continue;
					if (go.tag == "MainCamera") return c;
					if (first == null) first = c;
				}
				return first;
			}
		}

		Vector3 HalfView { get { return new Vector3(m_OrthographicSize * Screen.width / Screen.height, m_OrthographicSize, 1f); } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 half = HalfView;
			Vector3 local = new Vector3((position.x / Screen.width * 2f - 1f) * half.x, (position.y / Screen.height * 2f - 1f) * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 half = HalfView;
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / half.x + 1f) * 0.5f * Screen.width, (local.y / half.y + 1f) * 0.5f * Screen.height, local.z);
		}
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		[SerializeField] int m_SortingOrder;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material material { get { return m_Material; } set { m_Material = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

		// A unit square around the object, scaled with it.
		public Bounds bounds { get { return new Bounds(transform.position, Abs(transform.lossyScale)); } }

		internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public Bounds bounds { get { return WorldBounds(); } }

		internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Renderer.Abs(transform.lossyScale)); }
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Size = Vector3.one;
		[SerializeField] Vector3 m_Center;

		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }

		internal override Bounds WorldBounds()
		{
			return new Bounds(transform.TransformPoint(m_Center), Renderer.Abs(Vector3.Scale(m_Size, transform.lossyScale)));
		}
	}

	public class ParticleSystem : Component
	{
		[SerializeField] bool m_EnableEmission = true;
		[SerializeField] Color m_StartColor = Color.white;

		public bool enableEmission { get { return m_EnableEmission; } set { m_EnableEmission = value; } }
		public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }

		// Nothing is drawn.
		public void Play() { }
		public void Stop() { }
		public void Clear() { }
	}

	// No animation runs.
	public class Animator : Behaviour
	{
		public void SetTrigger(string name) { }
	}

	public sealed class TextMesh : Component
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Color m_Color = Color.white;

		public string text { get { return m_Text; } set { m_Text = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}
}
