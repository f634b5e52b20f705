/*
 * Applies the accessibility font choice and the font size preference to the TMP_Text on the same
 * object. The font present at Awake serves as the fallback when no accessibility font is chosen.
 * Settings are reapplied on enable and on any preferences update whose category includes
 * Interface, with the size picked from fontSizes by the runtime font size setting. The execution
 * order of -100 runs its Awake and OnEnable ahead of scripts at the default order.
 */
using System;
using JetBrains.Annotations;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4.UI {
    [PublicAPI, DefaultExecutionOrder(-100), RequireComponent(typeof(TMP_Text)), DisallowMultipleComponent]
    public class TextMeshFontController : MonoBehaviour {
        [SerializeField] private FontSizeMode fontSizeMode;
        [SerializeField, ShowIf(nameof(UsesDynamicFontSizes))]
        private float[] fontSizes = Array.Empty<float>();

        private TMP_Text textMesh;
        private TMP_FontAsset defaultFont;

        private bool UsesDynamicFontSizes => fontSizeMode != FontSizeMode.Nothing;

        private void Awake() {
            textMesh = GetComponent<TMP_Text>();
            // Recorded before any accessibility font is applied, so it holds the font set in the
            // inspector.
            defaultFont = textMesh.font;
        }

        private void OnEnable() {
            Preferences.PreferencesUpdated += PreferencesOnPreferencesUpdated;
            UpdateFont();
        }

        private void OnDisable() {
            Preferences.PreferencesUpdated -= PreferencesOnPreferencesUpdated;
        }

        private void PreferencesOnPreferencesUpdated(PreferenceCategory category) {
            // HasFlag also passes for combined categories that include Interface.
            if (!category.HasFlag(PreferenceCategory.Interface)) return;
            UpdateFont();
        }

        /// <summary>
        /// Replaces the fallback font and, if the component is active, applies it at once.
        /// </summary>
        public void SetDefaultFont(TMP_FontAsset fontAsset) {
            defaultFont = fontAsset;
            UpdateFont();
        }

        private void UpdateFont() {
            // Inactive objects are skipped; OnEnable applies the current state when they return.
            if (!isActiveAndEnabled) return;
            SetFont();
            SetSize();

            void SetFont() {
                textMesh.font = Preferences.Current.accessibility.accessibilityFont switch {
                    AccessibilityFontFamily.Нет => defaultFont,
                    AccessibilityFontFamily.Sans => AccessibilityPreferences.SansFont,
                    AccessibilityFontFamily.Serif => AccessibilityPreferences.SerifFont,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }

            void SetSize() {
                if (fontSizes.Length == 0) return;
                // A setting of 1 maps to the first entry. The cast truncates and the index is
                // clamped, so a setting of 4 with three entries uses the last entry, and 0 or
                // below uses the first.
                var index = Mathf.Clamp((int) AccessibilityPreferences.GetRuntimeFontSize() - 1, 0, fontSizes.Length - 1);
                var fontSize = fontSizes[index];
                switch (fontSizeMode) {
                    case FontSizeMode.StandardSize:
                        textMesh.enableAutoSizing = false;
                        textMesh.fontSize = fontSize;
                        break;
                    case FontSizeMode.AutoSizeMin:
                        textMesh.enableAutoSizing = true;
                        textMesh.fontSizeMin = fontSize;
                        break;
                    case FontSizeMode.AutoSizeMax:
                        textMesh.enableAutoSizing = true;
                        textMesh.fontSizeMax = fontSize;
                        break;
                    case FontSizeMode.Nothing:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private enum FontSizeMode {
            Nothing,
            StandardSize,
            AutoSizeMin,
            AutoSizeMax
        }
    }
}
