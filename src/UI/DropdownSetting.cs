/*
 * Binds a TMP_Dropdown to one preference, chosen by the serialized Target, through a static table
 * of DropdownVariable entries. Each entry holds a category, a setter, a getter and a name list. On
 * Start, the dropdown's options are filled from the names and its selection is set from the
 * getter. A user's choice goes through the setter, and then Preferences.FireUpdate is called with
 * the entry's category. While enabled, the component listens to Preferences.PreferencesUpdated and
 * re-reads its value on every update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LMirman.RewiredGlyphs;
using TMPro;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class DropdownSetting : MonoBehaviour
    {
        [Serializable]
        public class DropdownVariable
        {
            /// <summary>
            /// All three delegates work in dropdown option indices. getValue must return an index
            /// in the same order as the strings from getNames, and setValue receives such an index.
            /// </summary>
            public readonly PreferenceCategory category;
            public readonly Action<int> setValue;
            public readonly Func<int> getValue;
            public readonly Func<string[]> getNames;

            public DropdownVariable(PreferenceCategory category, Action<int> setValue, Func<int> getValue,
                Func<string[]> getNames)
            {
                this.category = category;
                this.setValue = setValue;
                this.getValue = getValue;
                this.getNames = getNames;
            }
        }
        
        public enum Target
        {
            GlyphDisplayMode,
            GlyphTemplateSymbols,
            InputGuideMode,
            SkipSensitivity,
            QualityLevel,
            AntiAliasing,
            ShadowQuality,
            WindowMode,
            VibrationPreference,
            AccessibilityFont,
            SaveTimeDisplay,
            VideoClipQuality,
            AccessibilityFontSize
        }

        [SerializeField] private Target target;

        /// <summary>
        /// For the enum-backed entries, the option index is cast straight to and from the enum.
        /// That cast relies on the enum's values running 0, 1, 2 and so on, in the order
        /// Enum.GetNames lists them. AntiAliasing converts both ways through VideoPreferences
        /// helpers instead, because its stored value is not the index. WindowMode treats any index
        /// of 1 or more as fullscreen and reports back 1 or 0.
        /// </summary>
        public static readonly Dictionary<Target, DropdownVariable> Variables = new Dictionary<Target, DropdownVariable>
        {
            { Target.GlyphDisplayMode, new DropdownVariable(
                PreferenceCategory.Input,
                value => Preferences.Current.input.hardwarePreference = (HardwarePreference)value, 
                () => (int)Preferences.Current.input.hardwarePreference,
                () => Enum.GetNames(typeof(HardwarePreference))
            ) },
            { Target.GlyphTemplateSymbols, new DropdownVariable(
                PreferenceCategory.Input,
                value => Preferences.Current.input.symbolPreference = (SymbolPreference)value, 
                () => (int)Preferences.Current.input.symbolPreference,
                () => Enum.GetNames(typeof(SymbolPreference))
            ) },
            { Target.InputGuideMode, new DropdownVariable(
                PreferenceCategory.Input, 
                value => Preferences.Current.input.inputGuideContext = (InputGuide.DisplayContext)value, 
                () => (int)Preferences.Current.input.inputGuideContext,
                () => Enum.GetNames(typeof(InputGuide.DisplayContext))
            ) },
            { Target.SkipSensitivity, new DropdownVariable(
                PreferenceCategory.Player, 
                value => Preferences.Current.player.skipSensitivity = (DialogueSkipperOverlay.SkipSensitivity)value, 
                () => (int)Preferences.Current.player.skipSensitivity,
                () => Enum.GetNames(typeof(DialogueSkipperOverlay.SkipSensitivity))
            ) },
            { Target.QualityLevel, new DropdownVariable(
                PreferenceCategory.VideoQuality, 
                value => Preferences.Current.video.QualityLevel.Value = value, 
                () => Preferences.Current.video.QualityLevel,
                () => VideoPreferences.QualityLevelNames
            ) },
            { Target.AntiAliasing, new DropdownVariable(
                PreferenceCategory.VideoQuality, 
                value => Preferences.Current.video.SetAntiAliasingValue(VideoPreferences.GetAntiAliasingByIndex(value)), 
                () => VideoPreferences.GetIndexByAntiAliasing(Preferences.Current.video.AntiAliasing),
                () => VideoPreferences.AntiAliasingLevelNames
            ) },
            { Target.ShadowQuality, new DropdownVariable(
                PreferenceCategory.VideoQuality, 
                value => Preferences.Current.video.SetShadowQualityValue((VideoPreferences.ShadowQuality)value), 
                () => (int)Preferences.Current.video.ShadowQualityValue,
                () => Enum.GetNames(typeof(VideoPreferences.ShadowQuality))
            ) },
            { Target.WindowMode, new DropdownVariable(
                PreferenceCategory.VideoScreen, 
                value => Preferences.Current.video.SetUseFullscreen(value >= 1), 
                () => Preferences.Current.video.UseFullscreen ? 1 : 0,
                () => VideoPreferences.WindowModeNames
            ) },
            { Target.VibrationPreference, new DropdownVariable(
                PreferenceCategory.Nothing, 
                value => Preferences.Current.input.vibrationPreference = (VibrationPreference)value, 
                () => (int)Preferences.Current.input.vibrationPreference,
                () => Enum.GetNames(typeof(VibrationPreference))
            ) },
            { Target.AccessibilityFont, new DropdownVariable(
                PreferenceCategory.Interface, 
                value => Preferences.Current.accessibility.accessibilityFont = (AccessibilityFontFamily)value, 
                () => (int)Preferences.Current.accessibility.accessibilityFont,
                () => Enum.GetNames(typeof(AccessibilityFontFamily))
            ) },
            { Target.SaveTimeDisplay, new DropdownVariable(
                PreferenceCategory.Interface, 
                value => Preferences.Current.player.saveTimeDisplay = (SaveDataPlayerTimer.Category)value, 
                () => (int)Preferences.Current.player.saveTimeDisplay,
                () => Enum.GetNames(typeof(SaveDataPlayerTimer.Category))
            ) },
            { Target.VideoClipQuality, new DropdownVariable(
                PreferenceCategory.VideoQuality, 
                value => Preferences.Current.video.SetVideoClipQuality((VideoClipQuality)value), 
                () => (int)Preferences.Current.video.VideoClipQuality,
                () => Enum.GetNames(typeof(VideoClipQuality))
            ) },
            { Target.AccessibilityFontSize, new DropdownVariable(
                PreferenceCategory.Interface, 
                value => Preferences.Current.accessibility.accessibilityFontSize = (AccessibilityFontSize)value, 
                () => (int)Preferences.Current.accessibility.accessibilityFontSize,
                () => Enum.GetNames(typeof(AccessibilityFontSize))
            ) },
        };

        private TMP_Dropdown dropdown;
        
        private DropdownVariable variable;

        private void Start()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            // A Target missing from the table logs an error and destroys only this component,
            // leaving the dropdown in place. Destroying it also runs OnDisable, which removes the
            // update handler.
            if (Variables.TryGetValue(target, out variable))
            {
                // The replacement options are built from getNames each time Start runs, so the
                // names are read once per component.
                dropdown.onValueChanged.AddListener(OnValueChanged);
                dropdown.ClearOptions();
                List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>();
                foreach (string entry in variable.getNames())
                {
                    list.Add(new TMP_Dropdown.OptionData(entry));
                }
                dropdown.options = list;
                UpdateDisplayValue();
            }
            else
            {
                Debug.LogError("No dropdown available for " + gameObject.name + " to subscribe to");
                Destroy(this);
            }
        }
        
        protected void OnEnable()
        {
            // OnEnable runs before Start on the first activation, when dropdown is still unset.
            // The check skips that case, and Start then sets the display value itself.
            if (dropdown) UpdateDisplayValue();
            Preferences.PreferencesUpdated += PreferencesOnPreferencesUpdated;
        }

        private void OnDisable()
        {
            Preferences.PreferencesUpdated -= PreferencesOnPreferencesUpdated;
        }

        /// <summary>
        /// The category argument is ignored, so every enabled dropdown refreshes on an update in
        /// any category.
        /// </summary>
        private void PreferencesOnPreferencesUpdated(PreferenceCategory category)
        {
            UpdateDisplayValue();
        }

        private void OnValueChanged(int value)
        {
            // The setter runs before FireUpdate, so handlers reacting to the update read the new
            // value. This dropdown is refreshed by that same update too.
            variable.setValue(value);
            Preferences.FireUpdate(variable.category);
        }

        protected void UpdateDisplayValue()
        {
            // SetValueWithoutNotify keeps the refresh from calling OnValueChanged, which would
            // otherwise write the value back and fire another update.
            dropdown.SetValueWithoutNotify(variable.getValue());
        }
    }
}
