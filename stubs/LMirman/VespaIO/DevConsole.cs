// Stand-in for the developer console (LMirman.VespaIO): runs typed lines and keeps what it logs.
using System;
using System.Collections.Generic;
using LMirman.VespaIO.Console;
using LMirman.VespaIO.LLAPI;

namespace LMirman.VespaIO
{
	public static class DevConsole
	{
		private static readonly List<(string Text, LogStyling Styling)> History = new List<(string Text, LogStyling Styling)>();

		/// <summary>Raised with every logged line and its styling.</summary>
		public static event Action<string, LogStyling> Logged = (_, _) => { };

		/// <summary>Every line logged so far, oldest first.</summary>
		public static IReadOnlyList<(string Text, LogStyling Styling)> LogHistory => History;

		/// <summary>Whether the console window is open (set by the window).</summary>
		public static bool ConsoleActive { get; set; }

		public static void Log(string message, LogStyling styling = LogStyling.Plain)
		{
			History.Add((message, styling));
			Logged(message, styling);
		}

		/// <summary>
		/// Runs a line as typed in the console window: "command arg1 \"arg two\"". An unknown command,
		/// a wrong argument count, a bad argument or an exception in the command is logged as an
		/// error, never thrown.
		/// </summary>
		public static void ProcessInput(string line)
		{
			CommandSet.Execute(line);
		}

		/// <summary>
		/// The suggestion the command's [CommandAutofill] methods give for the last word of the line
		/// (an empty word when the line ends in a space), skipping the excluded values; null if none.
		/// </summary>
		public static AutofillValue GetAutofill(string line, IEnumerable<string> exclusions = null)
		{
			return CommandSet.GetAutofill(line, exclusions);
		}

		/// <summary>Every suggestion for the last word of the line, in the order they are offered.</summary>
		public static List<string> GetAutofillValues(string line)
		{
			List<string> values = new List<string>();
			AutofillValue value;
			while (values.Count < 1000 && (value = GetAutofill(line, values)) != null && !values.Contains(value.Word))
			{
				values.Add(value.Word);
			}
			return values;
		}
	}
}
