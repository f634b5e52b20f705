// Stand-in for Rewired's InputMapper (Rewired): Start listens for one element; a test delivers the captured element with StandInCapture.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class InputMapper
	{
		public enum Status
		{
			Idle,
			Listening
		}

		public class Options
		{
			public float timeout = 5f;
			public bool ignoreMouseXAxis;
			public bool ignoreMouseYAxis;
			public bool allowKeyboardKeysWithModifiers = true;
			public bool allowKeyboardModifierKeyAsPrimary;
			public float holdDurationToMapKeyboardModifierKeyAsPrimary;
			public bool allowButtonsOnFullAxisAssignment = true;
			public Predicate<ControllerPollingInfo> isElementAllowedCallback;
		}

		public class Context
		{
			public int actionId;
			public ControllerMap controllerMap;
			public AxisRange actionRange;
			public ActionElementMap actionElementMapToReplace;
		}

		public class StartedEventData
		{
			public InputMapper inputMapper;
		}

		public class StoppedEventData
		{
			public InputMapper inputMapper;
		}

		public class InputMappedEventData
		{
			public InputMapper inputMapper;
			public ActionElementMap actionElementMap;
		}

		private static readonly List<InputMapper> Listening = new List<InputMapper>();

		private Status currentStatus = Status.Idle;
		private float startTime;

		public Options options { get; set; } = new Options();
		public Context context { get; private set; }

		public event Action<StartedEventData> StartedEvent;
		public event Action<StoppedEventData> StoppedEvent;
		public event Action<InputMappedEventData> InputMappedEvent;

		public Status status
		{
			get
			{
				Tick();
				return currentStatus;
			}
		}

		public float timeRemaining
		{
			get
			{
				Tick();
				return currentStatus == Status.Listening ? Mathf.Max(0f, options.timeout - (Time.unscaledTime - startTime)) : 0f;
			}
		}

		/// <summary>
		/// Start only records the context and joins the listening list. Nothing here polls a
		/// controller, so a binding arrives only through StandInCapture; Rewired's mapper reads the
		/// devices itself while it listens.
		/// </summary>
		public bool Start(Context mappingContext)
		{
			if (mappingContext?.controllerMap == null)
			{
				return false;
			}
			context = mappingContext;
			startTime = Time.unscaledTime;
			currentStatus = Status.Listening;
			if (!Listening.Contains(this))
			{
				Listening.Add(this);
			}
			StartedEvent?.Invoke(new StartedEventData { inputMapper = this });
			return true;
		}

		public void Stop()
		{
			if (currentStatus != Status.Listening)
			{
				return;
			}
			currentStatus = Status.Idle;
			Listening.Remove(this);
			StoppedEvent?.Invoke(new StoppedEventData { inputMapper = this });
		}

		/// <summary>Stops a capture whose timeout has run out (unscaled time).</summary>
		private void Tick()
		{
			if (currentStatus == Status.Listening && options.timeout > 0f && Time.unscaledTime - startTime >= options.timeout)
			{
				Stop();
			}
		}

		internal static void TickAll()
		{
			foreach (InputMapper mapper in Listening.ToArray())
			{
				mapper.Tick();
			}
		}

		/// <summary>
		/// Stand-in (not Rewired API): the element a player pressed while a mapper listens. Every listening
		/// mapper whose map is for that controller type and whose options allow the element binds it:
		/// bindings on the same element in that map are replaced, InputMappedEvent is raised, then the
		/// mapper stops. Returns whether any mapper took it.
		/// </summary>
		public static bool StandInCapture(ControllerPollingInfo info)
		{
			bool taken = false;
			foreach (InputMapper mapper in Listening.ToArray())
			{
				taken |= mapper.Capture(info);
			}
			return taken;
		}

		private bool Capture(ControllerPollingInfo info)
		{
			Tick();
			if (currentStatus != Status.Listening || context.controllerMap.controllerType != info.controllerType)
			{
				return false;
			}
			if (options.isElementAllowedCallback != null && !options.isElementAllowedCallback(info))
			{
				return false;
			}
			bool isAxis = info.elementType == ControllerElementType.Axis;
			if (info.controllerType == ControllerType.Mouse && isAxis &&
			    (options.ignoreMouseXAxis && info.elementIdentifierId == 0 || options.ignoreMouseYAxis && info.elementIdentifierId == 1))
			{
				return false;
			}
			if (!isAxis && context.actionRange == AxisRange.Full && !options.allowButtonsOnFullAxisAssignment)
			{
				InputAction action = ReInput.mapping.GetAction(context.actionId);
				if (action != null && action.type == InputActionType.Axis)
				{
					return false;
				}
			}

			Pole contribution = context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
			AxisRange elementRange = !isAxis || context.actionRange == AxisRange.Full ? AxisRange.Full : info.axisPole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative;
			// Modifier keys are always None here, whatever allowKeyboardKeysWithModifiers says,
			// and the options for holding a modifier key as primary are never read.
			ElementAssignment assignment = new ElementAssignment(info.controllerType, info.elementType, info.elementIdentifierId, elementRange,
				info.keyboardKey, ModifierKeyFlags.None, context.actionId, contribution, false);

			ControllerMap map = context.controllerMap;
			foreach (ActionElementMap existing in map.AllMaps)
			{
				if (existing == context.actionElementMapToReplace ||
				    existing.elementIdentifierId == assignment.elementIdentifierId && (!isAxis || existing.axisRange == elementRange || elementRange == AxisRange.Full))
				{
					map.DeleteElementMap(existing.id);
				}
			}
			map.CreateElementMap(assignment, out ActionElementMap created);
			InputMappedEvent?.Invoke(new InputMappedEventData { inputMapper = this, actionElementMap = created });
			Stop();
			return true;
		}
	}
}
