// Stand-in for Unity's serialization: Instantiate's copy of a hierarchy and the filling of unwired fields (written from the game's calls).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // Unity's rules read the [Serializable] and [NonSerialized] flags

namespace UnityEngine
{
	static class Serialization
	{
		const int PlaceholderDepth = 3;
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		// What a prefab file sets to null on purpose stays null, as Unity keeps a written "None": fields by owner, and lists
		internal static readonly Dictionary<object, HashSet<string>> writtenNull = new Dictionary<object, HashSet<string>>(ReferenceEqualityComparer.Instance);

		// The fields Unity serializes: public or [SerializeField], not static/const/readonly/[NonSerialized], of a serializable type.
		internal static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] result;
			if (fieldCache.TryGetValue(type, out result)) return result;
			List<FieldInfo> list = new List<FieldInfo>();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(flags))
					if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType, true))
						list.Add(f);
			return fieldCache[type] = list.ToArray();
		}

		static bool IsSerializable(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			Type element = ElementType(t);
			if (element != null) return allowCollection && IsSerializable(element, false);
			return IsPlain(t);
		}

		// A [Serializable] class or struct of the game's own.
		static bool IsPlain(Type t)
		{
			return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsPrimitive && !t.IsEnum && t != typeof(string)
				&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t) && ElementType(t) == null && !(t.Namespace ?? "").StartsWith("System");
		}

		// The element type of T[] or List<T>, else null.
		internal static Type ElementType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
			return null;
		}

		internal static object Create(Type t)
		{
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}

		// ---- Instantiate ----

		internal static Object Instantiate(Object original, Tuple<Vector3, Quaternion> place)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original is Component ? ((Component)original).engineGameObject : null);
			if (source == null)
			{
				Object asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy;
			EngineHost.deferWake++;
			try
			{
				copy = CopyTree(source, null, map);
				foreach (KeyValuePair<object, object> pair in map)
					if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
				copy.name = source.name + "(Clone)";
				copy.transform.localPosition = place != null ? place.Item1 : source.transform.position;
				copy.transform.localRotation = place != null ? place.Item2 : source.transform.rotation;
			}
			finally
			{
				EngineHost.deferWake--;
			}
			if (EngineHost.deferWake == 0 && copy.alive && copy.activeSelf) EngineHost.Wake(copy);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.active = source.active;
			Transform from = source.transform, to = copy.transform;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			if (parent != null)
			{
				to.parentTransform = parent;
				parent.children.Add(to);
			}
			foreach (Component c in source.components.ToArray())
				if (!(c is Transform) && !c.engineDestroyed) map[c] = copy.AddComponent(c.GetType());
			foreach (Transform child in from.children.ToArray())
				if (!child.gameObject.engineDestroyed) CopyTree(child.gameObject, to, map);
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}

		static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null) return null;
			object mapped;
			if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			Type t = value.GetType();
			if (t.IsArray)
			{
				Array from = (Array)value, to = Array.CreateInstance(t.GetElementType(), from.Length);
				for (int i = 0; i < from.Length; i++) to.SetValue(CopyValue(from.GetValue(i), map, depth), i);
				return to;
			}
			if (ElementType(t) != null)
			{
				IList to = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) to.Add(CopyValue(item, map, depth));
				return to;
			}
			if (!IsPlain(t) || depth > 10) return value;
			object copy = Create(t);
			CopyFields(value, copy, map, depth + 1);
			return copy;
		}

		// ---- filling what a prefab file leaves unwired, as Unity's deserialization would ----

		internal static void Deserialize(GameObject root)
		{
			EngineHost.deferWake++;
			if (root.template) EngineHost.buildingTemplate++;
			try
			{
				Fill(root, 0);
			}
			finally
			{
				if (root.template) EngineHost.buildingTemplate--;
				EngineHost.deferWake--;
			}
			if (EngineHost.deferWake == 0 && root.alive && root.activeInHierarchy) EngineHost.Wake(root);
		}

		static void Fill(GameObject go, int depth)
		{
			Transform[] children = go.transform.children.ToArray();
			foreach (Component c in go.components.ToArray())
				if (!(c is Transform)) FillFields(c, go, depth, 0);
			foreach (Transform child in children) Fill(child.gameObject, depth);
		}

		static void FillFields(object target, GameObject owner, int depth, int nesting)
		{
			HashSet<string> nulls;
			writtenNull.TryGetValue(target, out nulls);
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (nulls != null && nulls.Contains(f.Name)) continue;
				object value = f.GetValue(target);
				object filled = FillValue(value, f.FieldType, f.Name, f.IsDefined(typeof(HideInInspector), false), owner, depth, nesting);
				if (!ReferenceEquals(filled, value) || f.FieldType.IsValueType) f.SetValue(target, filled);
			}
		}

		static object FillValue(object value, Type type, string name, bool hidden, GameObject owner, int depth, int nesting)
		{
			if (type == typeof(string)) return value ?? "";
			if (typeof(Object).IsAssignableFrom(type))
				return (value as Object) == null && !hidden ? Placeholder(type, name, owner, depth) ?? value : value;
			Type element = ElementType(type);
			if (element != null)
			{
				IList list = (IList)(value ?? Create(type));
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i] == null && writtenNull.ContainsKey(list)) continue;
					object item = list[i], filled = FillValue(item, element, name + "[" + i + "]", hidden, owner, depth, nesting);
					if (!ReferenceEquals(item, filled) || element.IsValueType) list[i] = filled;
				}
				return list;
			}
			if (IsPlain(type) && nesting < 8)
			{
				if (value == null) value = Create(type);
				FillFields(value, owner, depth, nesting + 1);
			}
			return value;
		}

		// A blank stand-in for an unwired object field: a child named after the field, or a blank asset.
		static Object Placeholder(Type type, string name, GameObject owner, int depth)
		{
			if (type.IsAbstract || type == typeof(Object)) return null;
			if (type == typeof(GameObject) || type == typeof(Transform))
			{
				GameObject child = NewChild(owner, name);
				return type == typeof(GameObject) ? (Object)child : child.transform;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				for (Transform t = owner.transform; t != null; t = t.parentTransform)
				{
					Component existing = t.gameObject.GetComponent(type);
					if (existing != null) return existing;
				}
				if (depth >= PlaceholderDepth) return null;
				GameObject child = NewChild(owner, name);
				Component c = child.AddComponent(type);
				Fill(child, depth + 1);
				return c;
			}
			Object asset = (Object)Create(type);
			asset.name = name;
			return asset;
		}

		static GameObject NewChild(GameObject owner, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.parentTransform = owner.transform;
			owner.transform.children.Add(child.transform);
			return child;
		}
	}
}
