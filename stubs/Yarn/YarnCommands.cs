// Stand-in for Yarn Spinner's command dispatch (Yarn.Unity): [YarnCommand] methods found by reflection and called with converted arguments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Yarn.Unity
{
	internal static class YarnCommands
	{
		private static readonly string[] SkippedAssemblies = { "System", "Microsoft", "mscorlib", "netstandard", "Newtonsoft", "JetBrains", "xunit", "testhost", "NuGet" };
		private static Dictionary<string, MethodInfo> commands;
		private static int scannedAssemblyCount;

		/// <summary>
		/// Runs one command line ("name arg1 arg2"). Returns what the method returned (an
		/// IEnumerator or Coroutine is to be waited for), or null. Errors are logged.
		/// </summary>
		internal static object Run(string commandText)
		{
			// Words as the console splits them: spaces part them, double quotes group them.
			List<string> args = LMirman.VespaIO.LLAPI.CommandSet.SplitWords(commandText);
			if (args.Count == 0)
			{
				return null;
			}
			string name = args[0];
			args.RemoveAt(0);
			if (name == "wait")
			{
				float seconds = args.Count > 0 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0f;
				return Wait(seconds);
			}
			MethodInfo method = Find(name);
			if (method == null)
			{
				Debug.LogWarning($"Yarn: no command named \"{name}\" (<<{commandText}>>).");
				return null;
			}
			object target = null;
			if (!method.IsStatic)
			{
				GameObject holder = args.Count > 0 ? GameObject.Find(args[0]) : null;
				target = holder != null ? holder.GetComponent(method.DeclaringType) : null;
				if (target == null)
				{
					Debug.LogError($"Yarn: command \"{name}\" needs a GameObject with a {method.DeclaringType.Name} named by its first argument (<<{commandText}>>).");
					return null;
				}
				args.RemoveAt(0);
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] values = new object[parameters.Length];
			if (args.Count > parameters.Length)
			{
				Debug.LogError($"Yarn: command \"{name}\" takes at most {parameters.Length} arguments (<<{commandText}>>).");
				return null;
			}
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i < args.Count)
				{
					if (!TryConvert(args[i], parameters[i].ParameterType, out values[i]))
					{
						Debug.LogError($"Yarn: command \"{name}\": \"{args[i]}\" is not a {parameters[i].ParameterType.Name} (<<{commandText}>>).");
						return null;
					}
				}
				else if (parameters[i].HasDefaultValue)
				{
					values[i] = parameters[i].DefaultValue;
				}
				else
				{
					Debug.LogError($"Yarn: command \"{name}\" needs argument {parameters[i].Name} (<<{commandText}>>).");
					return null;
				}
			}
			try
			{
				return method.Invoke(target, values);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		private static IEnumerator Wait(float seconds)
		{
			yield return new WaitForSeconds(seconds);
		}

		private static MethodInfo Find(string name)
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (commands == null || (!commands.ContainsKey(name) && assemblies.Length != scannedAssemblyCount))
			{
				Scan(assemblies);
			}
			return commands.TryGetValue(name, out MethodInfo method) ? method : null;
		}

		private static void Scan(Assembly[] assemblies)
		{
			commands = new Dictionary<string, MethodInfo>();
			scannedAssemblyCount = assemblies.Length;
			foreach (Assembly assembly in assemblies)
			{
				if (assembly.IsDynamic || Array.Exists(SkippedAssemblies, prefix => assembly.GetName().Name.StartsWith(prefix, StringComparison.Ordinal)))
				{
					continue;
				}
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type type in types)
				{
					if (type == null)
					{
						continue;
					}
					foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					{
						YarnCommandAttribute attribute = method.GetCustomAttribute<YarnCommandAttribute>();
						if (attribute != null)
						{
							string commandName = attribute.Name ?? method.Name;
							if (!commands.ContainsKey(commandName))
							{
								commands.Add(commandName, method);
							}
						}
					}
				}
			}
		}

		private static bool TryConvert(string text, Type type, out object value)
		{
			value = null;
			if (type == typeof(string))
			{
				value = text;
				return true;
			}
			if (type == typeof(bool))
			{
				bool ok = bool.TryParse(text, out bool flag);
				value = flag;
				return ok;
			}
			if (type == typeof(int))
			{
				if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
				{
					value = number;
					return true;
				}
				bool ok = float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float real);
				value = (int)real;
				return ok;
			}
			if (type == typeof(float))
			{
				bool ok = float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float real);
				value = real;
				return ok;
			}
			if (type == typeof(double))
			{
				bool ok = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double real);
				value = real;
				return ok;
			}
			if (type.IsEnum)
			{
				try
				{
					value = Enum.Parse(type, text, true);
					return true;
				}
				catch (ArgumentException)
				{
					return false;
				}
			}
			if (type == typeof(GameObject))
			{
				value = GameObject.Find(text);
				return true;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject holder = GameObject.Find(text);
				value = holder != null ? holder.GetComponent(type) : null;
				return true;
			}
			try
			{
				value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
