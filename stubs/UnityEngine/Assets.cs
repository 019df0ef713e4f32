// Stand-in for Unity's asset types (Sprite, Texture, Texture2D, Material, TextAsset, AudioClip): blank holders (written from the game's calls).
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
	}

	public sealed class Sprite : Object
	{
		Texture2D m_Texture;

		public Texture2D texture { get { return m_Texture ?? (m_Texture = new Texture2D { name = name }); } }
	}

	public class Material : Object
	{
		[SerializeField] Texture m_MainTexture;

		public Texture mainTexture { get { return m_MainTexture; } set { m_MainTexture = value; } }
	}

	public class TextAsset : Object
	{
		[SerializeField] string m_Text = "";

		public string text { get { return m_Text; } internal set { m_Text = value; } }
	}

	public sealed class AudioClip : Object
	{
	}
}
