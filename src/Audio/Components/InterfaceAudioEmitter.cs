/*
 * Plays FMOD one-shots for a UI element's select, hover, press and submit events, each gated by
 * its own inspector flag and by the sibling Selectable being interactable. Hover and keyboard
 * selection share one select sound. Each path skips it when the other state already holds, and
 * both respect a 0.1-second cooldown in unscaled time, so the sound still works while the game is
 * paused. Separate public methods play a configurable event for wiring to UnityEvents, and one of
 * them keeps a single instance alive to adjust its volume.
 */
using FMOD.Studio;
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObraNex.ENA4.Audio.Components
{

    /// <summary>
    ///   Emits audio on per-UI state change.
    /// </summary>
    public class InterfaceAudioEmitter : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, ISubmitHandler
    {

        private static float CurrentTime => Time.unscaledTime;

        /// <summary>
        /// lastSelectTime is also set in OnEnable, so no select sound plays during the first 0.1
        /// seconds after enabling, for example when a menu opens with this element already
        /// selected.
        /// </summary>
        private bool CanPlaySelect => Mathf.Abs(CurrentTime - lastSelectTime) >= 0.1f;


        [Header("On Select Audio")]
        [SerializeField] private bool emitOnSelect;
        
        [SerializeField, ShowIf(nameof(emitOnSelect))] private bool overrideSelectEvent;
        
        [SerializeField, ShowIf(nameof(emitOnSelect)), EnableIf(nameof(overrideSelectEvent))]
        private string selectEventRef = DefaultSelectEventRef;
        
        private const string DefaultSelectEventRef = "event:/UI/Components/ui_selectable_select";
        
        [Header("On Press Audio")]
        [SerializeField] private bool emitOnPress;
        
        [SerializeField, ShowIf(nameof(emitOnPress))] private bool overridePressEvent;
        
        [SerializeField, ShowIf(nameof(emitOnPress)), EnableIf(nameof(overridePressEvent))]
        private string pressEventRef = DefaultPressEventRef;
        
        private const string DefaultPressEventRef = "event:/UI/Components/ui_selectable_press";

        [Header("On Submit Audio")]
        [SerializeField] private bool emitOnSubmit;
        
        [SerializeField, ShowIf(nameof(emitOnSubmit))] private bool overrideSubmitEvent;
        
        [SerializeField, ShowIf(nameof(emitOnSubmit)), EnableIf(nameof(overrideSubmitEvent))]
        private string submitEventRef = DefaultSubmitEventRef;

        private const string DefaultSubmitEventRef = "event:/UI/Generic/ui_submit";

        [Header("Unity Event Audio")]
        [SerializeField] private string unityEventRef = "event:/UI/Components/ui_slider_adjust";

        private bool isSelected;
        private float lastSelectTime;
        private bool isPointerWithin;
        private EventInstance eventInstance;
        private Selectable selectable;

        private void Awake()
        {
            selectable = GetComponent<Selectable>();
        }

        private void OnEnable()
        {
            isPointerWithin = false;
            // Picks up a selection made while the component was disabled, so OnPointerEnter will
            // not replay the select sound for an element that is already selected.
            isSelected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
            ResetTime();
        }

        private void OnValidate()
        {
            // Edits serialized data only in the editor outside play mode. When an override flag is
            // off, the path is forced back to its default so a stale custom value cannot linger.
            if (Application.isPlaying)
            {
                return;
            }
            
            if (!overrideSelectEvent)
            {
                selectEventRef = DefaultSelectEventRef;
            }
            if (!overridePressEvent)
            {
                pressEventRef = DefaultPressEventRef;
            }
            if (!overrideSubmitEvent)
            {
                submitEventRef = DefaultSubmitEventRef;
            }
        }

        #region Selectable Callbacks

        public void OnSelect(BaseEventData eventData)
        {
            isSelected = true;
            // Skips the sound when the pointer is already inside, because OnPointerEnter played it
            // on hover.
            if (IsInteractable() && isActiveAndEnabled && emitOnSelect && !isPointerWithin && CanPlaySelect)
            {
                RuntimeManager.PlayOneShot(selectEventRef);
                ResetTime();
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            isSelected = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && emitOnPress)
            {
                RuntimeManager.PlayOneShot(pressEventRef);
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (IsInteractable() && emitOnSubmit)
            {
                RuntimeManager.PlayOneShot(submitEventRef);
            }
        }
        
        #endregion
        
        #region Unity Event Callbacks

        public void PlayUnityEventAudio()
        {
            RuntimeManager.PlayOneShot(unityEventRef);
        }

        public void PlayUnityEventAudioAtVolume(float volume)
        {
            // A failed query covers both the first call, when no instance was ever created, and an
            // instance that FMOD has already freed after its release.
            if (eventInstance.getPlaybackState(out PLAYBACK_STATE playbackState) == FMOD.RESULT.OK)
            {
                // While the previous instance is still starting or playing, only its volume
                // changes, so repeated calls (for example from a slider being dragged) do not
                // stack new sounds.
                if (playbackState == PLAYBACK_STATE.PLAYING || playbackState == PLAYBACK_STATE.STARTING)
                {
                    eventInstance.setVolume(volume);
                    return;
                }
            }

            // The instance is placed at the world origin and released right after starting, so
            // FMOD frees it when it ends. The field keeps the handle only for the volume path
            // above.
            eventInstance = RuntimeManager.CreateInstance(RuntimeManager.PathToGUID(unityEventRef));
            eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(Vector3.zero));
            eventInstance.setVolume(volume);
            eventInstance.start();
            eventInstance.release();
        }

        public void PlayUnityEventAudio(string eventRef)
        {
            RuntimeManager.PlayOneShot(eventRef);
        }

        #endregion

        public void OnPointerEnter(PointerEventData eventData)
        {
            isPointerWithin = true;
            // Mirrors the check in OnSelect: an element that is already selected does not replay
            // the sound when hovered.
            if (IsInteractable() && emitOnSelect && !isSelected && CanPlaySelect)
            {
                RuntimeManager.PlayOneShot(selectEventRef);
                ResetTime();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isPointerWithin = false;
        }

        private void ResetTime()
        {
            lastSelectTime = CurrentTime;
        }

        private bool IsInteractable()
        {
            // A missing Selectable counts as interactable, so the component also works on plain UI
            // objects.
            return selectable == null || selectable.IsInteractable();
        }
    }
}
