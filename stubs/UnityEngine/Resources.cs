// Stand-in for Unity's UnityEngine.Resources, reading the plain-text prefab files of the Resources folder (written from the game's calls).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public sealed class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		// A prefab file gives a GameObject template, a text file a TextAsset, art asked by type a blank placeholder.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			string file = Path.Combine(EngineHost.ResourcesPath, path);
			Object found;
			if (File.Exists(file + ".prefab") && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
			{
				if (!cache.TryGetValue(path + ".prefab", out found) || found == null) found = ReadPrefab(path, file + ".prefab");
				return type == typeof(Object) || type == typeof(GameObject) ? found : ((GameObject)found).GetComponent(type);
			}
			string key = path + "|" + type.FullName;
			if (cache.TryGetValue(key, out found) && found != null) return found;
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				foreach (string ext in new[] { ".txt", ".json" })
					if (File.Exists(file + ext)) found = new TextAsset { text = File.ReadAllText(file + ext) };
			}
			else if (!type.IsAbstract && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
				found = (Object)Activator.CreateInstance(type, true);
			if (found != null)
			{
				found.name = Path.GetFileName(path);
				if (!(found is TextAsset)) cache[key] = found;  // text is read afresh: the level editor rewrites its level file
			}
			return found;
		}

		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		internal static void ClearCache() { cache.Clear(); }

		// ---- the prefab file format (see notes/prefab-format.md) ----

		static GameObject ReadPrefab(string path, string file)
		{
			string[] lines = File.ReadAllLines(file);
			List<object[]> assignments = new List<object[]>();
			GameObject root = null, current = null;
			object target = null;
			EngineHost.buildingTemplate++;
			EngineHost.deferWake++;
			try
			{
				for (int n = 0; n < lines.Length; n++)
				{
					string line = lines[n].Trim();
					string where = file + ":" + (n + 1) + ": ";
					if (line.Length == 0 || line.StartsWith("#")) continue;
					if (line.StartsWith("object "))
					{
						string name = line.Substring(7).Trim();
						if (root == null)
						{
							target = current = root = new GameObject(name);
							cache[path + ".prefab"] = root;
						}
						else
							target = current = Child(root, name);
					}
					else if (line.StartsWith("component ") && current != null)
					{
						Type t = FindType(line.Substring(10).Trim());
						if (t == null) throw new FormatException(where + "unknown component type " + line.Substring(10).Trim());
						target = t == typeof(Transform) ? current.transform : current.AddComponent(t);
					}
					else if (line.Contains("=") && target != null)
					{
						int eq = line.IndexOf('=');
						assignments.Add(new object[] { target, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim(), where });
					}
					else
						throw new FormatException(where + "cannot read: " + line);
				}
				if (root == null) throw new FormatException(file + ": no object");
				foreach (object[] a in assignments)
				{
					try
					{
						if (a[0] is GameObject) SetObject((GameObject)a[0], (string)a[1], (string)a[2]);
						else Assign(a[0], a[0].GetType(), MemberPath((string)a[1]), 0, (string)a[2], root, v => { });
					}
					catch (Exception e)
					{
						if (e is TargetInvocationException) e = e.InnerException;
						throw new FormatException((string)a[3] + a[1] + ": " + e.Message, e);
					}
				}
				EngineHost.Deserialize(root);
			}
			catch
			{
				cache.Remove(path + ".prefab");
				throw;
			}
			finally
			{
				EngineHost.deferWake--;
				EngineHost.buildingTemplate--;
			}
			return root;
		}

		// The child at path "a/b" under root, made if missing.
		static GameObject Child(GameObject root, string path)
		{
			Transform t = root.transform;
			foreach (string part in path.Split('/'))
			{
				Transform next = t.Find(part);
				if (next == null)
				{
					next = new GameObject(part).transform;
					next.parentTransform = t;
					t.children.Add(next);
				}
				t = next;
			}
			return t.gameObject;
		}

		static void SetObject(GameObject go, string key, string value)
		{
			switch (key)
			{
				case "active": go.active = bool.Parse(value); break;
				case "tag": go.tag = value; break;
				case "layer": go.layer = int.Parse(value, CultureInfo.InvariantCulture); break;
				case "position": go.transform.localPosition = (Vector3)Parse(value, typeof(Vector3), null); break;
				case "rotation": go.transform.localRotation = (Quaternion)Parse(value, typeof(Quaternion), null); break;
				case "scale": go.transform.localScale = (Vector3)Parse(value, typeof(Vector3), null); break;
				default: throw new FormatException("unknown object property " + key);
			}
		}

		static string[] MemberPath(string key)
		{
			List<string> parts = new List<string>();
			foreach (Match m in Regex.Matches(key, @"[A-Za-z_][A-Za-z0-9_]*|\[\d+\]")) parts.Add(m.Value);
			return parts.ToArray();
		}

		// Sets the member at parts[i..] inside container (of the given type), then hands the container back through store.
		static void Assign(object container, Type type, string[] parts, int i, string text, GameObject root, Action<object> store)
		{
			if (i == parts.Length)
			{
				store(Parse(text, type, root));
				return;
			}
			if (container == null) container = Serialization.Create(type);
			string part = parts[i];
			if (part.StartsWith("["))
			{
				int index = int.Parse(part.Substring(1, part.Length - 2));
				Type element = Serialization.ElementType(type);
				IList list = (IList)container;
				if (list.Count <= index) list = Resize(list, type, element, index + 1);
				IList l = list;
				Assign(l[index], element, parts, i + 1, text, root, v => l[index] = v);
				container = list;
			}
			else
			{
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				FieldInfo f = null;
				for (Type t = container.GetType(); f == null && t != null; t = t.BaseType) f = t.GetField(part, flags | BindingFlags.DeclaredOnly);
				PropertyInfo p = f == null ? container.GetType().GetProperty(part, flags) : null;
				if (f == null && (p == null || !p.CanWrite)) throw new FormatException("no field " + part + " on " + container.GetType().Name);
				object box = container;
				if (i + 1 == parts.Length && text.Trim() == "null")
				{
					HashSet<string> nulls;
					if (!Serialization.writtenNull.TryGetValue(box, out nulls)) Serialization.writtenNull[box] = nulls = new HashSet<string>();
					nulls.Add(part);
				}
				if (f != null) Assign(f.GetValue(box), f.FieldType, parts, i + 1, text, root, v => f.SetValue(box, v));
				else Assign(p.CanRead ? p.GetValue(box) : null, p.PropertyType, parts, i + 1, text, root, v => p.SetValue(box, v));
			}
			store(container);
		}

		static IList Resize(IList list, Type type, Type element, int size)
		{
			if (!type.IsArray)
			{
				while (list.Count < size) list.Add(element.IsValueType ? Activator.CreateInstance(element) : null);
				return list;
			}
			Array bigger = Array.CreateInstance(element, size);
			list.CopyTo(bigger, 0);
			return bigger;
		}

		static object Parse(string text, Type type, GameObject root)
		{
			text = text.Trim();
			if (text == "null" && !type.IsValueType) return null;
			if (type == typeof(string)) return text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"") ? Unquote(text) : text;
			if (type.IsEnum) return Enum.Parse(type, text, true);
			if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			Type element = Serialization.ElementType(type);
			if (element != null)
			{
				List<string> items = text.StartsWith("#") ? null : SplitList(text);
				int count = items == null ? int.Parse(text.Substring(1)) : items.Count;
				IList list = Resize((IList)Serialization.Create(type), type, element, count);
				if (items != null && items.Exists(item => item.Trim() == "null")) Serialization.writtenNull[list] = null;
				for (int i = 0; i < count; i++)
					list[i] = items != null ? Parse(items[i], element, root) : element.IsValueType ? Activator.CreateInstance(element) : null;
				return list;
			}
			if (typeof(Object).IsAssignableFrom(type)) return Reference(text, type, root);
			string[] n = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			Func<int, float> f = k => k < n.Length ? float.Parse(n[k], CultureInfo.InvariantCulture) : 0f;
			if (type == typeof(Vector3)) return new Vector3(f(0), f(1), f(2));
			if (type == typeof(Vector2)) return new Vector2(f(0), f(1));
			if (type == typeof(Quaternion)) return Quaternion.Euler(f(0), f(1), f(2));
			if (type == typeof(Color)) return new Color(f(0), f(1), f(2), n.Length > 3 ? f(3) : 1f);
			if (type == typeof(Rect)) return new Rect(f(0), f(1), f(2), f(3));
			throw new FormatException("cannot read a " + type.Name + " from '" + text + "'");
		}

		// &child/path (an object of this prefab; & alone is the root) or @resource/path (another prefab or asset).
		static Object Reference(string text, Type type, GameObject root)
		{
			if (text.StartsWith("@"))
			{
				Object asset = Load(text.Substring(1).Trim(), type);
				if (asset == null) throw new FormatException("no resource " + text.Substring(1).Trim() + " for a " + type.Name);
				return asset;
			}
			if (!text.StartsWith("&")) throw new FormatException("a reference starts with & or @: " + text);
			string path = text.Substring(1).Trim();
			Transform t = path.Length == 0 || path == "." ? root.transform : root.transform.Find(path);
			if (t == null) throw new FormatException("no object " + path + " in the prefab");
			if (type == typeof(GameObject)) return t.gameObject;
			Component c = t.gameObject.GetComponent(type);
			if (c == null && type != typeof(Object)) throw new FormatException(path + " has no " + type.Name);
			return c ?? (Object)t.gameObject;
		}

		static string Unquote(string text)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 1; i < text.Length - 1; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length - 1)
				{
					c = text[++i];
					if (c == 'n') c = '\n';
					else if (c == 't') c = '\t';
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		// Splits "a, "b, c", d" at the commas outside quotes.
		static List<string> SplitList(string text)
		{
			List<string> items = new List<string>();
			if (text.Length == 0) return items;
			bool quoted = false;
			int start = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '"' && (i == 0 || text[i - 1] != '\\')) quoted = !quoted;
				else if (text[i] == ',' && !quoted)
				{
					items.Add(text.Substring(start, i - start));
					start = i + 1;
				}
			}
			items.Add(text.Substring(start));
			return items;
		}

		// A component type by full or short name, in any loaded assembly (the game's is loaded on demand).
		static Type FindType(string name)
		{
			Type found;
			if (types.TryGetValue(name, out found)) return found;
			try { AppDomain.CurrentDomain.Load("TropicalTrip"); } catch (Exception) { }
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] all;
				try { all = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { all = e.Types; }
				foreach (Type t in all)
					if (t != null && (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
					{
						if (t.FullName == name) return types[name] = t;
						if (found == null) found = t;
					}
			}
			return types[name] = found;
		}
	}
}
