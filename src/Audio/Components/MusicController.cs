/*
 * Wraps a StudioEventEmitter as a keyed music player that can outlive scene loads and broadcasts
 * FMOD timeline beats and markers as static C# events. Each controller registers under its key in
 * a case-insensitive static Lookup. A later controller whose key is already present passes its
 * emitter parameters to the registered one, using the chosen transfer method, and then destroys
 * itself, so the registered music keeps playing. Awake reports the key to
 * MusicControllerPersistence, which on scene load terminates registered controllers whose key
 * nobody reported. Beat and marker callbacks follow whatever instance the emitter currently holds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using AOT;
using FMOD.Studio;
using FMODUnity;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObraNex.ENA4.Audio.Components
{
    [RequireComponent(typeof(StudioEventEmitter))]
    [AddComponentMenu("ENA/ Audio/Music Controller")]
    public class MusicController : MonoBehaviour
    {

        /// <summary>
        /// Holds one authoritative controller per key. Entries are added in Awake and removed in
        /// OnDestroy, but only by the controller stored there.
        /// </summary>
        public static readonly Dictionary<string, MusicController> Lookup = new(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The empty delegates let these events be raised without a null check even when nobody has
        /// subscribed.
        /// </summary>
        public static event Action LookupUpdated = delegate { };
        public static event Action BeatEvent = delegate { };
        public static event Action<string> MarkerEvent = delegate { };

        [BoxGroup("Identifier"), Tooltip("A unique key used to identify this music controller between scenes for scene persistent functionality."), SerializeField, DisableIf(nameof(IsApplicationPlaying))]
        private string key = "key";

        [BoxGroup("Playback"), Tooltip("When true, play this music instance on start. Currently required for BeatEvent and MarkerEvent functionality"), SerializeField, DisableIf(nameof(IsApplicationPlaying))]
        private bool playOnStart = true;

        [BoxGroup("Playback"), Tooltip("When true set the event emitter to only play once and guarantee it stops when this game object is destroyed.\n\nEnable for emitters that are expected to always be active.\n\nDisable for music instances that are started/stopped externally.")]
        [SerializeField]
        private bool enforceTriggerOnce = true;

        [BoxGroup("Scene Persistence"), Tooltip("When true allows this music controller instance to persist between scenes until a scene loads without a MusicController of the same key as this music controller."), SerializeField, DisableIf(nameof(IsApplicationPlaying))]
        private bool isScenePersistent;

        [BoxGroup("Scene Persistence"), Tooltip("Determines the method for setting scene persistent parameters. See documentation for more details."), SerializeField, DisableIf(nameof(IsApplicationPlaying))]
        private ParamTransferMethod paramTransferMethod = ParamTransferMethod.ExplictlySetOther;

        /// <summary>
        /// Raw FMOD instance handles that already carry the callback, so Update can call
        /// RegisterCallback every frame without attaching it twice.
        /// </summary>
        private readonly HashSet<nint> associatedCallbacks = new();

        public string Key => key;

        private bool IsApplicationPlaying => Application.isPlaying;

        /// <summary>
        ///   Reference to the event emitter that this music controller manages.
        /// </summary>
        public StudioEventEmitter EventEmitter { get; private set; }

        private void Awake()
        {
            // Reported before the duplicate check, so a controller that destroys itself below
            // still marks its key safe and keeps the registered controller alive through the
            // scene-load cleanup.
            MusicControllerPersistence.InformSafety(Key);

            EventEmitter = GetComponent<StudioEventEmitter>();

            // With TriggerOnce set, the emitter plays only once. Defaulting the stop event to
            // ObjectDestroy ties the music's end to this object's lifetime, while an explicitly
            // chosen stop event is left unchanged.
            if (enforceTriggerOnce)
            {
                EventEmitter.TriggerOnce = true;
                if (EventEmitter.StopEvent == EmitterGameEvent.None)
                {
                    EventEmitter.StopEvent = EmitterGameEvent.ObjectDestroy;
                }
            }

            // A registered controller with the same key takes precedence. This one only forwards
            // its parameters and then destroys itself, without entering Lookup.
            if (Lookup.TryGetValue(key, out var value))
            {
                var playingEvent = value.EventEmitter;
                switch (paramTransferMethod)
                {
                    case ParamTransferMethod.ApplyToOther:
                        foreach (var paramRef in EventEmitter.Params)
                        {
                            playingEvent.EventInstance.setParameterByName(paramRef.Name, paramRef.Value);
                        }

                        break;
                    case ParamTransferMethod.ExplictlySetOther:
                        // Resets every parameter of the playing instance to its description
                        // default, so parameters this emitter does not list fall back to defaults
                        // instead of keeping earlier values.
                        playingEvent.EventInstance.ResetParametersToInitial();
                        foreach (var paramRef in EventEmitter.Params)
                        {
                            playingEvent.EventInstance.setParameterByName(paramRef.Name, paramRef.Value);
                        }

                        break;
                    case ParamTransferMethod.DontModifyOther:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
                
                // When OnDestroy runs, the Lookup entry points at the other controller, so it is
                // left in place.
                Terminate();
                return;
            }
            
            Lookup[key] = this;
            LookupUpdated();
        }

        private void Start()
        {
            if (playOnStart)
            {
                // The emitter's own play event could also start playback, which is why a warning
                // is logged.
                if (EventEmitter.PlayEvent != EmitterGameEvent.None)
                {
                    Debug.LogWarning("Music Controller has \"playOnStart\" but its event emitter also has a play event, this may cause unexpected behavior.");
                }

                EventEmitter.Play();
                // Attached right after Play so that early beats are caught. Update covers
                // instances the emitter creates later.
                RegisterCallback(EventEmitter.EventInstance);
            }

            if (isScenePersistent)
            {
                // DontDestroyOnLoad applies to root objects, so the object is detached from its
                // parent first.
                transform.SetParent(null);
                DontDestroyOnLoad(gameObject);
            }
        }

        private void Update()
        {
            // Polling every frame catches a new instance after the emitter restarts, for example
            // when it is played externally. The handle set makes this a no-op for instances
            // already seen.
            RegisterCallback(EventEmitter.EventInstance);
        }

        private void RegisterCallback(EventInstance eventInstance)
        {
            if (!eventInstance.isValid())
            {
                return;
            }

            if (!associatedCallbacks.Contains(eventInstance.handle))
            {
                eventInstance.setCallback(StudioEventCallback, EVENT_CALLBACK_TYPE.TIMELINE_MARKER | EVENT_CALLBACK_TYPE.TIMELINE_BEAT); 
                associatedCallbacks.Add(eventInstance.handle);
            }
        }

        private void OnDestroy()
        {
            EventEmitter.Stop();

            // Multiple MusicControllers may lazily share a Key, we are the authority for that key if our controller is the one in the Lookup.
            if (Lookup.TryGetValue(key, out var value) && value == this)
            {
                Lookup.Remove(key);
                LookupUpdated();
            }
        }

        /// <summary>
        ///   Destroys this music controller's game object.
        /// </summary>
        public void Terminate()
        {
            EventEmitter.Stop();
            Destroy(gameObject);
        }

        [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        private static FMOD.RESULT StudioEventCallback(EVENT_CALLBACK_TYPE type, IntPtr eventInstance, IntPtr parameters)
        {
            try
            {
                // Marker Event Callback
                if (type == EVENT_CALLBACK_TYPE.TIMELINE_MARKER)
                {
                    // StringToHGlobalAnsi allocates memory that is freed after copying. Only bytes up
                    // to the first zero byte are decoded.
                    IntPtr name = Marshal.StringToHGlobalAnsi((string)((TIMELINE_MARKER_PROPERTIES)Marshal.PtrToStructure(parameters, typeof(TIMELINE_MARKER_PROPERTIES))).name);
                    // Counts bytes up to the zero terminator to size the copy.
                    int i = 0;
                    while (Marshal.ReadByte(name, i) != 0)
                    {
                        ++i;
                    }
                    byte[] stringBytes = new byte[i];
                    Marshal.Copy(name, stringBytes, 0, stringBytes.Length);
                    Marshal.FreeHGlobal(name);
                    string result = Encoding.UTF8.GetString(stringBytes, 0, i);

                    // A marker named BEAT is treated like a timeline beat, so BeatEvent
                    // subscribers receive both kinds. Any other marker name goes to MarkerEvent.
                    if (result == "BEAT")
                    {
                        Debug.Log("Yahoo");
                        BeatEvent?.Invoke();
                    }
                    else
                    {
                        MarkerEvent?.Invoke(result);
                    }
                }
                // Beat Event Callback
                if (type == EVENT_CALLBACK_TYPE.TIMELINE_BEAT)
                {
                    // The beat properties are read, but only the fact that a beat happened is
                    // forwarded.
                    var timelineInfo = (TIMELINE_BEAT_PROPERTIES)Marshal.PtrToStructure(parameters, typeof(TIMELINE_BEAT_PROPERTIES));
                    BeatEvent?.Invoke();
                }
                return FMOD.RESULT.OK;
            }
            catch
            {
                // Any exception is logged and swallowed, and OK is still returned, so a failing
                // handler cannot propagate into native FMOD code.
                Debug.Log("FMOD Callback Failed");
                return FMOD.RESULT.OK;
            }
        }

        [PublicAPI]
        public enum ParamTransferMethod
        {
            /// <summary>
            ///   Do not modify the other music controller, destroy this music controller.
            /// </summary>
            DontModifyOther,

            /// <summary>
            ///   Only apply this music controllers parameters to the other, leaving other parameters intact.
            /// </summary>
            ApplyToOther,

            /// <summary>
            ///   Set all parameters to default on the other music controller, then apply the parameters of this music
            ///   controller.
            /// </summary>
            ExplictlySetOther
        }
    }
}
