using System;
using UnityEngine;

// Animations shared by the pieces and the menus, run with iTween
public static class SharedAnimations
{
	const float Gravity = 10f;

	// Knocks an object off the board: after delay it jumps riseBy up and falls away under gravity (ySpeed times the usual),
	// moving sideways by xSpeed a second towards direction (1 right, -1 left), while rotateObject spins and sprite fades out.
	// onComplete gets root when the time is up.
	public static void PopOff(GameObject root, GameObject rotateObject, GameObject moveObject, GameObject scaleObject, tk2dSprite sprite,
		Action<object> onComplete, float time, float delay, float direction, float riseBy, float xSpeed, float ySpeed)
	{
		float gravity = Gravity * ySpeed;
		float upSpeed = Mathf.Sqrt(2f * gravity * riseBy);
		Vector3 startPosition = Vector3.zero;
		Vector3 startAngles = Vector3.zero;
		Vector3 startScale = Vector3.one;
		Color startColor = Color.white;
		bool started = false;

		iTween.ValueTo(root, iTween.Hash("from", 0f, "to", time, "time", time, "delay", delay, "easetype", iTween.EaseType.linear,
			"onupdate", (Action<object>)((value) =>
			{
				if (!started)
				{
					started = true;
					startPosition = moveObject.transform.position;
					startAngles = rotateObject.transform.localEulerAngles;
					startScale = scaleObject.transform.localScale;
					startColor = sprite.color;
				}

				float t = (float)value;
				float done = t / time;
				moveObject.transform.position = startPosition + new Vector3(direction * xSpeed * t, upSpeed * t - 0.5f * gravity * t * t, 0f);
				rotateObject.transform.localEulerAngles = startAngles + new Vector3(0f, 0f, -direction * 360f * done);
				scaleObject.transform.localScale = startScale * (1f + 0.25f * done);
				Color color = startColor;
				color.a = startColor.a * (1f - done);
				sprite.color = color;
			}),
			"oncomplete", onComplete, "oncompleteparams", root));
	}

	// Grows an object from nothing to its size; elastic makes it overshoot and wobble, otherwise it springs in
	public static void SpawnIn(GameObject target, float time, bool elastic = false)
	{
		Vector3 fullScale = target.transform.localScale;
		target.transform.localScale = Vector3.zero;
		iTween.ScaleTo(target, iTween.Hash("scale", fullScale, "time", time,
			"easetype", elastic ? iTween.EaseType.easeOutElastic : iTween.EaseType.spring));
	}

	// Spins an object turns times while it shrinks away to nothing
	public static void SpiralAway(GameObject target, float time, float turns, float delay)
	{
		iTween.ScaleTo(target, iTween.Hash("scale", Vector3.zero, "time", time, "delay", delay, "easetype", iTween.EaseType.easeInSine));
		iTween.RotateBy(target, iTween.Hash("amount", new Vector3(0f, 0f, turns), "time", time, "delay", delay, "easetype", iTween.EaseType.linear));
	}
}
