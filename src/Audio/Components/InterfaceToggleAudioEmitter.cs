/*
 * Plays an FMOD one-shot when a toggle turns on or off, choosing the event from the bool passed to
 * Play. Both event paths are kept in the inspector. While an override flag is off, OnValidate
 * rewrites the matching path with its default.
 */
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.Audio.Components
{

    public class InterfaceToggleAudioEmitter : MonoBehaviour
    {

        [Header("On Toggle Enable Audio")]
        [SerializeField] private bool emitOnToggleEnable;
        
        [SerializeField, ShowIf(nameof(emitOnToggleEnable))] private bool overrideToggleEnableEvent;
        
        /// <summary>
        /// Has no initializer of its own, so its value comes either from OnValidate's default or
        /// from an inspector override.
        /// </summary>
        [SerializeField, ShowIf(nameof(emitOnToggleEnable)), EnableIf(nameof(overrideToggleEnableEvent))]
        private string toggleEnableEventRef;
        
        private const string DefaultToggleEnableEventPath = "event:/UI/Components/ui_toggle_enable";

        [Header("On Toggle Disable Audio")]
        [SerializeField] private bool emitOnToggleDisable;
        
        [SerializeField, ShowIf(nameof(emitOnToggleDisable))]
        private bool overrideToggleDisableEvent;
        
        [SerializeField, ShowIf(nameof(emitOnToggleDisable)), EnableIf(nameof(overrideToggleDisableEvent))]
        private string toggleDisableEventRef;
        
        private const string DefaultToggleDisableEventPath = "event:/UI/Components/ui_toggle_disable";

        private void OnValidate()
        {
            // Runs only in the editor outside play mode. Because the paths are serialized, the
            // defaults written here are what the component uses at runtime.
            if (Application.isPlaying)
            {
                return;
            }
            
            if (!overrideToggleEnableEvent)
            {
                toggleEnableEventRef = DefaultToggleEnableEventPath;
            }
            if (!overrideToggleDisableEvent)
            {
                toggleDisableEventRef = DefaultToggleDisableEventPath;
            }
        }

        /// <summary>
        ///   Plays a toggle audio event.
        /// </summary>
        /// <param name="value">
        ///   - <see langword="true"/> = toggle on.<br/>
        ///   - <see langword="false"/> = toggle off.<br/>
        /// </param>
        public void Play(bool value)
        {
            // At most one event plays per call. For example, with value true and
            // emitOnToggleEnable off, the else branch also fails because it needs a false value,
            // so nothing plays.
            if (emitOnToggleEnable & value)
            {
                RuntimeManager.PlayOneShot(toggleEnableEventRef);
            }
            else if (emitOnToggleDisable && !value)
            {
                RuntimeManager.PlayOneShot(toggleDisableEventRef);
            }
        }
    }
}
