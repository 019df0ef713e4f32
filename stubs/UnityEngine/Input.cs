// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode, fed by the host through EngineHost (written from the game's calls).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None, Backspace, Return, Escape, Space, Comma, Minus, Period, Delete,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Mouse0, Mouse1
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		internal Touch(int fingerId, Vector2 position, TouchPhase phase) : this()
		{
			this.fingerId = fingerId;
			this.position = position;
			this.phase = phase;
		}

		public int fingerId { get; private set; }
		public Vector2 position { get; private set; }
		public TouchPhase phase { get; private set; }
	}

	public sealed class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
		static readonly List<KeyCode> queued = new List<KeyCode>();
		static Vector3 hostMouse, mouse, lastMouse;
		static bool hostHeld, mouseHeld, mouseWasHeld;
		static Touch[] current = new Touch[0];

		public static bool multiTouchEnabled { get; set; } = true;
		public static Vector3 mousePosition { get { return mouse; } }
		public static int touchCount { get { return current.Length; } }
		public static Touch GetTouch(int index) { return current[index]; }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !previous.Contains(key); }

		public static bool GetMouseButtonUp(int button) { return button == 0 && !mouseHeld && mouseWasHeld; }

		internal static void SetMouse(Vector3 position, bool down)
		{
			hostMouse = position;
			hostHeld = down;
		}

		internal static void PressKey(KeyCode key) { queued.Add(key); }

		// The host's input becomes this frame's state; the mouse doubles as finger 0.
		internal static void BeginFrame()
		{
			previous = held;
			held = new HashSet<KeyCode>(queued);
			queued.Clear();
			mouseWasHeld = mouseHeld;
			mouseHeld = hostHeld;
			lastMouse = mouse;
			mouse = hostMouse;
			if (!mouseHeld && !mouseWasHeld) current = new Touch[0];
			else
			{
				TouchPhase phase = !mouseWasHeld ? TouchPhase.Began : !mouseHeld ? TouchPhase.Ended : mouse != lastMouse ? TouchPhase.Moved : TouchPhase.Stationary;
				current = new[] { new Touch(0, mouse, phase) };
			}
		}

		internal static void Reset()
		{
			held.Clear();
			previous.Clear();
			queued.Clear();
			hostMouse = mouse = lastMouse = Vector3.zero;
			hostHeld = mouseHeld = mouseWasHeld = false;
			current = new Touch[0];
			multiTouchEnabled = true;
		}
	}
}
