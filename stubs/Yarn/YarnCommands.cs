// Stand-in for Yarn Spinner's command dispatch (Yarn.Unity): [YarnCommand] methods found by reflection and called with converted arguments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LMirman.VespaIO.LLAPI;
using UnityEngine;

namespace Yarn.Unity
{
	internal static class YarnCommands
	{
		private static Dictionary<string, MethodInfo> commands;
		private static int scannedAssemblyCount;

		/// <summary>
		/// Runs one command line ("name arg1 arg2"). Returns what the method returned (an
		/// IEnumerator or Coroutine is to be waited for), or null. Errors are logged.
		/// </summary>
		internal static object Run(string commandText)
		{
			// Words as the console splits them: spaces part them, double quotes group them.
			List<string> args = CommandSet.SplitWords(commandText);
			if (args.Count == 0)
			{
				return null;
			}
			string name = args[0];
			args.RemoveAt(0);
			if (name == "wait")
			{
				// A missing or unreadable wait time waits 0 seconds in this stub, whereas Yarn
				// Spinner's built-in wait takes one float parameter and reports the bad argument
				// instead.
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
					if (!CommandSet.TryConvert(args[i], parameters[i].ParameterType, out values[i]))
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
			if (commands == null || (!commands.ContainsKey(name) && AppDomain.CurrentDomain.GetAssemblies().Length != scannedAssemblyCount))
			{
				commands = new Dictionary<string, MethodInfo>();
				foreach ((MethodInfo method, YarnCommandAttribute attribute) in EngineHost.MethodsWith<YarnCommandAttribute>())
				{
					commands.TryAdd(attribute.Name ?? method.Name, method);
				}
				scannedAssemblyCount = AppDomain.CurrentDomain.GetAssemblies().Length;
			}
			return commands.TryGetValue(name, out MethodInfo found) ? found : null;
		}
	}
}
