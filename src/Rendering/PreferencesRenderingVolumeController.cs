/*
 * Applies player video and accessibility preferences to a global post-processing volume. The first
 * Awake lazily creates one volume profile with gamma and vignette overrides, and every instance
 * shares it through static fields, attaching it to its own Volume. Settings are applied in Start,
 * and again whenever a preferences update includes the video-quality category.
 */
using LMirman.Utilities;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace ObraNex.ENA4.Rendering
{
    public class PreferencesRenderingVolumeController : MonoBehaviour
    {
        private Volume volume;
        /// <summary>
        /// Static and shared, so a later instance reuses the same profile and overrides instead of
        /// building new ones.
        /// </summary>
        private static VolumeProfile volumeProfile;

        private static LiftGammaGain colorAdjustments;
        private static Vignette vignette;

        private void Awake()
        {
            // This must run first, because the static override fields stay null until the profile
            // exists, and Start relies on them.
            VerifyHasVolumeProfile();

            if (!TryGetComponent(out volume))
            {
                volume = gameObject.AddComponent<Volume>();
            }

            volume.isGlobal = true;
            volume.weight = 1.0f;
            volume.priority = 0.0f;

            volume.profile = volumeProfile;
        }

        private void OnEnable()
        {
            Preferences.PreferencesUpdated += PreferencesOnPreferencesUpdated;
        }

        private void OnDisable()
        {
            Preferences.PreferencesUpdated -= PreferencesOnPreferencesUpdated;
        }

        private void PreferencesOnPreferencesUpdated(PreferenceCategory categories)
        {
            if (categories.HasFlag(PreferenceCategory.VideoQuality))
            {
                EstablishConfiguration();
            }
        }

        private void Start()
        {
            EstablishConfiguration();
        }

        private static void EstablishConfiguration()
        {
            vignette.active = Preferences.Current.accessibility.showVignette;
            // The colour channels stay at a neutral 1, and only the fourth component carries the
            // gamma preference.
            colorAdjustments.gamma.value = new Vector4(1, 1, 1, Preferences.Current.video.Gamma);
        }

        private static void VerifyHasVolumeProfile()
        {
            if (volumeProfile != null)
            {
                return;
            }

            volumeProfile = ScriptableObject.CreateInstance<VolumeProfile>();

            colorAdjustments = volumeProfile.Add<LiftGammaGain>();
            // Each override is switched on so the volume applies these values instead of the
            // component defaults.
            colorAdjustments.gamma.overrideState = true;

            vignette = volumeProfile.Add<Vignette>();
            vignette.color.overrideState = true;
            vignette.color.value = Color.black;
            vignette.intensity.overrideState = true;
            vignette.intensity.value = 0.25f;
            vignette.smoothness.overrideState = true;
            vignette.smoothness.value = 1.0f;
        }
    }
}
