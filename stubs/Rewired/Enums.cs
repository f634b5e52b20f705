// Stand-in for Rewired's enums and attributes (Rewired): plain values, as src/ names them.
using System;

namespace Rewired
{
	public enum ControllerType
	{
		Keyboard = 0,
		Mouse = 1,
		Joystick = 2,
		Custom = 20
	}

	public enum ControllerElementType
	{
		Axis = 0,
		Button = 1
	}

	public enum AxisRange
	{
		Full = 0,
		Positive = 1,
		Negative = 2
	}

	public enum Pole
	{
		Positive = 0,
		Negative = 1
	}

	[Flags]
	public enum ModifierKeyFlags
	{
		None = 0
	}

	public enum InputActionType
	{
		Axis = 0,
		Button = 1
	}

	public enum ElementAssignmentType
	{
		KeyboardKey,
		Button,
		FullAxis,
		SplitAxis
	}

	/// <summary>Marks an int field as holding an action id of the given constants class (an inspector aid).</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ActionIdPropertyAttribute : Attribute
	{
		public ActionIdPropertyAttribute(Type type)
		{
		}
	}
}

namespace Rewired.Dev
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ActionIdFieldInfoAttribute : Attribute
	{
		public string categoryName;
		public string friendlyName;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class PlayerIdFieldInfoAttribute : Attribute
	{
		public string friendlyName;
	}
}

namespace Rewired.Integration.UnityUI
{
	/// <summary>The UI input module that reads player 0's UI actions; here a plain component.</summary>
	public class RewiredStandaloneInputModule : UnityEngine.MonoBehaviour
	{
	}
}
