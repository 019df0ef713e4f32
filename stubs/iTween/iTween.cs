// Stand-in for the iTween tweening library (written from the game's calls): one component per tween on its object, run over game time.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, spring, easeInSine, easeOutSine, easeInOutSine, easeOutExpo, easeInBounce, easeOutElastic }
	public enum LoopType { none, pingPong }

	private enum Kind { MoveTo, MoveBy, ScaleTo, ScaleBy, RotateTo, RotateBy, ShakeRotation, ValueTo }

	[NonSerialized] private Hashtable args;
	[NonSerialized] private Kind kind;
	[NonSerialized] private bool started, stopped, backwards, isLocal;
	[NonSerialized] private float delay, time, elapsed;
	[NonSerialized] private EaseType ease;
	[NonSerialized] private LoopType loop;
	[NonSerialized] private Vector3 from, to;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			hash[args[i]] = args[i + 1];
		}
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.MoveTo, args); }
	public static void MoveTo(GameObject target, Vector3 position, float time) { Launch(target, Kind.MoveTo, Hash("position", position, "time", time)); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, Kind.MoveBy, args); }
	public static void MoveBy(GameObject target, Vector3 amount, float time) { Launch(target, Kind.MoveBy, Hash("amount", amount, "time", time)); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.ScaleTo, args); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { Launch(target, Kind.ScaleTo, Hash("scale", scale, "time", time)); }
	public static void ScaleBy(GameObject target, Hashtable args) { Launch(target, Kind.ScaleBy, args); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, Kind.RotateTo, args); }
	public static void RotateTo(GameObject target, Vector3 rotation, float time) { Launch(target, Kind.RotateTo, Hash("rotation", rotation, "time", time)); }
	public static void RotateBy(GameObject target, Hashtable args) { Launch(target, Kind.RotateBy, args); }
	public static void ShakeRotation(GameObject target, Vector3 amount, float time) { Launch(target, Kind.ShakeRotation, Hash("amount", amount, "time", time)); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.ValueTo, args); }

	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.Halt();
		}
	}

	public static void Stop(GameObject target, bool includechildren)
	{
		Stop(target);
		if (!includechildren) return;
		for (int i = 0; i < target.transform.childCount; i++)
		{
			Stop(target.transform.GetChild(i).gameObject, true);
		}
	}

	private static void Launch(GameObject target, Kind kind, Hashtable source)
	{
		// Keys are matched without regard to case ("easeType" and "easetype" both occur).
		Hashtable args = new Hashtable();
		foreach (DictionaryEntry entry in source)
		{
			args[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
		}

		// A newer tween of the same sort takes over from the older ones on the object.
		if (kind != Kind.ValueTo)
		{
			foreach (iTween other in target.GetComponents<iTween>())
			{
				if (!other.stopped && Group(other.kind) == Group(kind)) other.Halt();
			}
		}

		iTween tween = target.AddComponent<iTween>();
		tween.args = args;
		tween.kind = kind;
		tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		tween.isLocal = args.ContainsKey("islocal") && Convert.ToBoolean(args["islocal"]);
		tween.ease = (EaseType)ToEnum(typeof(EaseType), args["easetype"], EaseType.linear);
		tween.loop = (LoopType)ToEnum(typeof(LoopType), args["looptype"], LoopType.none);
	}

	private static object ToEnum(Type type, object value, object fallback)
	{
		if (value == null) return fallback;
		if (value is string) return Enum.Parse(type, (string)value, true);
		return value;
	}

	private static int Group(Kind kind)
	{
		switch (kind)
		{
			case Kind.MoveTo: case Kind.MoveBy: return 0;
			case Kind.ScaleTo: case Kind.ScaleBy: return 1;
			case Kind.ValueTo: return 3;
			default: return 2;
		}
	}

	private void Halt()
	{
		stopped = true;
		Destroy(this);
	}

	private void Update()
	{
		if (stopped || args == null) return;
		if (!started)
		{
			delay -= Time.deltaTime;
			if (delay > 0f) return;
			started = true;
			Begin();
		}

		elapsed += Time.deltaTime;
		if (elapsed < time)
		{
			float percent = elapsed / time;
			Apply(backwards ? 1f - percent : percent);
			return;
		}

		if (loop == LoopType.pingPong)
		{
			elapsed = 0f;
			backwards = !backwards;
			Apply(backwards ? 1f : 0f);
			return;
		}

		Apply(1f);
		Halt();
		Fire("oncomplete", args["oncompleteparams"]);
	}

	// Reads where the tween starts from and where it ends.
	private void Begin()
	{
		switch (kind)
		{
			case Kind.MoveTo:
				from = isLocal ? transform.localPosition : transform.position;
				to = Target(from, "position");
				break;
			case Kind.MoveBy:
				from = isLocal ? transform.localPosition : transform.position;
				to = from + Target(Vector3.zero, "amount");
				break;
			case Kind.ScaleTo:
				from = transform.localScale;
				to = Target(from, "scale");
				break;
			case Kind.ScaleBy:
				from = transform.localScale;
				to = Vector3.Scale(from, Target(Vector3.one, "amount"));
				break;
			case Kind.RotateTo:
				from = isLocal ? transform.localEulerAngles : transform.eulerAngles;
				Vector3 end = Target(from, "rotation");
				to = from + new Vector3(Turn(from.x, end.x), Turn(from.y, end.y), Turn(from.z, end.z));
				break;
			case Kind.RotateBy:
				// The amount counts whole turns.
				from = isLocal ? transform.localEulerAngles : transform.eulerAngles;
				to = from + Target(Vector3.zero, "amount") * 360f;
				break;
			case Kind.ShakeRotation:
				from = transform.localEulerAngles;
				to = Target(Vector3.zero, "amount");
				break;
			case Kind.ValueTo:
				from = new Vector3(Convert.ToSingle(args["from"]), 0f, 0f);
				to = new Vector3(Convert.ToSingle(args["to"]), 0f, 0f);
				break;
		}
	}

	// The vector under key, or the start with the single "x", "y", "z" values given.
	private Vector3 Target(Vector3 start, string key)
	{
		if (args[key] is Vector3) return (Vector3)args[key];
		if (args.ContainsKey("x")) start.x = Convert.ToSingle(args["x"]);
		if (args.ContainsKey("y")) start.y = Convert.ToSingle(args["y"]);
		if (args.ContainsKey("z")) start.z = Convert.ToSingle(args["z"]);
		return start;
	}

	private static float Turn(float start, float end)
	{
		float delta = (end - start) % 360f;
		if (delta > 180f) delta -= 360f;
		if (delta < -180f) delta += 360f;
		return delta;
	}

	private void Apply(float percent)
	{
		if (kind == Kind.ShakeRotation)
		{
			// A swing that dies away and ends back where it began.
			float swing = (1f - percent) * Mathf.Sin(percent * Mathf.PI * 12f);
			transform.localEulerAngles = from + to * swing;
			return;
		}

		float eased = Ease(ease, percent);
		Vector3 value = from + (to - from) * eased;
		switch (kind)
		{
			case Kind.MoveTo:
			case Kind.MoveBy:
				if (isLocal) transform.localPosition = value;
				else transform.position = value;
				break;
			case Kind.ScaleTo:
			case Kind.ScaleBy:
				transform.localScale = value;
				break;
			case Kind.RotateTo:
			case Kind.RotateBy:
				if (isLocal) transform.localEulerAngles = value;
				else transform.eulerAngles = value;
				break;
			case Kind.ValueTo:
				Fire("onupdate", value.x);
				break;
		}
	}

	// A delegate is called with the value; a method name is sent to the "...target" object (default: this one).
	private void Fire(string key, object value)
	{
		object callback = args[key];
		if (callback is Action<object>)
		{
			((Action<object>)callback)(value);
		}
		else if (callback is string)
		{
			GameObject target = args[key + "target"] as GameObject;
			if (target == null) target = gameObject;
			if (value == null) target.SendMessage((string)callback);
			else target.SendMessage((string)callback, value);
		}
	}

	private static float Ease(EaseType type, float t)
	{
		switch (type)
		{
			case EaseType.spring:
				return 1f - Mathf.Cos(t * Mathf.PI * 2.5f) * (1f - t) * (1f - t);
			case EaseType.easeInSine:
				return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case EaseType.easeOutSine:
				return Mathf.Sin(t * Mathf.PI / 2f);
			case EaseType.easeInOutSine:
				return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
			case EaseType.easeOutExpo:
				return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case EaseType.easeInBounce:
				return 1f - BounceOut(1f - t);
			case EaseType.easeOutElastic:
				if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
				return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * Mathf.PI * 2f / 3f) + 1f;
			default:
				return t;
		}
	}

	private static float BounceOut(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
