using UnityEngine;

namespace TorriRo
{
	// Helpers for showing pictures (profile pictures, icons) as 2D Toolkit sprites.
	public class AVtk2dSprite
	{
		// A new sprite object showing the whole texture, from a sprite collection made of it.
		public static tk2dSprite CreateTk2dSprite(Texture2D texture)
		{
			if (texture == null)
				return new GameObject("sprite").AddComponent<tk2dSprite>();
			GameObject spriteObject = tk2dSprite.CreateFromTexture(texture, tk2dSpriteCollectionSize.Default(),
				new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width * 0.5f, texture.height * 0.5f));
			return spriteObject.GetComponent<tk2dSprite>();
		}

		// Puts replacement where original was (same parent, place, rotation and layer), destroys original and points it at replacement.
		// With matchSize the replacement is scaled to cover the same area as the original; otherwise it keeps its own size.
		public static void ReplaceSpriteWithSprite(ref tk2dSprite original, tk2dSprite replacement, bool matchSize = false)
		{
			Transform from = original.transform;
			Transform to = replacement.transform;
			Vector3 originalSize = Size(original);

			to.parent = from.parent;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			replacement.gameObject.layer = original.gameObject.layer;
			replacement.gameObject.SetActive(original.gameObject.activeSelf);

			if (matchSize)
				MatchSize(replacement, originalSize);

			Object.Destroy(original.gameObject);
			original = replacement;
		}

		// Shows another sprite of the collection at the size the old one had on screen.
		public static void SetSpriteWithMatchedSize(ref tk2dSprite sprite, string spriteName)
		{
			Vector3 size = Size(sprite);
			sprite.SetSprite(spriteName);
			MatchSize(sprite, size);
		}

		static Vector3 Size(tk2dSprite sprite)
		{
			Renderer renderer = sprite.GetComponent<Renderer>();
			return renderer == null ? Vector3.zero : renderer.bounds.size;
		}

		static void MatchSize(tk2dSprite sprite, Vector3 size)
		{
			Vector3 current = Size(sprite);
			if (size.x <= 0 || size.y <= 0 || current.x <= 0 || current.y <= 0)
				return;
			Vector3 scale = sprite.transform.localScale;
			sprite.transform.localScale = new Vector3(scale.x * size.x / current.x, scale.y * size.y / current.y, scale.z);
		}
	}
}
