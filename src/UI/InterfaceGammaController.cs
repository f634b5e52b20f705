/*
 * Gives a UI Graphic its own gamma material on Awake and keeps the material's gamma value matched
 * to the video gamma preference. The value is written on enable and again whenever a preferences
 * update includes the VideoQuality category.
 */
using LMirman.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(Graphic))]
    public class InterfaceGammaController : MonoBehaviour
    {
        private static readonly int ShaderGammaValueID = Shader.PropertyToID("_GammaValue");

        private Graphic graphic;
        private Material gammaMaterial;

        private void Awake()
        {
            graphic = GetComponent<Graphic>();

            gammaMaterial = new Material(Shader.Find("UI/GammaPostProcessed"));
            graphic.material = gammaMaterial;
        }

        private void OnEnable()
        {
            // Subscribed only while enabled and removed in OnDisable, so a disabled object does
            // not react to updates.
            Preferences.LatePreferencesUpdated += PreferencesOnLatePreferencesUpdated;
            SetValue();
        }

        private void OnDisable()
        {
            Preferences.LatePreferencesUpdated -= PreferencesOnLatePreferencesUpdated;
        }

        private void PreferencesOnLatePreferencesUpdated(PreferenceCategory category)
        {
            // HasFlag accepts any combined category that contains VideoQuality.
            if (!category.HasFlag(PreferenceCategory.VideoQuality))
                return;
            SetValue();
        }

        private void SetValue()
        {
            // The preference is an offset from 1. For example, Gamma 0.2 gives a shader value of
            // 1.2.
            gammaMaterial.SetFloat(ShaderGammaValueID, 1 + Preferences.Current.video.Gamma);
        }
    }
}
