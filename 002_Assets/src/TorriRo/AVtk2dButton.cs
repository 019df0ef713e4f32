using System;
using UnityEngine;

namespace TorriRo
{
	// A 2D Toolkit button: the tk2dUIItem that takes the taps and the tk2dSprite that shows it, both on this object.
	public class AVtk2dButton : MonoBehaviour
	{
		// While pressed the sprite is shown darker.
		public bool UseFadedSpriteOnClick = false;

		[NonSerialized] tk2dUIItem uiItem;
		[NonSerialized] tk2dSprite sprite;
		[NonSerialized] Color colorBeforePress;
		[NonSerialized] bool faded;

		public tk2dUIItem UIItem
		{
			get
			{
				if (uiItem == null)
				{
					uiItem = GetComponent<tk2dUIItem>();
					if (uiItem == null)
						uiItem = gameObject.AddComponent<tk2dUIItem>();
					uiItem.OnDown += FadeSprite;
					uiItem.OnUp += RestoreSprite;
				}
				return uiItem;
			}
		}

		public tk2dSprite Sprite
		{
			get
			{
				if (sprite == null)
				{
					sprite = GetComponent<tk2dSprite>();
					if (sprite == null)
						sprite = GetComponentInChildren<tk2dSprite>();
				}
				return sprite;
			}
		}

		public bool ButtonEnabled
		{
			get { return UIItem.enabled; }
			set { UIItem.enabled = value; }
		}

		void FadeSprite()
		{
			if (!UseFadedSpriteOnClick || Sprite == null)
				return;
			colorBeforePress = Sprite.color;
			Sprite.color = new Color(colorBeforePress.r * 0.6f, colorBeforePress.g * 0.6f, colorBeforePress.b * 0.6f, colorBeforePress.a);
			faded = true;
		}

		void RestoreSprite()
		{
			if (faded && Sprite != null)
				Sprite.color = colorBeforePress;
			faded = false;
		}
	}
}
