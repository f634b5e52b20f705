// Stand-in for the console attributes (LMirman.VespaIO): marks static methods as console commands and autofills.
using System;

namespace LMirman.VespaIO
{
	/// <summary>
	/// Makes a static method the console command `key` (matched case-insensitively). Methods may
	/// share a key: the one whose parameter count fits the typed arguments runs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class VespaCommandAttribute : Attribute
	{
		public VespaCommandAttribute(string key)
		{
			Key = key;
		}

		public string Key { get; }
		public string Name { get; set; }
		public string Description { get; set; }
		public bool Cheat { get; set; }
		public bool Hidden { get; set; }
	}

	/// <summary>
	/// Marks a static method `AutofillValue Method(AutofillBuilder builder)` that suggests the
	/// arguments of the command `key`.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class CommandAutofillAttribute : Attribute
	{
		public CommandAutofillAttribute(string key)
		{
			Key = key;
		}

		public string Key { get; }
	}
}
