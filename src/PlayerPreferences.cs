/*
 * Gameplay and interface preferences for the player: look sensitivity, field of view, toggle
 * behaviour and display options. Numeric values live in ClampedFields with their own default and
 * range. LookSensitivity combines the per-axis sensitivity with the invert flags.
 */
using JetBrains.Annotations;
using ObraNex.ENA4.UI;
using LMirman.Utilities;
using Newtonsoft.Json;
using UnityEngine;

namespace ObraNex.ENA4
{
	// ReSharper disable InconsistentNaming
	public class PlayerPreferences
	{
		/// <summary>
		/// Defaults to 1.5 and is kept between 1.2 and 2.5.
		/// </summary>
		public ClampedField<float> focusFovDenominator = new(1.5f, 1.2f, 2.5f);

		public ClampedField<float> lookSensitivityX = new(2f, .1f, 8f);
		public ClampedField<float> lookSensitivityY = new(2f, .1f, 8f);

		/// <summary>
		/// Defaults to 75 and is kept between 55 and 95.
		/// </summary>
		public ClampedField<float> fieldOfView = new(75, 55, 95);

		public bool showFPS;
		public bool crosshair;

		public bool useQuickInterfaceAnimations = false;
		public bool useTopDownDialogueHistory;

		public bool toggleSprint = true;
		public bool toggleCrouch;
		public bool disableSprintOnStop = true;
		
		public bool invertLookX;
		public bool invertLookY;

		/// <summary>
		/// Excluded from JSON because it is derived. Example: defaults with invertLookY set give
		/// (2, -2).
		/// </summary>
		[JsonIgnore]
		public Vector2 LookSensitivity => new Vector2(invertLookX ? -lookSensitivityX : lookSensitivityX, invertLookY ? -lookSensitivityY : lookSensitivityY);


		public DialogueSkipperOverlay.SkipSensitivity skipSensitivity = DialogueSkipperOverlay.SkipSensitivity.Стандарт;
		public SaveDataPlayerTimer.Category saveTimeDisplay = SaveDataPlayerTimer.Category.РеальноеВремя;
	}
}
