// Stand-in for Unity's message calls (Awake, Update, SendMessage...) on MonoBehaviours, by reflection (written from the game's calls).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Messages
	{
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// The instance method of that name (any visibility, declared on the script's own classes) taking 0 (preferred) or 1 argument.
		internal static MethodInfo Find(Type type, string name)
		{
			Dictionary<string, MethodInfo> methods;
			if (!cache.TryGetValue(type, out methods)) cache[type] = methods = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (methods.TryGetValue(name, out found)) return found;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(flags))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= (found == null ? 1 : 0))
						found = m;
			methods[name] = found;
			return found;
		}

		// Calls the message; an exception is reported (as Unity logs it) and the game goes on.
		internal static object Call(MonoBehaviour target, MethodInfo method, object arg)
		{
			ParameterInfo[] ps = method.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
				args = new object[] { arg == null && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : arg };
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				EngineHost.Report(e.InnerException);
			}
			catch (ArgumentException e)
			{
				EngineHost.Report(e);
			}
			return null;
		}

		internal static object Send(MonoBehaviour target, string name, object arg = null)
		{
			MethodInfo m = Find(target.GetType(), name);
			return m == null ? null : Call(target, m, arg);
		}
	}
}
