/*
 * Holds the accessibility settings (0–1 scalars, toggles and font choices) and works out the font
 * size that applies at runtime. GetRuntimeFontSize reads the saved setting from
 * Preferences.Current; the Авто value is resolved against the current screen size.
 */
using System;
using ObraNex.ENA4.UI;
using LMirman.Utilities;
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4
{
	[Serializable]
	public class AccessibilityPreferences
	{
		public ClampedField<float> screenShakeScalar = new(1f, 0f, 1f);
		public ClampedField<float> vibrationScalar = new(1f, 0f, 1f);
		public ClampedField<float> sprintFOVScalar = new(1f, 0f, 1f);
		
		public bool simplifyQuickTimeEvents;
		public bool removeEquipmentSway;
		public bool reduceVolumeInDialogue;
		public bool showVignette;
		
		public AccessibilityFontFamily accessibilityFont;
		public AccessibilityFontSize accessibilityFontSize;

		/// <summary>
		/// Either axis below this size counts as a small screen under the Авто font setting.
		/// </summary>
		private static readonly Vector2Int LargeFontSizeAutoThreshold = new (1600, 900);
		public static readonly TMP_FontAsset SansFont = Resources.Load<TMP_FontAsset>("Fonts/NotoSans-Regular SDF");
		public static readonly TMP_FontAsset SerifFont = Resources.Load<TMP_FontAsset>("Fonts/NotoSerif-Regular SDF");

		public const float SimpleQuickTimeRate = 0.2f;

		public const float VignetteIntensity = 0.25f;
		public const float VignetteSmoothness = 1f;

		public static AccessibilityFontSize GetRuntimeFontSize()
		{
			// Edit-mode calls, or calls made before preferences are loaded, get Стандарт instead
			// of reading settings.
			if (Application.isPlaying == false || Preferences.Current == null)
				return AccessibilityFontSize.Стандарт;
			
			AccessibilityFontSize setting = Preferences.Current.accessibility.accessibilityFontSize;
			if (setting != AccessibilityFontSize.Авто)
				return setting;

			// Example: at 1280x1024 the width is below 1600, so Большой is returned even though
			// the height is above 900.
			if (Screen.width < LargeFontSizeAutoThreshold.x || Screen.height < LargeFontSizeAutoThreshold.y)
				return AccessibilityFontSize.Большой;
			
			return AccessibilityFontSize.Стандарт;
		}
	}
}
