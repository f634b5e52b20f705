// Stand-in for Rewired's controllers (Rewired): keyboard, mouse, joysticks and custom controllers whose buttons, keys and motors a test sets and the game reads.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// A device. Element ids: the axes are 0..axisCount-1, then the buttons (button index i is
	/// element id axisCount + i). On the keyboard, a key's element id is its (int)KeyCode.
	/// </summary>
	public abstract class Controller
	{
		private static int nextId;
		private readonly Dictionary<int, InputValue> buttons = new Dictionary<int, InputValue>();

		public class Element
		{
			public int id;
			public string name;
			public ControllerElementType type;
		}

		protected Controller(ControllerType type, string name, int axisCount, int buttonCount)
		{
			this.type = type;
			this.name = name;
			this.axisCount = axisCount;
			this.buttonCount = buttonCount;
			id = type == ControllerType.Joystick || type == ControllerType.Custom ? nextId++ : 0;
		}

		public int id { get; }
		public string name { get; }
		public ControllerType type { get; }
		public int axisCount { get; }
		public int buttonCount { get; }

		public virtual Element GetElementById(int elementIdentifierId)
		{
			if (elementIdentifierId < 0 || elementIdentifierId >= axisCount + buttonCount)
			{
				return null;
			}
			bool isAxis = elementIdentifierId < axisCount;
			return new Element
			{
				id = elementIdentifierId,
				type = isAxis ? ControllerElementType.Axis : ControllerElementType.Button,
				name = isAxis ? "Axis " + elementIdentifierId : "Button " + (elementIdentifierId - axisCount)
			};
		}

		internal InputValue Button(int index)
		{
			if (!buttons.TryGetValue(index, out InputValue value))
			{
				value = new InputValue();
				buttons.Add(index, value);
			}
			return value;
		}

		public bool GetButton(int index) => Button(index).Held(false);

		public bool GetButtonDown(int index) => Button(index).Down(false);

		/// <summary>Stand-in (not Rewired API): the host presses or releases a button by index (seen from the next frame).</summary>
		public void SetButton(int index, bool pressed)
		{
			Button(index).Set(pressed ? 1f : 0f);
			ReInput.MarkActive(this);
		}
	}

	public class Keyboard : Controller
	{
		internal Keyboard() : base(ControllerType.Keyboard, "Keyboard", 0, 0)
		{
		}

		public override Element GetElementById(int elementIdentifierId)
		{
			return elementIdentifierId <= 0 ? null : new Element { id = elementIdentifierId, type = ControllerElementType.Button, name = ((KeyCode)elementIdentifierId).ToString() };
		}

		public bool GetKeyDown(KeyCode key) => GetButtonDown((int)key);

		/// <summary>Stand-in (not Rewired API): the host presses or releases a key (seen from the next frame).</summary>
		public void SetKey(KeyCode key, bool pressed) => SetButton((int)key, pressed);
	}

	/// <summary>Axes 0 (X), 1 (Y), 2 (wheel); buttons 0 left, 1 right, 2 middle, 3..6 extra.</summary>
	public class Mouse : Controller
	{
		internal Mouse() : base(ControllerType.Mouse, "Mouse", 3, 7)
		{
		}

		/// <summary>Nothing moves the pointer here: it stays at the origin.</summary>
		public Vector2 screenPosition => Vector2.zero;

		public Vector2 screenPositionDelta => Vector2.zero;
	}

	/// <summary>A gamepad: 6 axes, 16 buttons and 2 vibration motors that keep the level set (until its duration ends).</summary>
	public class Joystick : Controller
	{
		private readonly float[] motorLevels = new float[2];
		private readonly float[] motorEndTimes = { float.PositiveInfinity, float.PositiveInfinity };

		internal Joystick(string name) : base(ControllerType.Joystick, name, 6, 16)
		{
		}

		public int vibrationMotorCount => motorLevels.Length;

		public float GetVibration(int motorIndex)
		{
			if (motorIndex < 0 || motorIndex >= motorLevels.Length) return 0f;
			return Time.unscaledTime < motorEndTimes[motorIndex] ? motorLevels[motorIndex] : 0f;
		}

		public void SetVibration(int motorIndex, float motorLevel)
		{
			SetVibration(motorIndex, motorLevel, 0f);
		}

		/// <summary>A duration of zero or less keeps the level until it is changed.</summary>
		public void SetVibration(int motorIndex, float motorLevel, float duration)
		{
			if (motorIndex < 0 || motorIndex >= motorLevels.Length) return;
			motorLevels[motorIndex] = Mathf.Clamp01(motorLevel);
			motorEndTimes[motorIndex] = duration > 0f ? Time.unscaledTime + duration : float.PositiveInfinity;
		}

		public void StopVibration()
		{
			for (int i = 0; i < motorLevels.Length; i++)
			{
				SetVibration(i, 0f);
			}
		}
	}

	public class CustomController : Controller
	{
		internal CustomController(string name) : base(ControllerType.Custom, name, 6, 16)
		{
		}
	}

	public class ControllerStatusChangedEventArgs
	{
		public ControllerStatusChangedEventArgs(ControllerType controllerType)
		{
			this.controllerType = controllerType;
		}

		public ControllerType controllerType { get; }
	}

	/// <summary>What an InputMapper captured: a test fills it and hands it to <see cref="InputMapper.StandInCapture"/>.</summary>
	public struct ControllerPollingInfo
	{
		public bool success;
		public ControllerType controllerType;
		public ControllerElementType elementType;
		public int elementIdentifierId;
		public KeyCode keyboardKey;
		public Pole axisPole;
	}
}
