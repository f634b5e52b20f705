/*
 * Sets a RectTransform's size from a list chosen by the current runtime font size. It reapplies
 * the size on enable and again whenever an update in the Interface preference category is
 * published, and unsubscribes on disable.
 */
using System;
using DG.Tweening;
using ObraNex.ENA4.UI;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    /// <summary>
    /// Runs OnEnable before scripts with the default order of 0, so this rect is sized early.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class FontSizeRectController : MonoBehaviour
    {
        [SerializeField, Required] private RectTransform rectTransform;
        /// <summary>
        /// Entry i is used for font size i + 1. An empty array leaves the rect untouched.
        /// </summary>
        [SerializeField] private Vector2[] sizeDeltas = Array.Empty<Vector2>();
        
        private void OnEnable()
        {
            Preferences.PreferencesUpdated += PreferencesOnPreferencesUpdated;
            UpdateValues();
        }

        private void OnDisable()
        {
            Preferences.PreferencesUpdated -= PreferencesOnPreferencesUpdated;
        }

        private void PreferencesOnPreferencesUpdated(PreferenceCategory category)
        {
            if (category.HasFlag(PreferenceCategory.Interface) == false)
            {
                return;
            }

            UpdateValues();
        }
        
        private void UpdateValues()
        {
            if (sizeDeltas.Length == 0) return;
            
            float size = (float)AccessibilityPreferences.GetRuntimeFontSize();
            // The size is truncated, shifted to zero-based and clamped. Size 2.7 gives index 1,
            // and size 9 with three entries gives index 2.
            int index = Mathf.Clamp((int)size - 1, 0, sizeDeltas.Length - 1);
            rectTransform.sizeDelta = sizeDeltas[index];
        }
    }
}
