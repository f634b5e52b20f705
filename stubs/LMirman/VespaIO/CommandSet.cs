// Stand-in for the console's command table (LMirman.VespaIO.LLAPI): finds, parses and runs commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace LMirman.VespaIO.LLAPI
{
	/// <summary>
	/// The [VespaCommand] and [CommandAutofill] static methods of the loaded assemblies, by command
	/// key (case-insensitive). Rebuilt when more assemblies have been loaded. A command on an instance
	/// method runs on the object of its type found in the scene.
	/// </summary>
	public static class CommandSet
	{
		private static readonly Dictionary<string, List<MethodInfo>> Commands = new Dictionary<string, List<MethodInfo>>(StringComparer.OrdinalIgnoreCase);
		private static readonly Dictionary<string, List<MethodInfo>> Autofills = new Dictionary<string, List<MethodInfo>>(StringComparer.OrdinalIgnoreCase);
		private static int scannedAssemblyCount = -1;

		private static void Refresh()
		{
			if (AppDomain.CurrentDomain.GetAssemblies().Length == scannedAssemblyCount)
			{
				return;
			}

			Commands.Clear();
			Autofills.Clear();
			foreach ((MethodInfo method, VespaCommandAttribute command) in UnityEngine.EngineHost.MethodsWith<VespaCommandAttribute>())
			{
				Add(Commands, command.Key, method);
			}
			foreach ((MethodInfo method, CommandAutofillAttribute autofill) in UnityEngine.EngineHost.MethodsWith<CommandAutofillAttribute>())
			{
				Add(Autofills, autofill.Key, method);
			}
			scannedAssemblyCount = AppDomain.CurrentDomain.GetAssemblies().Length;
		}

		private static void Add(Dictionary<string, List<MethodInfo>> table, string key, MethodInfo method)
		{
			if (!table.TryGetValue(key, out List<MethodInfo> methods))
			{
				methods = new List<MethodInfo>();
				table.Add(key, methods);
			}
			methods.Add(method);
		}

		/// <summary>
		/// Splits on white space; a double-quoted part is kept as one word (without the quotes).
		/// With keepTrailing, a line ending in white space gets an empty last word.
		/// </summary>
		public static List<string> SplitWords(string line, bool keepTrailing = false)
		{
			List<string> words = new List<string>();
			StringBuilder word = new StringBuilder();
			bool inWord = false;
			bool quoted = false;
			foreach (char c in line ?? string.Empty)
			{
				if (c == '"')
				{
					quoted = !quoted;
					inWord = true;
				}
				else if (char.IsWhiteSpace(c) && !quoted)
				{
					if (inWord)
					{
						words.Add(word.ToString());
						word.Clear();
						inWord = false;
					}
				}
				else
				{
					word.Append(c);
					inWord = true;
				}
			}

			if (inWord || (keepTrailing && words.Count > 0))
			{
				words.Add(word.ToString());
			}
			return words;
		}

		/// <summary>Runs a typed line. Errors are logged to DevConsole, never thrown.</summary>
		public static void Execute(string line)
		{
			List<string> words = SplitWords(line);
			if (words.Count == 0)
			{
				return;
			}

			Refresh();
			string key = words[0];
			string[] arguments = words.Skip(1).ToArray();
			if (!Commands.TryGetValue(key, out List<MethodInfo> overloads))
			{
				DevConsole.Log($"Unknown command \"{key}\".", Console.LogStyling.Error);
				return;
			}

			List<MethodInfo> candidates = overloads
				.Where(method => RequiredCount(method) <= arguments.Length && arguments.Length <= method.GetParameters().Length)
				.OrderBy(method => method.GetParameters().Length - arguments.Length)
				.ToList();
			if (candidates.Count == 0)
			{
				DevConsole.Log($"\"{key}\" does not take {arguments.Length} argument(s). Usage: {string.Join(" | ", overloads.Select(Usage))}", Console.LogStyling.Error);
				return;
			}

			string error = null;
			foreach (MethodInfo method in candidates)
			{
				if (TryConvertArguments(method, arguments, out object[] values, out string conversionError))
				{
					Invoke(key, method, values);
					return;
				}
				error ??= conversionError;
			}
			DevConsole.Log($"Bad argument for \"{key}\": {error}", Console.LogStyling.Error);
		}

		private static void Invoke(string key, MethodInfo method, object[] values)
		{
			UnityEngine.Object target = method.IsStatic ? null : UnityEngine.Object.FindObjectOfType(method.DeclaringType);
			if (!method.IsStatic && target == null)
			{
				DevConsole.Log($"\"{key}\" needs a {method.DeclaringType.Name} in the scene.", Console.LogStyling.Error);
				return;
			}

			try
			{
				method.Invoke(target, values);
			}
			catch (TargetInvocationException exception)
			{
				Exception inner = exception.InnerException ?? exception;
				DevConsole.Log($"\"{key}\" failed: {inner.GetType().Name}: {inner.Message}", Console.LogStyling.Error);
			}
		}

		private static int RequiredCount(MethodInfo method) => method.GetParameters().Count(parameter => !parameter.IsOptional);

		private static string Usage(MethodInfo method)
		{
			IEnumerable<string> parameters = method.GetParameters()
				.Select(parameter => parameter.IsOptional ? $"[{TypeName(parameter.ParameterType)} {parameter.Name}]" : $"{TypeName(parameter.ParameterType)} {parameter.Name}");
			return string.Join(" ", new[] { method.GetCustomAttribute<VespaCommandAttribute>()?.Key ?? method.Name }.Concat(parameters));
		}

		private static string TypeName(Type type)
		{
			return type == typeof(int) ? "int"
				: type == typeof(float) ? "float"
				: type == typeof(bool) ? "bool"
				: type == typeof(string) ? "string"
				: type.Name;
		}

		private static bool TryConvertArguments(MethodInfo method, string[] arguments, out object[] values, out string error)
		{
			ParameterInfo[] parameters = method.GetParameters();
			values = new object[parameters.Length];
			error = null;
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i >= arguments.Length)
				{
					values[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : Type.Missing;
					continue;
				}

				if (!TryConvert(arguments[i], parameters[i].ParameterType, out values[i]))
				{
					error = $"\"{arguments[i]}\" cannot be read as {TypeName(parameters[i].ParameterType)} {parameters[i].Name}.";
					return false;
				}
			}
			return true;
		}

		public static bool TryConvert(string text, Type type, out object value)
		{
			value = null;
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				type = underlying;
			}

			if (type == typeof(string))
			{
				value = text;
				return true;
			}
			if (type == typeof(bool))
			{
				if (bool.TryParse(text, out bool flag) || text == "1" || text == "0")
				{
					value = flag || text == "1";
					return true;
				}
				return false;
			}
			if (type.IsEnum)
			{
				if (Enum.TryParse(type, text, true, out object parsed) && (Enum.IsDefined(type, parsed) || type.IsDefined(typeof(FlagsAttribute), false)))
				{
					value = parsed;
					return true;
				}
				return false;
			}
			if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
			{
				if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
				{
					return false;
				}
				value = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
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

		/// <summary>
		/// Asks the command's [CommandAutofill] methods, in order, for a suggestion for the last word
		/// of the line, skipping the excluded values. Null when there is none.
		/// </summary>
		public static AutofillValue GetAutofill(string line, IEnumerable<string> exclusions)
		{
			List<string> words = SplitWords(line, true);
			if (words.Count < 2)
			{
				return null;
			}

			Refresh();
			if (!Autofills.TryGetValue(words[0], out List<MethodInfo> methods))
			{
				return null;
			}

			AutofillBuilder builder = new AutofillBuilder(words, exclusions);
			foreach (MethodInfo method in methods)
			{
				try
				{
					if (method.Invoke(null, new object[] { builder }) is AutofillValue value)
					{
						return value;
					}
				}
				catch (TargetInvocationException exception)
				{
					Exception inner = exception.InnerException ?? exception;
					DevConsole.Log($"Autofill for \"{words[0]}\" failed: {inner.Message}", Console.LogStyling.Error);
					return null;
				}
			}
			return null;
		}
	}
}
