/*
 * Plays the attached PlayableDirector's timeline as a door cinematic and sends two timeline
 * signals to a SceneChanger. Awake does two things. It gives a DialogueEventRunner a one-entry
 * event list, so a dialogue line carrying invokeKey calls OpenDoor. It also adds listeners for the
 * two Resources signal assets to the SignalReceiver. OnTrigger shows a no-access dialogue, shows
 * an ask dialogue, or opens the door at once. OpenDoor binds the camera brain, plays the director,
 * stores itself in a static field and restricts the game context. A coroutine then waits for the
 * director's stopped callback before it lifts the restriction and the overlay block.
 */
using System.Collections;
using FMODUnity;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Interactable that will play a cinematic when the player interacts with it.
    ///
    /// Typically in the form of a <see cref="PlayableDirector"/>, this interactable depends on there being a Signal Receiver component
    /// and two signal assets - Cinematic Door Transition and Cinematic Door Change - stored in the Signals folder of Resources.
    ///
    /// You can invoke functions on a specific object using a Signal Track in a cinematic.
    ///
    /// The "Cinematic Door Transition" signal will call the <see cref="SceneChanger.GoToDestination"/> method.
    /// The "Cinematic Door Change" signal will instead call <see cref="SceneChanger.CommitToScene"/>.
    /// </summary>
    [RequireComponent(typeof(PlayableDirector))]
    public class CinematicDoorInteractable : Interactable
    {
        /// <summary>
        /// When true, OpenDoor blocks game overlays for this object and PlayerReleaseFallback
        /// revokes that block; both sides also require GameOverlays.Instance to be non-null.
        /// </summary>
        [SerializeField] private bool lockOverlays = true;
        [SerializeField] private SceneChanger sceneChanger;
        /// <summary>
        /// Read only in Awake when the dialogue event is built, so changing it afterwards does not
        /// change which key opens the door.
        /// </summary>
        [SerializeField] private string invokeKey = "OpenDoor";

        [Header("Dialogue/Popup Settings")]
        [SerializeField] private bool askBeforeEnter;
        [SerializeField] private Transform MoveTo;
        [SerializeField] private Transform LookAt;
        /// <summary>
        /// Name of a dialogue save flag. When this and noAccessNode are both non-empty, the door
        /// opens only while the flag is stored as true.
        /// </summary>
        [SerializeField] private string saveCondition;
        [SerializeField] private string noAccessNode;
        [SerializeField] private string askNode;
        [SerializeField] private UnityEvent onDoorOpen;

        /// <summary>
        /// One-slot array filled in Awake and handed to the event runner; its single entry maps
        /// invokeKey to OpenDoor.
        /// </summary>
        private readonly DialogueEventRunner.DialogueEvent[] dialogueEvents = new DialogueEventRunner.DialogueEvent[1];

        private PlayableDirector director;
        private SignalReceiver signalReceiver;

        /// <summary>
        /// Set by the director's played callback and cleared by its stopped callback;
        /// PlayerReleaseFallback polls it.
        /// </summary>
        private bool directorActive;

        private DialogueEventRunner eventRunner;

        // Stored for callbacks for the SignalReceiver
        private static CinematicDoorInteractable target;

        /// <summary>
        /// Also false while any HUD dialogue runs, so the ask or no-access dialogue cannot be
        /// started again mid-conversation.
        /// </summary>
        public override bool IsReady => base.IsReady && !HUDDialogue.IsRunning;

        protected override void Awake()
        {
            base.Awake();

            UnityEvent event1 = new UnityEvent();
            event1.AddListener(OpenDoor);

            dialogueEvents[0] = new DialogueEventRunner.DialogueEvent(invokeKey, event1);

            // Required components
            eventRunner = GetComponent<DialogueEventRunner>();
            // Reuses a DialogueEventRunner already on the object and adds one only if none exists.
            if (eventRunner == null)
                eventRunner = gameObject.AddComponent<DialogueEventRunner>();

            eventRunner.LoadEventList(dialogueEvents);

            director = GetComponent<PlayableDirector>();
            if (!TryGetComponent(out signalReceiver))
                signalReceiver = gameObject.AddComponent<SignalReceiver>();

            // Load signals
            SignalAsset transitionSignal = Resources.Load<SignalAsset>("Signals/Cinematic Door Transition");
            SignalAsset changeSignal = Resources.Load<SignalAsset>("Signals/Cinematic Door Change");

            // GetReaction is tried first, so a reaction already set up for the signal keeps its
            // listeners and gains this one.
            AddActionToSignal(transitionSignal, SceneTransitionSignal);
            AddActionToSignal(changeSignal, SceneChangeSignal);

            void AddActionToSignal(SignalAsset signalAsset, UnityAction action)
            {
                UnityEvent unityEvent = signalReceiver.GetReaction(signalAsset);

                if (unityEvent == null)
                {
                    unityEvent = new UnityEvent();
                    signalReceiver.AddReaction(signalAsset, unityEvent);
                }

                unityEvent.AddListener(action);
            }
        }

        private void SceneTransitionSignal()
        {
            // The target field is static and shared by every door, so only the door that most
            // recently ran OpenDoor acts on the signal.
            if (target == this)
                sceneChanger.GoToDestination();
        }

        private void SceneChangeSignal()
        {
            if (target == this)
                sceneChanger.CommitToScene();
        }

        protected override void OnTrigger()
        {
            if (HUDDialogue.IsRunning)
                return;

            // If you do not have the key for this door, play a popup.
            if (saveCondition != string.Empty && noAccessNode != string.Empty)
            {
                // A missing flag counts as locked. Example: the flag is absent, so TryGetStruct
                // returns false and the no-access dialogue plays.
                if (!(SaveFile.CurrentSave.TryGetStruct(DataType.Dialogue, saveCondition, out bool condition) && condition))
                {
                    HUDDialogue.StartDialogue(noAccessNode);
                    return;
                }
            }

            if (askBeforeEnter)
            {
                // This branch does not open the door itself. Opening happens only if the ask
                // dialogue raises invokeKey through the event runner.
                HUDDialogue.StartDialogue(askNode);

                if (MoveTo != null)
                {
                    HUDDialogue.SetMoveLocation(MoveTo);
                }

                if (LookAt != null)
                {
                    HUDDialogue.SetSubject(LookAt);
                }
            }
            else
            {
                OpenDoor();
            }
        }

        public void OpenDoor()
        {
            // onDoorOpen listeners run before the cinematic is bound or played.
            onDoorOpen.Invoke();
            // Started before Play, but its first yield skips a frame. This gives Play below time
            // to raise played and set directorActive before WaitUntil first checks it.
            StartCoroutine(PlayerReleaseFallback());

            // Bind the playable director to the exposed Cinemachine Track
            foreach (TrackAsset track in ((TimelineAsset)director.playableAsset).GetOutputTracks())
            {
                // Matched by exact name. If no output track has that name, the director plays with
                // its existing bindings.
                if (track.name.Equals("Cinemachine Track"))
                {
                    director.SetGenericBinding(track, CameraController.MainBrain);
                    break;
                }
            }

            // Play the cinematic
            director.Play();
            // Set after Play so that signals from this cinematic reach this door; a later OpenDoor
            // on another door takes over.
            target = this;

            if (lockOverlays && GameOverlays.Instance != null)
                GameOverlays.ApplyBlock(this);
            
            PlayerCore.Instance.Transformation.ClearTransformation();
            // Keyed by this object; PlayerReleaseFallback removes the same restriction once the
            // director stops.
            GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
        }

        #region PlayableDirector Direct Control

        private void OnEnable()
        {
            // Subscriptions follow the enable state, and OnDisable removes the same two handlers.
            director.played += Director_OnPlayed;
            director.stopped += Director_OnStopped;
        }

        private void OnDisable()
        {
            director.played -= Director_OnPlayed;
            director.stopped -= Director_OnStopped;
        }

        private void Director_OnPlayed(PlayableDirector obj)
        {
            directorActive = true;
        }

        private void Director_OnStopped(PlayableDirector obj)
        {
            directorActive = false;
        }

        // Fallback
        public IEnumerator PlayerReleaseFallback()
        {
            yield return null;
            // Waits for the stopped callback to clear directorActive before it releases the
            // restriction and the overlay block.
            yield return new WaitUntil(() => !directorActive);

            GameContext.RemoveRestriction(this);

            if (lockOverlays && GameOverlays.Instance != null)
                GameOverlays.RevokeBlock(this);
        }

        #endregion
    }
}
