// Stand-in for the input glyphs (LMirman.RewiredGlyphs): the glyph of the element bound to an action, as text with no art.
using System;
using System.Linq;
using Rewired;
using UnityEngine;

namespace LMirman.RewiredGlyphs
{
	public enum HardwarePreference
	{
		Automatic,
		KeyboardAndMouse,
		Gamepad
	}

	public enum SymbolPreference
	{
		Automatic,
		Xbox,
		PlayStation,
		Nintendo
	}

	/// <summary>What to show for an input: its text, and a blank sprite named by it.</summary>
	public class Glyph
	{
		private readonly string description;
		private readonly Sprite sprite;

		public Glyph(string description, bool isInputGlyph, bool isFallbackGlyph)
		{
			this.description = description;
			IsInputGlyph = isInputGlyph;
			IsFallbackGlyph = isFallbackGlyph;
			sprite = new Sprite { name = description };
		}

		/// <summary>True when the glyph stands for a real input, not a placeholder.</summary>
		public bool IsInputGlyph { get; }

		/// <summary>True when no input is bound and a placeholder is shown.</summary>
		public bool IsFallbackGlyph { get; }

		public Sprite GetSprite(AxisRange axisRange) => sprite;

		public string GetDescription(AxisRange axisRange) => description;
	}

	public static class InputGlyphs
	{
		/// <summary>Raised when glyphs should be fetched again (preferences or devices changed).</summary>
		public static event Action RebuildGlyphs = () => { };

		public static Glyph UninitializedGlyph { get; } = new Glyph("Uninitialized", false, true);

		public static HardwarePreference HardwarePreference { get; private set; }
		public static SymbolPreference SymbolPreference { get; private set; }

		public static void SetGlyphPreferences(HardwarePreference hardwarePreference, SymbolPreference symbolPreference)
		{
			HardwarePreference = hardwarePreference;
			SymbolPreference = symbolPreference;
			MarkGlyphsDirty();
		}

		public static void MarkGlyphsDirty()
		{
			RebuildGlyphs();
		}

		/// <summary>The glyph of the action for player 0's preferred device; automatic follows the last device used.</summary>
		public static Glyph GetCurrentGlyph(int actionId, Pole pole, out AxisRange axisRange, bool forceAxis = false)
		{
			Player player = ReInput.players.GetPlayer(0);
			Controller last = player.controllers.GetLastActiveController();
			if (HardwarePreference == HardwarePreference.Gamepad || HardwarePreference == HardwarePreference.Automatic && last != null && last.type == ControllerType.Joystick)
			{
				return GetGlyph(player, ControllerType.Joystick, actionId, pole, out axisRange, forceAxis);
			}
			Glyph glyph = GetGlyph(player, ControllerType.Keyboard, actionId, pole, out axisRange, forceAxis);
			return glyph.IsFallbackGlyph ? GetGlyph(player, ControllerType.Mouse, actionId, pole, out axisRange, forceAxis) : glyph;
		}

		/// <summary>The element bound to the action (and pole; a full axis drives both) in the player's maps for that controller type, else the fallback.</summary>
		public static Glyph GetGlyph(Player player, ControllerType controllerType, int actionId, Pole pole, out AxisRange axisRange, bool forceAxis = false)
		{
			axisRange = forceAxis ? AxisRange.Full : pole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative;
			ActionElementMap bound = player.controllers.maps.GetAllMaps(controllerType).SelectMany(map => map.ElementMapsWithAction(actionId))
				.FirstOrDefault(map => forceAxis || map.axisContribution == pole || map.elementType == ControllerElementType.Axis && map.axisRange == AxisRange.Full);
			if (bound == null)
			{
				return new Glyph("Unbound", false, true);
			}
			// A gamepad's glyph comes from the symbol set the player prefers.
			bool symbolSet = controllerType == ControllerType.Joystick && SymbolPreference != SymbolPreference.Automatic;
			return new Glyph(symbolSet ? $"{SymbolPreference} {bound.elementIdentifierName}" : bound.elementIdentifierName, true, false);
		}
	}
}
