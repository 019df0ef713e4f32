// Stand-in for 2D Toolkit's tk2dBaseSprite (written from the game's calls): keeps the sprite's state, draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	// One shared collection: a sprite name gets its id the first time it is used.
	private static readonly List<string> spriteNames = new List<string>();

	[SerializeField] private string spriteName = "";
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;

	public int spriteId
	{
		get
		{
			int id = spriteNames.IndexOf(spriteName);
			if (id < 0)
			{
				id = spriteNames.Count;
				spriteNames.Add(spriteName);
			}
			return id;
		}
	}

	// A sprite is drawn by a mesh renderer the game reaches through .renderer: make sure there is one.
	void Awake()
	{
		if (GetComponent<Renderer>() == null) gameObject.AddComponent<MeshRenderer>();
	}

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return new tk2dSpriteDefinition { name = spriteName }; }
	}

	public bool SetSprite(string spriteName)
	{
		this.spriteName = spriteName;
		return true;
	}

	public void SetSprite(int newSpriteId)
	{
		spriteName = spriteNames[newSpriteId];
	}
}
