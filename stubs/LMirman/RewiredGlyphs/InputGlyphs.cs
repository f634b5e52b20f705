// Stand-in for the input glyphs (LMirman.RewiredGlyphs): a glyph per action, with no art.
using System;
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

	/// <summary>What to show for an input: a sprite per axis part and a description.</summary>
	public class Glyph
	{
		private readonly string description;

		public Glyph(string description, bool isInputGlyph, bool isFallbackGlyph, Sprite sprite = null)
		{
			this.description = description;
			IsInputGlyph = isInputGlyph;
			IsFallbackGlyph = isFallbackGlyph;
			Sprite = sprite;
		}

		public Sprite Sprite { get; }

		/// <summary>True when the glyph stands for a real input, not a placeholder.</summary>
		public bool IsInputGlyph { get; }

		/// <summary>True when no input is bound and a placeholder is shown.</summary>
		public bool IsFallbackGlyph { get; }

		public Sprite GetSprite(AxisRange axisRange) => Sprite;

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

		/// <summary>The glyph of the action for player 0's current device.</summary>
		public static Glyph GetCurrentGlyph(int actionId, Pole pole, out AxisRange axisRange, bool forceAxis = false)
		{
			ControllerType controller = HardwarePreference == HardwarePreference.Gamepad ? ControllerType.Joystick : ControllerType.Keyboard;
			return GetGlyph(ReInput.players.GetPlayer(0), controller, actionId, pole, out axisRange, forceAxis);
		}

		public static Glyph GetGlyph(Player player, ControllerType controllerType, int actionId, Pole pole, out AxisRange axisRange, bool forceAxis = false)
		{
			axisRange = forceAxis ? AxisRange.Full : pole == Pole.Positive ? AxisRange.Positive : AxisRange.Negative;
			return new Glyph($"[{controllerType} {actionId}{(pole == Pole.Negative ? "-" : "")}]", true, false);
		}
	}
}
