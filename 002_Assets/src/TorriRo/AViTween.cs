using System;
using UnityEngine;

// Fades and colour changes of a 2D Toolkit object (its sprites and text meshes, children included), run by iTween.
public class AViTween
{
	public static void FadeTo(GameObject target, float alpha, float time, float delay = 0, Action onComplete = null,
		iTween.LoopType loopType = iTween.LoopType.none, iTween.EaseType easeType = iTween.EaseType.linear)
	{
		Fade(target, GetAlpha(target), alpha, time, delay, onComplete, loopType, easeType);
	}

	// Shows fromAlpha at once, then fades to toAlpha.
	public static void FadeFrom(GameObject target, float fromAlpha, float toAlpha, float time, float delay = 0, Action onComplete = null,
		iTween.LoopType loopType = iTween.LoopType.none)
	{
		SetAlpha(target, fromAlpha);
		Fade(target, fromAlpha, toAlpha, time, delay, onComplete, loopType, iTween.EaseType.linear);
	}

	public static void ColorTo(GameObject target, Color color, float time, float delay)
	{
		tk2dBaseSprite[] sprites = target.GetComponentsInChildren<tk2dBaseSprite>();
		tk2dTextMesh[] texts = target.GetComponentsInChildren<tk2dTextMesh>();
		Color[] spriteStart = Array.ConvertAll(sprites, sprite => sprite.color);
		Color[] textStart = Array.ConvertAll(texts, text => text.color);
		Action<object> update = value =>
		{
			float t = Convert.ToSingle(value);
			for (int i = 0; i < sprites.Length; i++)
				if (sprites[i] != null)
					sprites[i].color = Color.Lerp(spriteStart[i], color, t);
			for (int i = 0; i < texts.Length; i++)
				if (texts[i] != null)
					texts[i].color = Color.Lerp(textStart[i], color, t);
		};
		iTween.ValueTo(target, iTween.Hash("from", 0f, "to", 1f, "time", time, "delay", delay, "onupdate", update));
	}

	static void Fade(GameObject target, float from, float to, float time, float delay, Action onComplete, iTween.LoopType loopType, iTween.EaseType easeType)
	{
		Action<object> update = value => SetAlpha(target, Convert.ToSingle(value));
		Action<object> complete = value =>
		{
			if (onComplete != null)
				onComplete();
		};
		iTween.ValueTo(target, iTween.Hash("from", from, "to", to, "time", time, "delay", delay, "easetype", easeType, "looptype", loopType,
			"onupdate", update, "oncomplete", complete));
	}

	static float GetAlpha(GameObject target)
	{
		tk2dBaseSprite sprite = target.GetComponentInChildren<tk2dBaseSprite>();
		if (sprite != null)
			return sprite.color.a;
		tk2dTextMesh text = target.GetComponentInChildren<tk2dTextMesh>();
		return text != null ? text.color.a : 1f;
	}

	static void SetAlpha(GameObject target, float alpha)
	{
		if (target == null)
			return;
		foreach (tk2dBaseSprite sprite in target.GetComponentsInChildren<tk2dBaseSprite>())
		{
			Color color = sprite.color;
			color.a = alpha;
			sprite.color = color;
		}
		foreach (tk2dTextMesh text in target.GetComponentsInChildren<tk2dTextMesh>())
		{
			Color color = text.color;
			color.a = alpha;
			text.color = color;
		}
	}
}
