// Stand-in for the Unity player: loads scene 0, runs the frame loop, and reads typed commands standing in for the screen and the phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Player
{
	const string Usage = "commands: wait S | screen | tap N|NAME | swipe N|NAME up|down|left|right | key NAME | send OBJECT METHOD [ARG] | pause | resume | quit";

	static List<GameObject> numbered = new List<GameObject>();  // the tap numbers of the last screen
	static int errorsShown;
	static Dictionary<GameObject, Vector3> firstPlaces = new Dictionary<GameObject, Vector3>();  // where each item was first listed
	static bool quitRequested;

	static int Main(string[] args)
	{
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--data")
				Application.persistentDataPath = System.IO.Path.GetFullPath(args[i + 1]);
		System.IO.Directory.CreateDirectory(Application.persistentDataPath);
		EngineHost.UrlOpened += url => Console.WriteLine("[url] " + url);
		EngineHost.QuitRequested += () => quitRequested = true;

		Boot();
		ShowErrors();
		Screen(true);

		bool echo = Console.IsInputRedirected;
		while (!quitRequested)
		{
			if (!echo)
				Console.Write("> ");
			string line = Console.ReadLine();
			if (line == null)
				break;
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			if (echo)
				Console.WriteLine("> " + line);
			if (!Command(line))
				return Exit();
			ShowErrors();
		}
		return Exit();
	}

	// Loads scene 0 and runs frames until the title screen has come in.
	public static void Boot()
	{
		Scenes.Register();
		Application.LoadLevel(0);
		for (int frame = 0; frame < 600 && MenuManager.Instance == null; frame++)
			EngineHost.Frame();
		EngineHost.RunSeconds(2f);  // the title animates in
	}

	// Runs one typed command and the frames its input needs; false on quit.
	public static bool Command(string line)
	{
		string[] word = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		try
		{
			switch (word[0].ToLowerInvariant())
			{
				case "wait":
					EngineHost.RunSeconds(float.Parse(word[1], System.Globalization.CultureInfo.InvariantCulture));
					return true;
				case "screen":
					Screen(true);
					return true;
				case "tap":
				case "swipe":
					Vector2 direction = word[0].ToLowerInvariant() == "swipe" ? Direction(word[2]) : Vector2.zero;
					GameObject target = Find(word[1]);
					if (target == null)
						Console.WriteLine("no " + word[1] + " to " + word[0] + " on the screen");
					else
						Touch(target, direction);
					return true;
				case "key":
					EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), word[1], true));
					EngineHost.Frame();
					EngineHost.Frame();
					return true;
				case "send":
					GameObject receiver = GameObject.Find(word[1]);
					string[] rest = line.Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
					if (receiver == null)
						Console.WriteLine("no object called " + word[1]);
					else
						Safely(() => receiver.SendMessage(rest[2], rest.Length > 3 ? rest[3] : null));
					EngineHost.Frame();
					return true;
				case "pause":
					EngineHost.Focus(false);
					EngineHost.Pause(true);
					return true;
				case "resume":
					EngineHost.Pause(false);
					EngineHost.Focus(true);
					EngineHost.Frame();
					return true;
				case "quit":
					return false;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is OverflowException)
		{
		}
		Console.WriteLine("cannot read \"" + line + "\"; " + Usage);
		return true;
	}

	// Runs game code the player calls; its exceptions are shown as the engine's are.
	static void Safely(Action action)
	{
		try
		{
			action();
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("[error] " + e.GetType().Name + ": " + e.Message + Where(e));
		}
	}

	static int Exit()
	{
		EngineHost.Quit();
		return 0;
	}

	// ---- touches: the finger goes down on the item, moves for a swipe, and lifts; tk2d tells the item ----

	static Vector2 Direction(string name)
	{
		switch (name.ToLowerInvariant())
		{
			case "up": return new Vector2(0f, 1f);
			case "down": return new Vector2(0f, -1f);
			case "left": return new Vector2(-1f, 0f);
			case "right": return new Vector2(1f, 0f);
		}
		throw new FormatException(name);
	}

	// A swipe moves the finger a quarter of the screen's height over 6 frames; lifted away from the item, it is no click.
	static void Touch(GameObject target, Vector2 direction)
	{
		tk2dUIItem item = UIItem(target);
		Camera camera = Camera.main;
		Vector3 start = camera != null ? camera.WorldToScreenPoint(target.transform.position) : Vector3.zero;
		Vector3 end = start + (Vector3)(direction * (UnityEngine.Screen.height / 4f));
		EngineHost.SetMouse(start, true);
		EngineHost.Frame();
		if (item != null)
			Safely(() => item.Press());
		for (int step = 1; step <= (direction == Vector2.zero ? 1 : 6); step++)
		{
			EngineHost.SetMouse(Vector3.Lerp(start, end, step / 6f), true);
			EngineHost.Frame();
		}
		EngineHost.SetMouse(end, false);
		EngineHost.Frame();
		if (item != null && direction == Vector2.zero)
			Safely(item.Release);
		EngineHost.Frame();
	}

	static tk2dUIItem UIItem(GameObject go)
	{
		TorriRo.AVtk2dButton button = go.GetComponent<TorriRo.AVtk2dButton>();
		return button != null ? button.UIItem : go.GetComponent<tk2dUIItem>();
	}

	static bool TakesTap(GameObject go)
	{
		tk2dUIItem item = go.GetComponent<tk2dUIItem>();
		Collider collider = go.GetComponent<Collider>();
		return item != null ? item.enabled : go.GetComponent<TorriRo.AVtk2dButton>() != null || (collider != null && collider.enabled);
	}

	// N from the last screen, else the first item (in screen order) named NAME or whose path ends in NAME,
	// or the first item inside it.
	static GameObject Find(string name)
	{
		int number;
		if (int.TryParse(name, out number))
		{
			if (numbered.Count == 0)
				numbered = Screen(false);
			GameObject shown = number >= 1 && number <= numbered.Count ? numbered[number - 1] : null;
			return shown != null && shown.activeInHierarchy ? shown : null;
		}
		List<GameObject> items = Screen(false);
		foreach (GameObject go in items)
			if (Named(go, name))
				return go;
		foreach (GameObject go in EngineHost.AllObjects)
			if (go.activeInHierarchy && Named(go, name))
				foreach (GameObject inside in items)
					if (Path(inside).StartsWith(Path(go) + "/"))
						return inside;
		return null;
	}

	static bool Named(GameObject go, string name)
	{
		return go.name == name || Path(go).EndsWith("/" + name);
	}

	// ---- the screen as text ----

	// Lists the active objects that show a text or a sprite or take a tap, the top menu first, then its sub-menu,
	// then everything else by its root object; numbers the ones that take a tap (with their place, outside the menus). Returns those, in order.
	static List<GameObject> Screen(bool print)
	{
		BaseMenu top = MenuManager.Instance != null ? MenuManager.Instance.GetCurrentMenu() : null;
		BaseSubMenu sub = top != null ? top.GetCurrentSubMenu() : null;
		List<string> order = new List<string>();
		if (top != null)
			order.Add(Group(top.gameObject));
		if (sub != null)
			order.Add(Group(sub.gameObject));
		Dictionary<string, List<GameObject>> groups = new Dictionary<string, List<GameObject>>();
		foreach (GameObject root in EngineHost.AllObjects)
			if (root.transform.parent == null)
				Collect(root, groups, order);

		List<GameObject> taps = new List<GameObject>();
		StringBuilder text = new StringBuilder();
		foreach (string group in order)
		{
			List<GameObject> items;
			if (!groups.TryGetValue(group, out items))
				continue;
			text.AppendLine("== " + group);
			foreach (GameObject go in items)
			{
				bool tap = TakesTap(go);
				if (tap)
					taps.Add(go);
				text.Append(tap ? taps.Count.ToString().PadLeft(3) + " " : "    ").Append(Path(go)).Append(Shows(go));
				Vector3 first;
				if (!firstPlaces.TryGetValue(go, out first))
					firstPlaces[go] = first = go.transform.localPosition;
				float size = go.transform.lossyScale.x;  // a pulsing piece is scaled
				if ((tap && !group.StartsWith("menu ") && !group.StartsWith("sub-menu ")) || go.transform.localPosition != first)
					text.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, Math.Abs(size - 1f) > 0.01f ? " @{0:0.##},{1:0.##} x{2:0.##}" : " @{0:0.##},{1:0.##}",
						go.transform.position.x, go.transform.position.y, size));
				text.AppendLine();
			}
		}
		if (print)
		{
			numbered = taps;
			Console.Write(text.Length > 0 ? text.ToString() : "(nothing on screen)\n");
		}
		return taps;
	}

	static void Collect(GameObject go, Dictionary<string, List<GameObject>> groups, List<string> order)
	{
		if (!go.activeSelf)
			return;
		if (TakesTap(go) || Shows(go).Length > 0)
		{
			string group = Group(go);
			if (!groups.ContainsKey(group))
			{
				groups[group] = new List<GameObject>();
				if (!order.Contains(group))
					order.Add(group);
			}
			groups[group].Add(go);
		}
		// Siblings of the same name (pieces, copies) are listed top to bottom, left to right
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < go.transform.childCount; i++)
			children.Add(go.transform.GetChild(i));
		foreach (Transform child in children.GroupBy(c => c.name).SelectMany(g => g.OrderByDescending(c => Math.Round(c.position.y * 10f)).ThenBy(c => c.position.x)))
			Collect(child.gameObject, groups, order);
	}

	// The sub-menu or menu an object belongs to, else its root object.
	static string Group(GameObject go)
	{
		Transform t = go.transform;
		for (; t.parent != null; t = t.parent)
			if (t.GetComponent<BaseSubMenu>() != null)
				return "sub-menu " + t.name;
		return t.GetComponent<BaseMenu>() != null ? "menu " + t.name : t.name;
	}

	// What the object shows: its sprite's name in brackets and its text in quotes.
	static string Shows(GameObject go)
	{
		string shown = "";
		Renderer drawn = go.GetComponent<Renderer>();
		bool hidden = drawn != null && !drawn.enabled;
		tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
		if (sprite != null && !hidden)
			shown += " [" + sprite.CurrentSprite.name + "]";
		SpriteRenderer picture = go.GetComponent<SpriteRenderer>();
		if (picture != null && picture.sprite != null && !hidden)
			shown += " [" + picture.sprite.name + "]";
		tk2dTextMesh label = go.GetComponent<tk2dTextMesh>();
		if (label != null && !string.IsNullOrEmpty(label.text))
			shown += " \"" + label.text.Replace("\n", "\\n") + "\"";
		TextMesh mesh = go.GetComponent<TextMesh>();
		if (mesh != null && !string.IsNullOrEmpty(mesh.text))
			shown += " \"" + mesh.text.Replace("\n", "\\n") + "\"";
		return shown;
	}

	static string Path(GameObject go)
	{
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent)
			path = t.name + "/" + path;
		return path;
	}

	// The game's exceptions, as Unity's log would show them.
	static void ShowErrors()
	{
		for (; errorsShown < EngineHost.Errors.Count; errorsShown++)
		{
			Exception e = EngineHost.Errors[errorsShown];
			Console.Error.WriteLine("[error] " + e.GetType().Name + ": " + e.Message + Where(e));
		}
	}

	// The first line of the game's own code in the stack, else the first line
	static string Where(Exception e)
	{
		string[] lines = (e.StackTrace ?? "").Split('\n');
		string first = lines.FirstOrDefault(l => l.Contains(".cs:line") && !l.Contains("/stubs/")) ?? lines[0];
		return first.Trim().Length > 0 ? " (" + first.Trim() + ")" : "";
	}
}
