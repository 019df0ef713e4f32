// Stand-in for Unity's UnityEngine.MonoBehaviour, Coroutine and yield instructions (written from the game's calls).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal int engineCoroutines;  // how many of its coroutines run

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName);
			IEnumerator routine = m == null ? null : Messages.Call(this, m, value) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started on " + name);
				return null;
			}
			return Coroutine.Start(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine) { Coroutine.Stop(this, c => c.routine == routine); }
		public void StopCoroutine(string methodName) { Coroutine.Stop(this, c => c.methodName == methodName); }
		public void StopAllCoroutines() { Coroutine.Stop(this, c => true); }

		public void Invoke(string methodName, float time)
		{
			EngineHost.invokes.Add(new EngineHost.Invocation { owner = this, methodName = methodName, due = Time.timeAsDouble + time - 1e-6, frame = Time.frameCount });
		}

		public void CancelInvoke() { EngineHost.invokes.RemoveAll(i => i.owner == (object)this); }
		public void CancelInvoke(string methodName) { EngineHost.invokes.RemoveAll(i => i.owner == (object)this && i.methodName == methodName); }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool finished;
		object waitingOn;     // what the last yield returned
		double resumeTime;    // for WaitForSeconds
		int yieldFrame;       // the frame in which it last yielded
		Coroutine parent;     // a coroutine waiting for this one

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.engineGameObject.alive || !owner.engineGameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(c);
			owner.engineCoroutines++;
			c.Step();
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			if (owner.engineCoroutines == 0) return;
			foreach (Coroutine c in running.ToArray())
				if (c.owner == (object)owner && which(c)) c.Finish(false);
		}

		// A coroutine waiting for this one goes on when this one ends, not when it is stopped.
		void Finish(bool ended)
		{
			if (finished) return;
			finished = true;
			owner.engineCoroutines--;
			Coroutine p = parent;
			parent = null;
			if (ended && p != null && !p.finished && p.waitingOn == this) p.Step();
		}

		// Runs the routine up to its next yield.
		void Step()
		{
			if (finished) return;
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch (Exception e)
			{
				EngineHost.Report(e);
				more = false;
			}
			if (!more || finished)
			{
				Finish(true);
				return;
			}
			waitingOn = routine.Current;
			yieldFrame = Time.frameCount;
			if (waitingOn is WaitForSeconds) resumeTime = Time.timeAsDouble + ((WaitForSeconds)waitingOn).seconds - 1e-6; // allow for rounding of the summed frame times
			else if (waitingOn is IEnumerator)
				waitingOn = Start(owner, (IEnumerator)waitingOn, null);
			Coroutine child = waitingOn as Coroutine;
			if (child != null)
			{
				if (child.finished) waitingOn = null;
				else child.parent = this;
			}
		}

		// Called once per frame after Update (endOfFrame false) and at the end of the frame (true).
		internal static void Resume(bool endOfFrame)
		{
			running.RemoveAll(c => c.finished);
			foreach (Coroutine c in running.ToArray())
			{
				if (c.finished) continue;
				object w = c.waitingOn;
				bool ready;
				if (w is WaitForEndOfFrame) ready = endOfFrame;
				else if (endOfFrame || c.yieldFrame >= Time.frameCount) ready = false;
				else if (w is WaitForSeconds) ready = Time.timeAsDouble >= c.resumeTime;
				else if (w is WWW) ready = ((WWW)w).isDone;
				else if (w is Coroutine) ready = ((Coroutine)w).finished;
				else ready = true;
				if (ready) c.Step();
			}
		}
	}
}
