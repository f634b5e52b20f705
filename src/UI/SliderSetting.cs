/*
 * Binds a CustomSlider on the same object to one game preference chosen in the inspector. A shared
 * static table maps each Target to a SliderVariable holding delegates that read, write and bound
 * that preference, along with its step settings and the PreferenceCategory to announce. Awake
 * looks up the entry, copies the bounds and step settings onto the slider and subscribes to its
 * changes. User edits write through the delegate and fire a preferences update, while any
 * preferences update or re-enable redraws the slider without triggering another write.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using LMirman.Utilities;
using UnityEngine;

namespace ObraNex.ENA4.UI {
    [RequireComponent(typeof(CustomSlider))]
    public class SliderSetting : MonoBehaviour {
        /// <summary>
        /// Chooses the table entry in Awake; Unity stores a serialized enum by its integer value,
        /// so this is matched against the explicit numbers in Target.
        /// </summary>
        [SerializeField] private Target target;

        private CustomSlider slider;
        /// <summary>
        /// Stays null when Awake found no entry for target; GetValue checks for that case.
        /// </summary>
        private SliderVariable variable;

        /// <summary>
        /// Read, write and bound delegates for one preference, plus the slider configuration and
        /// the category passed to Preferences.FireUpdate after each write.
        /// </summary>
        [Serializable] public class SliderVariable {
            public readonly Action<float> setValue;
            public readonly Func<float> getValue;
            /// <summary>
            /// Called only from SliderSetting.Awake, so the bounds are read once, when the slider
            /// starts.
            /// </summary>
            public readonly Func<float> getMinValue;
            public readonly Func<float> getMaxValue;
            public readonly bool wholeNumbers;
            public readonly float floatStepSize;
            public readonly int wholeStepSize;
            public readonly PreferenceCategory category;

            /// <summary>
            /// Fixed-range form: the bounds are captured as constants, so with the defaults a
            /// slider runs from 0 to 1, as all four volume entries do.
            /// </summary>
            [UsedImplicitly]
            public SliderVariable(PreferenceCategory category, Action<float> setValue, Func<float> getValue,
                float minValue = 0, float maxValue = 1, bool wholeNumbers = false, float floatStepSize = 0.1f, int wholeStepSize = 1) {
                this.category = category;
                this.setValue = setValue;
                this.getValue = getValue;
                getMinValue = () => minValue;
                getMaxValue = () => maxValue;
                this.wholeNumbers = wholeNumbers;
                this.floatStepSize = floatStepSize;
                this.wholeStepSize = wholeStepSize;
            }

            /// <summary>
            /// Dynamic-range form: the bound delegates are stored as given and evaluated when
            /// SliderSetting.Awake calls them, letting an entry take its limits from the preference
            /// object itself.
            /// </summary>
            [UsedImplicitly]
            public SliderVariable(PreferenceCategory category, Action<float> setValue, Func<float> getValue, Func<float> minValue, Func<float> maxValue,
                bool wholeNumbers = false, float floatStepSize = 0.1f, int wholeStepSize = 1) {
                this.category = category;
                this.setValue = setValue;
                this.getValue = getValue;
                getMinValue = minValue;
                getMaxValue = maxValue;
                this.wholeNumbers = wholeNumbers;
                this.floatStepSize = floatStepSize;
                this.wholeStepSize = wholeStepSize;
            }
        }

        /// <summary>
        /// Shared by all instances. Each delegate goes through Preferences.Current when it runs
        /// instead of holding a preference object, so it acts on whichever preferences are current
        /// at that moment. The frame-rate entry rounds before storing, so 62.4 becomes 62, and it
        /// sets wholeNumbers with a step of 5.
        /// </summary>
        private static readonly Dictionary<Target, SliderVariable> Variables = new() {
            {
                Target.MasterVolume, new SliderVariable(PreferenceCategory.Audio,
                    value => AudioPreferences.SetPrefValue(AudioPreferences.PrefCategory.Master, value),
                    () => AudioPreferences.GetPrefValue(AudioPreferences.PrefCategory.Master), floatStepSize: 0.05f)
            }, {
                Target.EffectsVolume, new SliderVariable(PreferenceCategory.Audio,
                    value => AudioPreferences.SetPrefValue(AudioPreferences.PrefCategory.Effects, value),
                    () => AudioPreferences.GetPrefValue(AudioPreferences.PrefCategory.Effects), floatStepSize: 0.05f)
            }, {
                Target.MusicVolume, new SliderVariable(PreferenceCategory.Audio,
                    value => AudioPreferences.SetPrefValue(AudioPreferences.PrefCategory.Music, value),
                    () => AudioPreferences.GetPrefValue(AudioPreferences.PrefCategory.Music), floatStepSize: 0.05f)
            }, {
                Target.VoiceVolume, new SliderVariable(PreferenceCategory.Audio,
                    value => AudioPreferences.SetPrefValue(AudioPreferences.PrefCategory.Voices, value),
                    () => AudioPreferences.GetPrefValue(AudioPreferences.PrefCategory.Voices), floatStepSize: 0.05f)
            }, {
                Target.HorizontalSensitivity, new SliderVariable(PreferenceCategory.Player,
                    value => Preferences.Current.player.lookSensitivityX.Value = value,
                    () => Preferences.Current.player.lookSensitivityX,
                    () => Preferences.Current.player.lookSensitivityX.Min, () => Preferences.Current.player.lookSensitivityX.Max,
                    floatStepSize: 0.2f)
            }, {
                Target.VerticalSensitivity, new SliderVariable(PreferenceCategory.Player,
                    value => Preferences.Current.player.lookSensitivityY.Value = value,
                    () => Preferences.Current.player.lookSensitivityY,
                    () => Preferences.Current.player.lookSensitivityY.Min,
                    () => Preferences.Current.player.lookSensitivityY.Max,
                    floatStepSize: 0.2f)
            }, {
                Target.FieldOfView, new SliderVariable(PreferenceCategory.Player, 
                    value => Preferences.Current.player.fieldOfView.Value = value,
                    () => Preferences.Current.player.fieldOfView, () => Preferences.Current.player.fieldOfView.Min,
                    () => Preferences.Current.player.fieldOfView.Max, floatStepSize: 1f)
            }, {
                Target.FieldOfViewRunning, new SliderVariable(PreferenceCategory.Player,
                    value => Preferences.Current.accessibility.sprintFOVScalar.Value = value,
                    () => Preferences.Current.accessibility.sprintFOVScalar.Value, () => Preferences.Current.accessibility.sprintFOVScalar.Min,
                    () => Preferences.Current.accessibility.sprintFOVScalar.Max, floatStepSize: 0.1f)
            }, {
                Target.FocusFovDenominator, new SliderVariable(PreferenceCategory.Player,
                    value => Preferences.Current.player.focusFovDenominator.Value = value, () => Preferences.Current.player.focusFovDenominator,
                    () => Preferences.Current.player.focusFovDenominator.Min, () => Preferences.Current.player.focusFovDenominator.Max,
                    floatStepSize: 0.25f)
            }, {
                Target.RenderScale, new SliderVariable(PreferenceCategory.VideoQuality,
                    value => Preferences.Current.video.RenderScale.Value = value, () => Preferences.Current.video.RenderScale,
                    () => Preferences.Current.video.RenderScale.Min, () => Preferences.Current.video.RenderScale.Max, floatStepSize: 0.05f)
            }, {
                Target.Gamma, new SliderVariable(PreferenceCategory.VideoQuality,
                    value => Preferences.Current.video.Gamma.Value = value, 
                    () => Preferences.Current.video.Gamma,
                    () => Preferences.Current.video.Gamma.Min, () => Preferences.Current.video.Gamma.Max,
                    floatStepSize: 0.05f)
            }, {
                Target.FrameRateLimit, new SliderVariable(PreferenceCategory.VideoQuality,
                    value => Preferences.Current.video.FrameRateLimit.Value = Mathf.RoundToInt(value), 
                    () => Preferences.Current.video.FrameRateLimit,
                    () => Preferences.Current.video.FrameRateLimit.Min, () => Preferences.Current.video.FrameRateLimit.Max,
                    wholeNumbers: true, wholeStepSize: 5)
            }, {
                Target.ScreenShakeStrength, new SliderVariable(PreferenceCategory.Gameplay,
                    value => Preferences.Current.accessibility.screenShakeScalar.Value = value, 
                    () => Preferences.Current.accessibility.screenShakeScalar,
                    () => Preferences.Current.accessibility.screenShakeScalar.Min, () => Preferences.Current.accessibility.screenShakeScalar.Max,
                    floatStepSize: 0.1f)
            }, {
                Target.VibrationStrength, new SliderVariable(PreferenceCategory.Gameplay,
                    value => Preferences.Current.accessibility.vibrationScalar.Value = value,
                    () => Preferences.Current.accessibility.vibrationScalar,
                    () => Preferences.Current.accessibility.vibrationScalar.Min, () => Preferences.Current.accessibility.vibrationScalar.Max,
                    floatStepSize: 0.1f)
            }
        };

        /// <summary>
        /// The values skip 3 and 4; because serialized fields hold the number, renumbering a member
        /// would move existing sliders to a different setting.
        /// </summary>
        private enum Target {
            MasterVolume = 0,
            EffectsVolume = 1,
            MusicVolume = 2,
            VoiceVolume = 5,
            HorizontalSensitivity = 6,
            VerticalSensitivity = 7,
            FieldOfView = 8,
            FieldOfViewRunning = 9,
            FocusFovDenominator = 10,
            RenderScale = 11,
            Gamma = 12,
            FrameRateLimit = 13,
            ScreenShakeStrength = 14,
            VibrationStrength = 15
        }

        /// <summary>
        /// Evaluated on every access, returning the audio section of whichever preferences are
        /// current at that moment.
        /// </summary>
        private static AudioPreferences AudioPreferences => Preferences.Current.audio;

        /// <summary>
        /// Bounds are assigned before the first UpdateDisplayValue, so the initial value is placed
        /// against the preference's own range rather than the slider's inspector range.
        /// </summary>
        private void Awake() {
            slider = GetComponent<CustomSlider>();
            if (Variables.TryGetValue(target, out variable)) {
                slider.minValue = variable.getMinValue();
                slider.maxValue = variable.getMaxValue();
                slider.wholeNumbers = variable.wholeNumbers;
                slider.FloatStepSize = variable.floatStepSize;
                slider.WholeStepSize = variable.wholeStepSize;
                // Listening starts only after setup, and UpdateDisplayValue sets the value without
                // notifying, so setup never calls ValueChanged or writes back to the preference.
                slider.onValueChanged.AddListener(ValueChanged);
                UpdateDisplayValue();
                return;
            }

            // With no entry the component removes itself; until the destroy takes effect, variable
            // stays null and any refresh shows 0.
            Debug.LogError("No slider available for " + gameObject.name + " to subscribe to");
            Destroy(this);
        }

        /// <summary>
        /// Refreshing on each enable picks up preference changes made while disabled, when no
        /// update events were received.
        /// </summary>
        private void OnEnable() {
            UpdateDisplayValue();
            Preferences.PreferencesUpdated += PreferencesOnPreferencesUpdated;
        }

        private void OnDisable() {
            Preferences.PreferencesUpdated -= PreferencesOnPreferencesUpdated;
        }

        /// <summary>
        /// The category is ignored: every preferences update, including the one this slider fires
        /// itself, re-reads the value, so the slider shows what the preference actually stored.
        /// </summary>
        private void PreferencesOnPreferencesUpdated(PreferenceCategory category) {
            UpdateDisplayValue();
        }

        /// <summary>
        /// SetValueWithoutNotify keeps this refresh from calling ValueChanged, which would
        /// otherwise write the value back and fire another update in a loop.
        /// </summary>
        private void UpdateDisplayValue() {
            slider.SetValueWithoutNotify(GetValue());
        }

        /// <summary>
        /// Writes through the delegate first, then announces the entry's category so listeners,
        /// this slider included, read the stored value.
        /// </summary>
        private void ValueChanged(float value) {
            variable.setValue(value);
            Preferences.FireUpdate(variable.category);
        }

        /// <summary>
        /// Returns 0 when no entry was found, so refreshes never call through a null variable.
        /// </summary>
        private float GetValue() {
            return variable == null ? 0 : variable.getValue();
        }
    }
}
