/*
 * Binds a UI Toggle to one boolean preference chosen in the inspector. A static table maps each
 * Target to a getter, a setter and the preference category to announce. Awake looks up the entry
 * and listens to the toggle. A user change writes the preference and fires a preferences update,
 * and any preferences update refreshes the toggle without re-triggering it.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI {
    [RequireComponent(typeof(Toggle))]
    public sealed class ToggleSetting : MonoBehaviour {
        /// <summary>
        /// Pairs a getter and setter for one preference with the category reported after a change.
        /// The fields are readonly, so entries are fixed once the table is built.
        /// </summary>
        [Serializable]
        public class ToggleVariable {
            /// <summary>
            /// Passed to Preferences.FireUpdate after a write, so listeners that filter by category
            /// see which group changed.
            /// </summary>
            public readonly PreferenceCategory category;

            public readonly Action<bool> setValue;
            public readonly Func<bool> getValue;

            public ToggleVariable(PreferenceCategory category, Action<bool> setValue, Func<bool> getValue) {
                this.category = category;
                this.setValue = setValue;
                this.getValue = getValue;
            }
        }

        /// <summary>
        /// Unity stores enum fields by their integer value, so reordering or inserting members
        /// would retarget toggles already set up in scenes.
        /// </summary>
        [PublicAPI]
        private enum Target {
            Crosshair,

            ToggleSprint,
            ToggleCrouch,
            Fullscreen,
            ShowFPS,
            PauseOnDisconnect,
            VerticalSync,

            InvertLookX,
            InvertLookY,
            QuickAnimationSpeed,
            SimplifyQTE,
            RemoveEquipmentSway,
            ReduceVolumeInDialogue,
            ShowVignette,
            MuteInBackground,
            ReverseDialogueHistoryOrder,
            ShowTutorials,
            PauseOnOverlayOpen,

            /// <summary>
            /// Pinned to 19, leaving 18 unassigned; the members above number 0 to 17 in order.
            /// </summary>
            DisableSprintOnStop = 19
        }

        /// <summary>
        /// Selects which entry of Variables this toggle drives; it is read once in Awake.
        /// </summary>
        [SerializeField] private Target target;

        private Toggle toggle;

        /// <summary>
        /// Null when the target has no entry; GetValue checks for that.
        /// </summary>
        private ToggleVariable variable;

        /// <summary>
        /// Every lambda reads Preferences.Current when called, not when the table is built, so a
        /// toggle follows whichever preferences object is current. Some setters assign a field
        /// directly, while others call a setter method on the video or audio preferences. Every
        /// Target member has an entry here, so the error branch in Awake is reached only by a
        /// serialized value that matches no member, such as 18.
        /// </summary>
        private static readonly Dictionary<Target, ToggleVariable> Variables = new Dictionary<Target, ToggleVariable>() {
            {
                Target.Crosshair, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.player.crosshair = value,
                    () => Preferences.Current.player.crosshair
                )
            },
            {
                Target.ToggleSprint, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.player.toggleSprint = value,
                    () => Preferences.Current.player.toggleSprint
                )
            },
            {
                Target.ToggleCrouch, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.player.toggleCrouch = value,
                    () => Preferences.Current.player.toggleCrouch
                )
            },
            {
                Target.Fullscreen, new ToggleVariable(
                    PreferenceCategory.VideoScreen,
                    value => Preferences.Current.video.SetUseFullscreen(value),
                    () => Preferences.Current.video.UseFullscreen
                )
            },
            {
                Target.ShowFPS, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.player.showFPS = value,
                    () => Preferences.Current.player.showFPS
                )
            },
            {
                Target.PauseOnDisconnect, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.input.pauseOnControllerDisconnect = value,
                    () => Preferences.Current.input.pauseOnControllerDisconnect
                )
            },
            {
                Target.VerticalSync, new ToggleVariable(
                    PreferenceCategory.VideoQuality,
                    value => Preferences.Current.video.SetUseVerticalSync(value),
                    () => Preferences.Current.video.VerticalSync
                )
            },
            {
                Target.InvertLookX, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.player.invertLookX = value,
                    () => Preferences.Current.player.invertLookX
                )
            },
            {
                Target.InvertLookY, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.player.invertLookY = value,
                    () => Preferences.Current.player.invertLookY
                )
            },
            {
                Target.QuickAnimationSpeed, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.player.useQuickInterfaceAnimations = value,
                    () => Preferences.Current.player.useQuickInterfaceAnimations
                )
            },
            {
                Target.SimplifyQTE, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.accessibility.simplifyQuickTimeEvents = value,
                    () => Preferences.Current.accessibility.simplifyQuickTimeEvents
                )
            },
            {
                Target.RemoveEquipmentSway, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.accessibility.removeEquipmentSway = value,
                    () => Preferences.Current.accessibility.removeEquipmentSway
                )
            },
            {
                Target.ReduceVolumeInDialogue, new ToggleVariable(
                    PreferenceCategory.Audio,
                    value => Preferences.Current.accessibility.reduceVolumeInDialogue = value,
                    () => Preferences.Current.accessibility.reduceVolumeInDialogue
                )
            },
            {
                Target.ShowVignette, new ToggleVariable(
                    PreferenceCategory.VideoQuality,
                    value => Preferences.Current.accessibility.showVignette = value,
                    () => Preferences.Current.accessibility.showVignette
                )
            },
            {
                Target.MuteInBackground, new ToggleVariable(
                    PreferenceCategory.Audio,
                    value => Preferences.Current.audio.SetMuteInBackgroundPreference(value),
                    () => Preferences.Current.audio.MuteInBackground
                )
            },
            {
                Target.ReverseDialogueHistoryOrder, new ToggleVariable(
                    PreferenceCategory.Interface,
                    value => Preferences.Current.player.useTopDownDialogueHistory = value,
                    () => Preferences.Current.player.useTopDownDialogueHistory
                )
            },
            {
                Target.ShowTutorials, new ToggleVariable(
                    PreferenceCategory.Interface,
                    value => Preferences.Current.input.showTutorialInputGuides = value,
                    () => Preferences.Current.input.showTutorialInputGuides
                )
            },
            {
                Target.PauseOnOverlayOpen, new ToggleVariable(
                    PreferenceCategory.Player,
                    value => Preferences.Current.input.pauseOnSystemOverlayOpen = value,
                    () => Preferences.Current.input.pauseOnSystemOverlayOpen
                )
            },
            {
                Target.DisableSprintOnStop, new ToggleVariable(
                    PreferenceCategory.Gameplay,
                    value => Preferences.Current.player.disableSprintOnStop = value,
                    () => Preferences.Current.player.disableSprintOnStop
                )
            }
        };

        private void Awake() {
            toggle = GetComponent<Toggle>();

            // The listener is added here rather than in OnEnable, since Awake runs once per
            // component and the listener must not be added twice.
            if (Variables.TryGetValue(target, out variable)) {
                toggle.onValueChanged.AddListener(ValueChanged);
                UpdateDisplayValue();
            }
            else {
                // Destroy(this) removes only this component, leaving the Toggle itself working but
                // unbound.
                Debug.LogError("No toggle available for " + gameObject.name + " to subscribe to");
                Destroy(this);
            }
        }

        private void OnEnable() {
            // Refreshes first because preferences may have changed while this was disabled and not
            // receiving update events.
            UpdateDisplayValue();
            Preferences.PreferencesUpdated += PreferencesOnPreferencesUpdated;
        }

        private void OnDisable() {
            Preferences.PreferencesUpdated -= PreferencesOnPreferencesUpdated;
        }

        private void PreferencesOnPreferencesUpdated(PreferenceCategory category) {
            UpdateDisplayValue();
        }

        private void UpdateDisplayValue() {
            // Setting without notify keeps this from calling ValueChanged, which would write the
            // same value back and fire another update in a loop.
            toggle.SetIsOnWithoutNotify(GetValue());
        }

        private void ValueChanged(bool value) {
            // The write must come before the update, so listeners, including this toggle's own
            // refresh, read the new value.
            variable.setValue(value);
            Preferences.FireUpdate(variable.category);
        }

        /// <summary>
        /// Returns false when no variable is bound.
        /// </summary>
        private bool GetValue() => variable != null && variable.getValue();
    }
}
