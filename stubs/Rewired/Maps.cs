// Stand-in for Rewired's actions and controller maps (Rewired): actions from src/RewiredConsts, maps that keep the bindings created and deleted on them.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class InputAction
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public string descriptiveName { get; internal set; }
		public string positiveDescriptiveName { get; internal set; }
		public string negativeDescriptiveName { get; internal set; }
		public InputActionType type { get; internal set; }
		public int categoryId { get; internal set; }
		public bool userAssignable { get; internal set; } = true;
	}

	public class InputCategory
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public string descriptiveName { get; internal set; }
		public bool userAssignable { get; internal set; } = true;
	}

	public struct ElementAssignment
	{
		public ElementAssignmentType type;
		public int elementMapId;
		public int elementIdentifierId;
		public AxisRange axisRange;
		public KeyCode keyboardKey;
		public ModifierKeyFlags modifierKeyFlags;
		public int actionId;
		public Pole axisContribution;
		public bool invert;

		public ElementAssignment(ControllerType controllerType, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert)
		{
			type = controllerType == ControllerType.Keyboard ? ElementAssignmentType.KeyboardKey : elementType == ControllerElementType.Button ? ElementAssignmentType.Button : axisRange == AxisRange.Full ? ElementAssignmentType.FullAxis : ElementAssignmentType.SplitAxis;
			elementMapId = -1;
			this.elementIdentifierId = controllerType == ControllerType.Keyboard && keyboardKey != KeyCode.None ? (int)keyboardKey : elementIdentifierId;
			this.axisRange = axisRange;
			this.keyboardKey = keyboardKey;
			this.modifierKeyFlags = modifierKeyFlags;
			this.actionId = actionId;
			this.axisContribution = axisContribution;
			this.invert = invert;
		}

		/// <summary>A button on a mouse, joystick or custom controller.</summary>
		public ElementAssignment(int elementIdentifierId, int actionId, Pole axisContribution)
			: this(ControllerType.Joystick, ControllerElementType.Button, elementIdentifierId, AxisRange.Full, KeyCode.None, ModifierKeyFlags.None, actionId, axisContribution, false)
		{
		}

		/// <summary>An axis on a mouse, joystick or custom controller.</summary>
		public ElementAssignment(int elementIdentifierId, AxisRange axisRange, int actionId, Pole axisContribution)
			: this(ControllerType.Joystick, ControllerElementType.Axis, elementIdentifierId, axisRange, KeyCode.None, ModifierKeyFlags.None, actionId, axisContribution, false)
		{
		}
	}

	/// <summary>One binding: an element of a controller drives an action.</summary>
	public class ActionElementMap
	{
		public int id { get; internal set; }
		public int actionId { get; internal set; }
		public ControllerElementType elementType { get; internal set; }
		public int elementIdentifierId { get; internal set; }
		public string elementIdentifierName { get; internal set; }
		public AxisRange axisRange { get; internal set; }
		public Pole axisContribution { get; internal set; }
		public KeyCode keyCode { get; internal set; }
		public ModifierKeyFlags modifierKeyFlags { get; internal set; }
		public bool invert { get; internal set; }
		public ControllerMap controllerMap { get; internal set; }
	}

	/// <summary>The bindings of one controller in one map category and layout. Default maps hold no bindings.</summary>
	public class ControllerMap
	{
		private static int nextMapId;
		private static int nextElementMapId;
		private readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

		internal ControllerMap(Controller controller, int categoryId, int layoutId)
		{
			id = nextMapId++;
			this.controller = controller;
			this.categoryId = categoryId;
			this.layoutId = layoutId;
		}

		public int id { get; }
		public Controller controller { get; }
		public ControllerType controllerType => controller.type;
		public int categoryId { get; }
		public int layoutId { get; }
		public bool enabled { get; set; } = true;

		public IEnumerable<ActionElementMap> AllMaps => elementMaps.ToArray();

		public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) => elementMaps.FindAll(map => map.actionId == actionId);

		public bool CreateElementMap(ElementAssignment assignment)
		{
			return CreateElementMap(assignment, out ActionElementMap _);
		}

		public bool CreateElementMap(ElementAssignment assignment, out ActionElementMap result)
		{
			Controller.Element element = controller.GetElementById(assignment.elementIdentifierId);
			result = new ActionElementMap
			{
				id = nextElementMapId++,
				actionId = assignment.actionId,
				elementType = assignment.type is ElementAssignmentType.KeyboardKey or ElementAssignmentType.Button ? ControllerElementType.Button : ControllerElementType.Axis,
				elementIdentifierId = assignment.elementIdentifierId,
				elementIdentifierName = element?.name ?? string.Empty,
				axisRange = assignment.axisRange,
				axisContribution = assignment.axisContribution,
				keyCode = assignment.keyboardKey,
				modifierKeyFlags = assignment.modifierKeyFlags,
				invert = assignment.invert,
				controllerMap = this
			};
			elementMaps.Add(result);
			return true;
		}

		public bool DeleteElementMap(int elementMapId)
		{
			return elementMaps.RemoveAll(map => map.id == elementMapId) > 0;
		}
	}
}
