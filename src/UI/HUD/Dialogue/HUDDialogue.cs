/*
 * A Yarn Spinner dialogue view that shows lines and options, plus the Yarn commands and functions
 * that dialogue scripts call. Awake sets the static Instance and builds helper objects for audio,
 * video, advancement, visuals, talk animation, camera focus and logging, all reading this object's
 * serialized references. Yarn calls DialogueStarted, RunLine, RunOptions and DialogueComplete.
 * Each frame Update ticks the helpers and lets DialogueAdvancement decide when to call FinishLine,
 * which hands control back to Yarn through the stored callback. DialogueComplete undoes
 * per-dialogue state, raises DialogueEnded, and runs queued post-dialogue audio at once and queued
 * events a frame later. Most commands dereference Instance directly, so they need a HUDDialogue in
 * the scene.
 */
namespace ObraNex.ENA4.UI.HUD.Dialogue {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Audio;
    using Cinemachine;
    using Febucci.UI;
    using FMODUnity;
    using JetBrains.Annotations;
    using LMirman.Utilities.UI;
    using LMirman.VespaIO;
    using NaughtyAttributes;
    using Rendering;
    using Rewired;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Yarn.Unity;
    using ActionID = RewiredConsts.ActionID;

    [PublicAPI]
    public partial class HUDDialogue : DialogueViewBase {
        /// <summary>
        /// Static events start with an empty delegate, so raising them needs no null check.
        /// DialogueBegan fires early in DialogueStarted, and DialogueEnded fires near the end of
        /// DialogueComplete, after IsDialogueRunning is already false.
        /// </summary>
        public static event Action DialogueEnded = delegate {};
        public static event Action DialogueBegan = delegate {};
        /// <summary>
        /// Raised with true when a dialogue video starts playing, and with false when it is stopped
        /// or the dialogue completes.
        /// </summary>
        public static event Action<bool> VideoPlaybackChanged = delegate {};
        /// <summary>
        /// Raised by DialogueAdvancement.SkipCinematic each time a cinematic skip begins.
        /// </summary>
        public static event Action DialogueSkipBegin = delegate {};
        /// <summary>
        /// Tags match as case-insensitive substrings of line metadata or node tags after leading
        /// '#' characters are removed, so "#NoLog" and "nolog_all" both match.
        /// </summary>
        public const string TagRecorderIgnoreLine = "nolog";
        public const string TagAdvancerSkipTypewriter = "skip_typewriter";
        /// <summary>
        /// FindGameObject searches objects with this Unity tag first, and scans the whole scene
        /// only when none of them match.
        /// </summary>
        private const string DialogueTargetTag = "Dialogue Target";

        public static bool IsRunning => Instance && Instance.IsDialogueRunning;
        /// <summary>
        /// Active dialogue comes from RunDialogue with active true and adds the ActiveDialogue
        /// restriction; passive dialogue runs with automatic advance turned on.
        /// </summary>
        public static bool IsActiveDialogueRunning => Instance && Instance.IsDialogueRunning && Instance.IsActiveRestrictedDialogue;
        public static bool IsPassiveDialogueRunning => Instance && Instance.IsDialogueRunning && !Instance.IsActiveRestrictedDialogue;
        public static bool IsVideoDialogueRunning => Instance && Instance.IsDialogueRunning && Instance.dialogueVideo.IsVideoVisible;
        /// <summary>
        /// Shown options are the only thing that asks for the cursor.
        /// </summary>
        public static bool RevealCursor => Instance && Instance.dialogueVisuals.OptionsVisible;

        public static HUDDialogue Instance { get; private set; }

        public AdvanceMode CurrentAdvanceMode {
            get => dialogueAdvancement.CurrentAdvanceMode;
            set => dialogueAdvancement.SetAdvanceMode(value);
        }
        public DialogueStyle CurrentDialogueStyle => dialogueVisuals.CurrentStyle;

        /// <summary>
        /// Set by other code; while true, Explicit mode counts even without an auto-advance
        /// threshold. DialogueComplete clears it.
        /// </summary>
        public bool HasDirector { get; set; }
        /// <summary>
        /// Set to -1 by DialogueStarted and incremented by each RunLine, so the first line is 0;
        /// DialogueVideo waits for it to change before starting playback.
        /// </summary>
        public int LineNumber { get; private set; }
        public string LastNodeStarted { get; private set; }
        public NPCInteractable TargetCharacter { get; set; }
        public DialogueEventRunner EventRunner { get; set; }
        public bool CanContinue => dialogueAdvancement.CanUserContinue;
        public bool CanSkipTypewriter => dialogueAdvancement.CanUserSkipTypewriter;
        public bool CanSkipCinematic => dialogueAdvancement.CanSkipCinematic;
        public bool IsSkippingCinematic => dialogueAdvancement.IsSkippingCinematic;
        /// <summary>
        /// Shown while a continue is possible apart from the skip block, or while the typewriter
        /// can be skipped.
        /// </summary>
        public bool DisplayGraySkip => dialogueAdvancement.ShowGrayDotsBeforeContinue || dialogueAdvancement.CanUserSkipTypewriter;
        
        /// <summary>
        /// Set by dialogue_set_can_cancel and reset to (false, "Skip") by DialogueComplete.
        /// </summary>
        public (bool canCancel, string cancelDescription) CancelState { get; private set; } = DefaultCancelState;

        public bool IsDialogueRunning { get; private set; }
        /// <summary>
        /// True while RunCharacterDialogue waits for the player to settle; a second character
        /// dialogue is refused during that wait.
        /// </summary>
        bool IsDialogueEnqueued { get; set; }
        bool IsActiveRestrictedDialogue { get; set; }

        [SerializeField] [Required] private TextAnimator textAnimator;
        [SerializeField] [Required] private TextAnimatorPlayer textAnimatorPlayer;
        [SerializeField] [Required] private DialogueRunner dialogueRunner;
        [SerializeField] [Required] private HUDDialogueVariables dialogueVariables;
        [SerializeField] [Required] private TextMeshProUGUI textMesh;

        [Header("Text Output")]
        [SerializeField] [Required] private GameObject standardOutput;
        [SerializeField] [Required] private Image standardOutputBackground;
        [SerializeField] [Required] private RectTransform standardOutputRect;
        [SerializeField] [Required] private RectTransform standardOutputTextContainer;
        [SerializeField] [Required] private GameObject callOutput;
        [SerializeField] [Required] private RectTransform callOutputTextContainer;
        [SerializeField] [Required] private CanvasGroup outputCanvasGroup;
        [SerializeField] [Required] private HUDDialogueCallGroup callGroup;

        [Header("Option Output")]
        [SerializeField] [Required] private CanvasGroup optionCanvasGroup;
        [SerializeField] [Required] private RectTransform dialogueOptionParent;
        [SerializeField] [Required] private GameObject dialogueOptionTemplate;
        [SerializeField] [Required] private DialogueOptionLayoutGroup dialogueOptionLayoutGroup;

        [Header("Dialogue Audio Effects")]
        [SerializeField] private EventReference dialogueBeginAudioEventRef;
        [SerializeField] private EventReference dialogueNewLineAudioEventRef;
        [SerializeField] private EventReference dialogueEndAudioEventRef;

        private static readonly (bool canCancel, string cancelDescription) DefaultCancelState = (false, "Skip");
        /// <summary>
        /// Filled by invoke_after_dialogue and play_fmod_one_shot_after_dialogue, and emptied by
        /// RunPostDialogueEvents after completion.
        /// </summary>
        private readonly Queue<EnqueuedDialogueEvent> postDialogueEvents = new Queue<EnqueuedDialogueEvent>();
        private readonly Queue<string> postDialogueAudio = new Queue<string>();

        /// <summary>
        /// Passive dialogue turns this on; each RunLine then switches to Explicit mode with a
        /// line-end threshold, so lines end by themselves.
        /// </summary>
        private bool automaticAdvanceMode;
        /// <summary>
        /// Set by save_write; WriteSaveIfDesired writes once at completion and clears it.
        /// </summary>
        private (bool enabled, string guid) saveOnComplete = (false, string.Empty);
        /// <summary>
        /// Node of the previous line. RunLine compares against it to spot a new node, and
        /// DialogueComplete empties it, so the next dialogue's first line counts as a new node.
        /// </summary>
        private string lastLineNodeName;
        /// <summary>
        /// Record whether commands took over the screen-space character or animator, so
        /// DialogueComplete only stops them when a command used them.
        /// </summary>
        private bool didControlCharacter;
        private bool didControlScreenAnimator;
        private Player player;
        /// <summary>
        /// Current look subject, passed to ClearLookTarget before a new one is set; starts as this
        /// object's transform.
        /// </summary>
        private Transform lookTarget;
        private RectTransform rectTransform;
        /// <summary>
        /// Subject that ResetSubject returns to; cleared at completion.
        /// </summary>
        private Transform initialSubject;
        /// <summary>
        /// Move target stored by SetMoveLocation; player_reset_move_target sends the player back to
        /// it.
        /// </summary>
        private Transform moveLocation;
        private readonly List<HUDDialogueOptionButton> optionButtons = new List<HUDDialogueOptionButton>();
        /// <summary>
        /// Yarn's continuation for the line on screen; null means no line is waiting to be
        /// finished.
        /// </summary>
        private Action onDialogueLineFinished;
        private DialogueAudio dialogueAudio;
        private DialogueVideo dialogueVideo;
        private DialogueVisuals dialogueVisuals;
        private DialogueAnimation dialogueAnimation;
        private DialogueAdvancement dialogueAdvancement;
        private DialogueCameraController dialogueCameraController;
        private DialogueRecorder dialogueRecorder;
        private GlobalSlowZone dialogueSlowZone;
        /// <summary>
        /// Yarn's option callback, called with the chosen option's ID.
        /// </summary>
        private Action<int> onOptionSelected;

        /// <summary>
        /// The helpers are built after Instance is set. DialogueVisuals' constructor already reads
        /// the background image and the call group, so those serialized references must be assigned
        /// before Awake runs.
        /// </summary>
        private void Awake() {
            Instance = this;
            rectTransform = GetComponent<RectTransform>();
            lookTarget = transform;

            dialogueAudio = new DialogueAudio(this);
            dialogueVideo = new DialogueVideo(this);
            dialogueAdvancement = new DialogueAdvancement(this);
            dialogueVisuals = new DialogueVisuals(this);
            dialogueAnimation = new DialogueAnimation(this);
            dialogueCameraController = new DialogueCameraController();
            dialogueRecorder = new DialogueRecorder(this);
            dialogueSlowZone = new GlobalSlowZone();
            
            // Deletes all generic save data of the DialogueLocal type each time this component
            // awakes.
            SaveFile.CurrentSave.DeleteAllGenericData(DataType.DialogueLocal);
            // The screen-space character and animator are initialized before any dialogue can run.
            ScreenSpaceCharacter.InitializeInstance();
            ScreenSpaceAnimator.InitializeInstance();
            // Starts with empty text and hidden, non-interactive options.
            dialogueVisuals.ClearText();
            dialogueVisuals.SetOptionCanvasState(false);

            // Every revealed letter goes to DialogueAudio for chatter.
            textAnimatorPlayer.onCharacterVisible.AddListener(OnCharacterShown);
            
            dialogueRunner.SetProject(HUDDialogueProjectManager.YarnProject);
        }
        
        private void Start() {
            // Rewired player 0 supplies the advance and pause buttons read by
            // GetAdvanceButtonDown.
            player = ReInput.players.GetPlayer(0);
            
            ResetStaticProperties();
        }

        private void Update() {
            // Animation, advancement timers, the chatter gap and layout are updated before
            // advancement is evaluated below, so it sees this frame's state.
            if (IsDialogueRunning) {
                dialogueAnimation.Update();
                dialogueAdvancement.Update();
                dialogueAudio.Update();
                dialogueVisuals.Update();
            }
            
            // Video speed and video voiceover sync run every frame, even outside dialogue.
            dialogueVideo.SynchronizeVideoToDirector();
            dialogueAudio.SynchronizeAudioToVideo();

            if (IsDialogueRunning) {
                dialogueAdvancement.EvaluateAdvancement(GetAdvanceButtonDown());
            }
        }

        /// <summary>
        /// Destroys the cached video instances, which are created with HideAndDontSave, and removes
        /// any letterbox this object owns.
        /// </summary>
        private void OnDestroy() {
            // Kill all remaining dialogue video instances
            dialogueVideo.ClearAllInstances();
            
            LetterboxFilter.ClearFit(this);
        }

        private void OnCharacterShown(char value) {
            dialogueAudio.OnCharacterShown(value);
        }

        /// <summary>
        /// LineNumber starts at -1 so the first RunLine makes it 0. The NewDialogue reset also
        /// re-enables dialogue skipping, and every dialogue starts Skippable, with TextOrAudio talk
        /// animation and the default look.
        /// </summary>
        public override void DialogueStarted() {
            IsDialogueRunning = true;
            LineNumber = -1;
            DialogueBegan();
            dialogueAdvancement.ResetValues(DialogueAdvancement.ResetTargets.NewDialogue);
            dialogueAdvancement.SetAdvanceMode(AdvanceMode.Skippable);
            dialogueAnimation.SetTalkAnimMode(TalkAnimCondition.TextOrAudio);
            dialogueVisuals.ResetToDefaultState();
            dialogueAudio.OnDialogueStarted();
            dialogueRecorder.OnDialogueStarted();
        }

        /// <summary>
        /// Teardown runs in a fixed order: NPC cooldown, talk animation off, timers and thresholds
        /// reset, camera released, flags cleared, DialogueEnded raised and the save marked dirty,
        /// then screen objects, audio, video, visuals, slow zone and recorder. RunDialogue's
        /// exception handler also calls this.
        /// </summary>
        public override void DialogueComplete() {
            // Kill NPC playback
            if (TargetCharacter != null) {
                TargetCharacter.SetCooldown();
                TargetCharacter = null;
            }

            dialogueAnimation.SetTalkAnimMode(TalkAnimCondition.None);
            dialogueAdvancement.ResetValues(DialogueAdvancement.ResetTargets.NewDialogue);
            dialogueCameraController.ReleaseCurrent();
            lastLineNodeName = string.Empty;
            LastNodeStarted = string.Empty;
            VideoPlaybackChanged(false);
            IsDialogueRunning = false;
            IsActiveRestrictedDialogue = false;
            CancelState = DefaultCancelState;
            initialSubject = null;
            // Removes the restriction added by RunDialogue.
            GameContext.RemoveRestriction(this);
            LetterboxFilter.ClearFit(this);
            HasDirector = false;
            EventRunner = null;
            DialogueEnded();
            // Marks dialogue generic data and node visits as changed.
            SaveFileUpdated.NotifyDirty(SaveMutationTarget.GenericDialogueData | SaveMutationTarget.DialogueNodeVisits);

            // Reset external states
            if (didControlCharacter) ScreenSpaceCharacter.Stop();
            if (didControlScreenAnimator) ScreenSpaceAnimator.Stop();

            // Chatter is turned off first, then any voiceover is stopped whatever its context.
            dialogueAudio.ResetChatterValues();
            dialogueAudio.StopCurrentVoiceover();
            dialogueAudio.OnDialogueCompleted();
            dialogueVideo.ClearAllInstances();
            dialogueVisuals.ClearText();
            dialogueVisuals.ResetToDefaultState();
            dialogueVisuals.SetOptionCanvasState(false);
            dialogueSlowZone.DestroySlowZone();
            // After the recorder submits its entry, static properties are reset. Post-dialogue
            // audio plays as soon as the coroutine starts, queued events run a frame later, and
            // any save requested by save_write is written before those events.
            dialogueRecorder.OnDialogueCompleted();

            // Reset values
            ResetStaticProperties();

            // In a coroutine so queued yarn events run a frame after dialogue completes
            StartCoroutine(RunPostDialogueEvents());
            
            // Write the save if requested
            WriteSaveIfDesired();
        }

        /// <summary>
        /// Timers are reset first, node visits recorded and automatic thresholds set; then the text
        /// starts typing and OnLineRan decides box visibility before the continuation is stored.
        /// </summary>
        public override void RunLine(LocalizedLine dialogueLine, Action newOnDialogueLineFinished) {
            string nodeName = dialogueRunner.CurrentNodeName;
            // Compared by name, so the first line after DialogueComplete always counts as a new
            // node because the stored name was emptied.
            bool newNode = nodeName != lastLineNodeName;
            
            dialogueAdvancement.ResetValues(newNode
                ? DialogueAdvancement.ResetTargets.NewNode
                : DialogueAdvancement.ResetTargets.NewLine);
            
            lastLineNodeName = nodeName;
            if (newNode) {
                // Necessary since we are not checking technical lines for dialogue completion
                SaveFile.CurrentSave.NodeHistory.MarkNodeVisit(nodeName);
                SaveFile.CurrentSave.NodeHistoryThisSession.MarkNodeVisit(nodeName);
            }

            if (automaticAdvanceMode) {
                dialogueAdvancement.SetAdvanceMode(AdvanceMode.Explicit);
                // The line-end threshold is 3 s plus 0.06 s per character. A 50-character line
                // finishes after 6 s of time with every letter shown and no dialogue audio, and
                // the box expires at the same moment.
                dialogueAdvancement.SetAutoAdvanceThreshold(ThresholdCondition.AtLineEnd, 3.0f + dialogueLine.Text.Text.Length * 0.06f);
            }
            
            LineNumber++;
            // Clears the previous text before the typewriter starts on the new line.
            textAnimator.SetText(string.Empty, false);
            textAnimatorPlayer.ShowText(dialogueLine.Text.Text);
            // Resizes the box for the new text.
            dialogueVisuals.RefreshCurrentStyle();
            dialogueAdvancement.OnLineRan(dialogueLine, nodeName);
            onDialogueLineFinished = newOnDialogueLineFinished;
            // Forces one chatter sound at the line's start even if the chatter gap hasn't elapsed.
            dialogueAudio.TryPlayChatter(true);
            dialogueAudio.OnLineRan();
            dialogueRecorder.OnLineRan(dialogueLine, nodeName);
        }

        /// <summary>
        /// Buttons are pooled: the list only grows, every button is hidden, and then buttons for
        /// available options are shown in order. An unavailable option leaves its button hidden
        /// while later options keep their indices.
        /// </summary>
        public override void RunOptions(DialogueOption[] dialogueOptions, Action<int> newOnOptionSelected) {
            onOptionSelected = newOnOptionSelected;

            // Create or destroy buttons as needed to match the expected amount
            while (dialogueOptions.Length > optionButtons.Count) {
                // New buttons are appended as the last child of the option parent.
                GameObject newButton = Instantiate(dialogueOptionTemplate, dialogueOptionParent);
                newButton.transform.SetAsLastSibling();
                
                HUDDialogueOptionButton hudDialogueOptionButton = newButton.GetComponent<HUDDialogueOptionButton>();
                hudDialogueOptionButton.OnClick = InvokeDialogueOption;
                optionButtons.Add(hudDialogueOptionButton);
            }
            
            // Disable all buttons
            foreach (HUDDialogueOptionButton optionButton in optionButtons) optionButton.SetActive(false);
            
            // Determine if the options menu needs to lay out in multiple columns
            bool isMultiColumn = dialogueOptions.Length >= dialogueVisuals.OptionsMultiColumnThreshold;
            // Two columns are used when the option count, unavailable ones included, reaches the
            // style's threshold. The widest preferred width among all options is then passed to
            // each button.
            float multiColumnWidth = 0;
            if (isMultiColumn) {
                for (int i = 0; i < optionButtons.Count && i < dialogueOptions.Length; i++) {
                    DialogueOption option = dialogueOptions[i];
                    HUDDialogueOptionButton button = optionButtons[i];
                    multiColumnWidth = Mathf.Max(multiColumnWidth, button.GetPreferredWidth(option));
                }
            }
            
            // Set the text of each active button
            bool selectedAnOption = false;
            // Cell size is the largest size any shown button reports, never below 1×1.
            Vector2 cellSize = Vector2.one;
            for (int i = 0; i < optionButtons.Count && i < dialogueOptions.Length; i++) {
                DialogueOption option = dialogueOptions[i];
                HUDDialogueOptionButton button = optionButtons[i];

                //Only make the button appear if they are available.
                if (option.IsAvailable) {
                    // Enable the button
                    button.SetActive(true);
                    cellSize = Vector2.Max(button.Initialize(option, multiColumnWidth), cellSize);

                    //Default to selecting the first valid option (top left)
                    if (!selectedAnOption) {
                        // Only the first available option is selected; if none are available, the
                        // panel still opens with nothing selected.
                        selectedAnOption = true;
                        button.Select();
                    }
                }
            }
            
            dialogueOptionLayoutGroup.SetValues(isMultiColumn ? 2 : 1, cellSize);
            //Rebuild the layout forcibly so we can select sooner if we need to and don't see the UI upon rebuild.
            dialogueOptionLayoutGroup.Recalculate();

            //Highlight an option for the player to choose.
            dialogueVisuals.SetOptionCanvasState(true);
            
            LayoutRebuilder.MarkLayoutForRebuild(dialogueOptionParent);
        }

        /// <summary>
        /// Does nothing without a pending line. The callback is cleared before it runs, so a
        /// callback stored while it runs survives, and a second FinishLine cannot fire the same one
        /// twice. Exceptions from it are logged rather than thrown to the caller.
        /// </summary>
        public void FinishLine() {
            if (onDialogueLineFinished == null) return;
            
            // Audio and advancement react to the old line before Yarn moves on.
            dialogueAudio.OnLineFinished();
            dialogueAdvancement.OnLineFinished();
            
            var action = onDialogueLineFinished;
            onDialogueLineFinished = null;
            try {
                action();
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public void SkipCinematic() => dialogueAdvancement.SkipCinematic();

        /// <summary>
        /// Asks the runner to interrupt the current view until advancing is no longer possible; a
        /// guard gives up with an error after 257 requests.
        /// </summary>
        public void ProgressAllDialogueLines() {
            int counter = 0;
            while (dialogueAdvancement.CanAdvance) {
                dialogueRunner.OnViewRequestedInterrupt();
                counter++;

                if (counter > 256) {
                    Debug.LogError("Tried to progress an absurd amount of dialogue lines. " +
                                   "Did you try to skip dialogue that needs to wait realtime for some action?");
                    return;
                }
            }
        }

        public bool TryGetVariable<T>(string variableName, out T result) => dialogueVariables.TryGetValue(variableName, out result);
        
        /// <summary>
        /// Refuses to start while the runner is already running. Flags are set before
        /// StartDialogue; if the runner isn't running afterwards, the active flag is cleared and no
        /// restriction is added. Any exception runs DialogueComplete to undo partial setup and is
        /// then logged.
        /// </summary>
        private void RunDialogue(string startNode, bool active) {
            try {
                if (dialogueRunner.IsDialogueRunning) {
                    Debug.LogError($"There was an attempt to run {(active ? "active" : "passive")} dialogue at node \"{startNode}\" but dialogue is " +
                                          $"already running from {dialogueRunner.CurrentNodeName}.\n" +
                                          "This is likely a result of accidentally calling StartDialogue multiple times, a trigger starting dialogue, or a delayed function starting dialogue.");
                    return;
                }
                
                IsActiveRestrictedDialogue = active;
                LastNodeStarted = startNode;
                // Passive dialogue advances on its own; active dialogue waits for the player.
                automaticAdvanceMode = !active;
                dialogueRunner.StartDialogue(startNode);
                if (!dialogueRunner.IsDialogueRunning) {
                    IsActiveRestrictedDialogue = false;
                    return;
                }
                
                // AnyDialogue is always restricted; ActiveDialogue only for active dialogue.
                GameContext.SetRestriction(this, (active ? GameContext.RestrictContext.ActiveDialogue : 0) | GameContext.RestrictContext.AnyDialogue);
            } catch (Exception e) {
                DialogueComplete();
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Checks the node, that nothing is running or queued, and that a player exists. It then
        /// holds an active-dialogue restriction for one frame plus up to about 3 scaled seconds
        /// while the player reaches its move and look targets. The restriction is dropped just
        /// before StartDialogue, which adds its own.
        /// </summary>
        private IEnumerator RunCharacterDialogue(string startNode) {
            // Confirm node existence
            if (!dialogueRunner.NodeExists(startNode)) {
                Debug.LogError($"Attempt to run character dialogue \"{startNode}\" but no such node exists.");
                yield break;
            }
            
            // Confirm dialogue not running or active
            if (IsDialogueRunning || IsDialogueEnqueued) {
                Debug.LogWarning("There was an attempt to start character dialogue while dialogue is already active. The request will be ignored.");
                yield break;
            }
            
            // Confirm player spawned
            if (!PlayerCore.Instance) {
                Debug.LogError($"Attempt to run character dialogue \"{startNode}\" but there is no player! Try running standard dialogue using RunDialogue() method instead.");
                yield break;
            }
            
            // Try to start the dialogue when ready
            IsDialogueEnqueued = true;
            GameContext.SetRestriction(this, GameContext.RestrictContext.ActiveDialogue | GameContext.RestrictContext.AnyDialogue);
            yield return null;

            PlayerMover mover = PlayerCore.Instance.Mover;
            PlayerViewer viewer = PlayerCore.Instance.Viewer;
            // Ready when the mover has no target or passes GetAtLerpTarget(0.7f); the viewer
            // likewise with GetAtLookAtTarget(5).
            bool IsMoverReady() => !mover.HasLerpTarget || mover.GetAtLerpTarget(0.7f);
            bool IsViewerReady() => !viewer.HasLookAtTarget || viewer.GetAtLookAtTarget(5);
            float timeWaited = 0;
            while ((!IsMoverReady() || !IsViewerReady()) && timeWaited <= 3) { // wait 3s max
                timeWaited += Time.deltaTime;
                yield return null;
            }
            GameContext.RemoveRestriction(this);
            
            IsDialogueEnqueued = false;
            StartDialogue(startNode, true);
        }

        private void KillDialogue() {
            dialogueRunner.Stop();
        }

        /// <summary>
        /// Runs at Start and after every dialogue: unloads NPC variables, clears the move location
        /// and look subject (on the player as well when one exists) and drops FOV overrides.
        /// </summary>
        private static void ResetStaticProperties() {
            NPCVariables.LoadAsset(null);
            SetMoveLocation(null);
            SetSubject(null);

            var player = PlayerCore.Instance;
            if (player) {
                player.Viewer.ClearFOVOverride();
                player.Viewer.ClearFOVTimingOverride();
            }
        }

        /// <summary>
        /// Queued audio plays immediately, since a started coroutine runs up to its first yield,
        /// and queued events are triggered a frame later. Events are moved into a list first, so
        /// any enqueued while triggering stay queued for the next completion.
        /// </summary>
        private IEnumerator RunPostDialogueEvents() {
            try {
                foreach (string eventRef in postDialogueAudio) {
                    AudioEvent.PlayOneShotIfDefined(eventRef);
                }
            } catch (Exception e) {
                Debug.LogException(e);
            } finally {
                // The audio queue is emptied even when a play throws.
                postDialogueAudio.Clear();
            }

            yield return null;

            List<EnqueuedDialogueEvent> events = new List<EnqueuedDialogueEvent>();
            while (postDialogueEvents.Count > 0) events.Add(postDialogueEvents.Dequeue());
            foreach (EnqueuedDialogueEvent dialogueEvent in events) {
                dialogueEvent.runner.TriggerEvent(dialogueEvent.key);
            }
        }

        /// <summary>
        /// Does nothing without an Instance, while StartCharacterDialogue logs an error instead.
        /// </summary>
        public static void StartDialogue(string startNode = "Start", bool active = true) {
            if (Instance) {
                Instance.RunDialogue(startNode, active);
            }
        }

        public static void StartCharacterDialogue(string startNode = "Start") {
            if (Instance) {
                Instance.StartCoroutine(Instance.RunCharacterDialogue(startNode));
            } else {
                Debug.LogError("There was an attempt to run character dialogue but there is no HUDDialogue present.");
            }
        }

        public static void KillCurrentDialogue() {
            if (Instance) {
                Instance.KillDialogue();
            }
        }

        /// <summary>
        /// With applyLookAt and a player, the old subject is cleared from the viewer before the new
        /// one is applied at 0.14, and null only clears. The stored subject changes even without a
        /// player.
        /// </summary>
        public static void SetSubject(Transform transform, bool applyLookAt = true) {
            if (!Instance) return;

            var player = PlayerCore.Instance;
            if (applyLookAt && player) {
                player.Viewer.ClearLookTarget(Instance.lookTarget);
                if (transform != null) player.Viewer.SetLookTarget(transform, 0.14f);
            }

            Instance.lookTarget = transform;
        }

        /// <summary>
        /// Remembered for ResetSubject, which the view_reset_look_target command uses.
        /// </summary>
        public static void SetInitialSubject(Transform transform, bool applyLookAt = true) {
            if (!Instance) return;
            
            Instance.initialSubject = transform;
            SetSubject(transform, applyLookAt);
        }

        public static void ResetSubject(bool applyLookAt = true) {
            if (!Instance) return;

            SetSubject(Instance.initialSubject, applyLookAt);
        }

        /// <summary>
        /// Same pattern as SetSubject for the player's move target, applied with 2 and true.
        /// </summary>
        public static void SetMoveLocation(Transform transform, bool applyMoveTo = true) {
            if (!Instance) return;

            var player = PlayerCore.Instance;
            if (applyMoveTo && player) {
                player.Mover.ClearMoveTarget(Instance.moveLocation);
                if (transform != null) player.Mover.SetMoveTarget(transform, 2, true);
            }

            Instance.moveLocation = transform;
        }

        // ------------------------- NPC COMMANDS -------------------------
        
        [YarnCommand("npc_shapekey_play")]
        public static void NPCShapeKeyPlay(string key) {
            // NPC commands act on TargetCharacter, which is set from outside and cleared after
            // SetCooldown in DialogueComplete; without one they log a warning and do nothing.
            if (VerifyHasTargetNPC()) Instance.TargetCharacter.PlayShapeKeyAnimation(key);
        }
        
        [YarnCommand("npc_shapekey_stop")]
        public static void NPCShapeKeyStop(string key) {
            if (VerifyHasTargetNPC()) Instance.TargetCharacter.StopShapeKeyAnimation(key);
        }
        
        [YarnCommand("npc_anim_play")]
        public static void NPCAnimatorPlay(string key, int layer = -1, float time = 0f) {
            if (VerifyHasTargetNPC()) Instance.TargetCharacter.PlayAnimation(key, layer, time);
        }

        [YarnCommand("npc_anim_set_int")]
        public static void NPCAnimatorSetInt(string name, int value = 0) {
            if (VerifyHasTargetNPC()) Instance.TargetCharacter.SetAnimatorInteger(name, value);
        }

        [YarnCommand("npc_anim_set_bool")]
        public static void NPCAnimatorSetBool(string name, bool value = true) {
            if (VerifyHasTargetNPC()) Instance.TargetCharacter.SetAnimatorBool(name, value);
        }
        
        [YarnCommand("npc_anim_set_trigger")]
        public static void NPCAnimatorSetTrigger(string name, bool trigger = true) {
            if (VerifyHasTargetNPC()) {
                // false resets the trigger instead of setting it.
                if (trigger) Instance.TargetCharacter.SetAnimatorTrigger(name);
                else Instance.TargetCharacter.ResetAnimatorTrigger(name);
            }
        }
        
        [YarnCommand("npc_set_visible")]
        public static void NPCSetVisible(bool value = true) {
            if (VerifyHasTargetNPC()) Instance.TargetCharacter.SetCharacterVisualState(value);
        }

        private static bool VerifyHasTargetNPC() {
            if (Instance.TargetCharacter) return true;
            
            Debug.LogWarning("NPC Yarn Command ran without a target npc established.");
            return false;
        }

        // ------------------------ TARGET COMMANDS ------------------------
        
        [YarnCommand("target_shapekey_play")]
        public static void TargetShapeKeyPlay(string targetName, string key) {
            // Target commands find the object by name through FindGameObject; a missing object or
            // component logs an error and the command does nothing.
            ShapeKeyAnimator shapeKeyAnimator = FindTargetComponent<ShapeKeyAnimator>(targetName);
            if(shapeKeyAnimator != null) shapeKeyAnimator.PlayAnimation(key);
        }
        
        [YarnCommand("target_shapekey_stop")]
        public static void TargetShapeKeyStop(string targetName, string key) {
            ShapeKeyAnimator shapeKeyAnimator = FindTargetComponent<ShapeKeyAnimator>(targetName);
            if(shapeKeyAnimator != null) shapeKeyAnimator.StopAnimation(key);
        }
        
        [YarnCommand("target_anim_play")]
        public static void TargetAnimatorPlay(string targetName, string key, int layer = -1, float time = 0) {
            Animator animator = FindTargetComponent<Animator>(targetName);
            if(animator != null) animator.Play(key, layer, time);
        }

        [YarnCommand("target_anim_set_int")]
        public static void TargetAnimatorSetInt(string targetName, string name, int value = 0) {
            Animator animator = FindTargetComponent<Animator>(targetName);
            if(animator != null) animator.SetInteger(name, value);
        }

        [YarnCommand("target_anim_set_bool")]
        public static void TargetAnimatorSetBool(string targetName, string name, bool value = true) {
            Animator animator = FindTargetComponent<Animator>(targetName);
            if(animator != null) animator.SetBool(name, value);
        }
        
        [YarnCommand("target_anim_set_trigger")]
        public static void TargetAnimatorSetTrigger(string targetName, string name, bool trigger = true) {
            Animator animator = FindTargetComponent<Animator>(targetName);
            if (animator != null) {
                if (trigger) animator.SetTrigger(name);
                else animator.ResetTrigger(name);
            }
        }

        [YarnCommand("target_set_visible")]
        public static void TargetSetVisible(string targetName, bool value = true) {
            NPCInteractable npc = FindTargetComponent<NPCInteractable>(targetName);
            if (npc != null) npc.SetCharacterVisualState(value);
        }

        //-------------------------CALL SUBJECT COMMANDS--------------------------
        
        [YarnCommand("call_subject_set")]
        public static void SetCallSubjectAnimation(string animatorControllerKey, int index) {
            // Only indices 0 and 1 exist; others are logged and ignored.
            if (!DialogueVisuals.GetIsValidCallSubjectIndex(index)) {
                PrintInvalidCallSubjectLog(index);
                return;
            }

            // An unknown controller key yields null, which resets and hides that call subject.
            RuntimeAnimatorController controller = NPCVariables.AnimatorControllers.GetValueOrDefault(animatorControllerKey);
            Instance.dialogueVisuals.SetCallSubject(controller, index);
        }

        [YarnCommand("call_subject_anim_play")]
        public static void CallSubjectAnimatorPlay(int index, string key, int layer = -1, float time = 0) {
            if (!DialogueVisuals.GetIsValidCallSubjectIndex(index)) {
                PrintInvalidCallSubjectLog(index);
                return;
            }
            
            Animator animator = Instance.callGroup.GetCallSubject(index).Animator;
            if(animator != null) animator.Play(key, layer, time);
        }

        [YarnCommand("call_subject_anim_set_int")]
        public static void CallSubjectAnimatorSetInt(int index, string name, int value = 0) {
            if (!DialogueVisuals.GetIsValidCallSubjectIndex(index)) {
                PrintInvalidCallSubjectLog(index);
                return;
            }
            
            Animator animator = Instance.callGroup.GetCallSubject(index).Animator;
            if(animator != null) animator.SetInteger(name, value);
        }

        [YarnCommand("call_subject_set_bool")]
        public static void CallSubjectAnimatorSetBool(int index, string name, bool value = true) {
            if (!DialogueVisuals.GetIsValidCallSubjectIndex(index)) {
                PrintInvalidCallSubjectLog(index);
                return;
            }
            
            Animator animator = Instance.callGroup.GetCallSubject(index).Animator;
            if(animator != null) animator.SetBool(name, value);
        }
        
        [YarnCommand("call_subject_set_trigger")]
        public static void CallSubjectAnimatorSetTrigger(int index, string name, bool trigger = true) {
            if (!DialogueVisuals.GetIsValidCallSubjectIndex(index)) {
                PrintInvalidCallSubjectLog(index);
                return;
            }
            
            Animator animator = Instance.callGroup.GetCallSubject(index).Animator;
            if (animator != null) {
                if (trigger) animator.SetTrigger(name);
                else animator.ResetTrigger(name);
            }
        }

        [YarnCommand("call_subject_set_primary")]
        public static void CallSubjectSetPrimary(int index) {
            if (!DialogueVisuals.GetIsValidCallSubjectIndex(index)) {
                PrintInvalidCallSubjectLog(index);
                return;
            }
            
            Instance.callGroup.SetPrimarySubject(index, false);
        }

        private static void PrintInvalidCallSubjectLog(int index) {
            Debug.LogError($"Invalid call subject index of \"{index}\" provided. Use 0 for left and 1 for right instead.");
        }
        
        // ------------------------ DIALOGUE COMMANDS ------------------------
        
        [YarnCommand("vo_play")]
        public static void RunVoiceOver(string key) {
            // Turns chatter off (without stopping anything, since the value is false), stops the
            // current voiceover and starts the new one with the plain Voiceover context.
            SetChatterActive(false);
            Instance.dialogueAudio.StopCurrentVoiceover();
            Instance.dialogueAudio.PlayVoiceover(key, VoiceoverContext.Voiceover);
        }

        [YarnCommand("vo_stop")]
        public static void StopVoiceOver() => Instance.dialogueAudio.StopCurrentVoiceover();
        
        [YarnCommand("vo_video")]
        public static void RunVideoVoiceOver(string key) {
            SetChatterActive(false);
            Instance.dialogueAudio.StopCurrentVoiceover();
            Instance.dialogueAudio.PlayVoiceover(key, VoiceoverContext.VoiceoverVideo);
        }

        /// <summary>
        /// Turning chatter on stops any voiceover so the two don't overlap; turning it off leaves
        /// voiceover untouched.
        /// </summary>
        [YarnCommand("chatter_set_active")]
        public static void SetChatterActive(bool value = true) {
            if (value) StopVoiceOver();
            Instance.SetUseChatter(value);
        }

        [YarnCommand("chatter_set_event")]
        public static void SetChatterEventCommand(string eventRef) {
            Instance.SetChatterEvent(eventRef);
        }

        [YarnCommand("play_fmod_one_shot")]
        public static void PlayOneShot(string eventRef) => RuntimeManager.PlayOneShot(eventRef);

        /// <summary>
        /// Played by RunPostDialogueEvents when the dialogue completes.
        /// </summary>
        [YarnCommand("play_fmod_one_shot_after_dialogue")]
        public static void PlayOneShotAfterDialogue(string eventRef) => Instance.postDialogueAudio.Enqueue(eventRef);

        [YarnCommand("advance_after")]
        public static void SetAdvanceGoal(string thresholdCondition, float expireThreshold = -1, float advanceThreshold = -1) {
            // The condition may be a number, cast straight to ThresholdCondition, or one of the
            // names handled by GetThresholdConditionFromString.
            if (int.TryParse(thresholdCondition, out int result)) {
                SetAdvanceGoal((ThresholdCondition) result, expireThreshold, advanceThreshold);
                return;
            }
            SetAdvanceGoal(GetThresholdConditionFromString(thresholdCondition), expireThreshold, advanceThreshold);
        }

        [YarnCommand("allow_input_after")]
        public static void SetInputThresholdCommand(string thresholdCondition, float expireThreshold = -1, float advanceThreshold = -1) {
            if (int.TryParse(thresholdCondition, out int result)) {
                SetInputThresholdCommand((ThresholdCondition) result, expireThreshold, advanceThreshold);
                return;
            }
            SetInputThresholdCommand(GetThresholdConditionFromString(thresholdCondition), expireThreshold, advanceThreshold);
        }
        
        /// <summary>
        /// A non-negative advance value sets both limits; otherwise a non-negative expire value is
        /// used for both; with neither, the threshold is removed. For example, advance_after
        /// director 10 12 hides the box at 10 s of director time and finishes the line at 12 s.
        /// </summary>
        private static void SetAdvanceGoal(ThresholdCondition thresholdCondition, float expireThreshold, float advanceThreshold) {
            // Set final
            if (advanceThreshold >= 0) {
                Instance.dialogueAdvancement.SetAutoAdvanceThreshold(thresholdCondition, expireThreshold, advanceThreshold);
                return;
            }

            // Set expire
            if (expireThreshold >= 0) {
                Instance.dialogueAdvancement.SetAutoAdvanceThreshold(thresholdCondition, expireThreshold);
                return;
            }
            
            // Remove auto threshold
            Instance.dialogueAdvancement.RemoveAutoAdvanceThreshold();
        }

        /// <summary>
        /// Same rules for the input threshold: its expire value gates typewriter skips and its
        /// advance value gates continuing to the next line.
        /// </summary>
        private static void SetInputThresholdCommand(ThresholdCondition thresholdCondition, float expireThreshold, float advanceThreshold) {
            // Set final
            if (advanceThreshold >= 0) {
                Instance.dialogueAdvancement.SetInputThreshold(thresholdCondition, expireThreshold, advanceThreshold);
                return;
            }

            // Set expire
            if (expireThreshold >= 0) {
                Instance.dialogueAdvancement.SetInputThreshold(thresholdCondition, expireThreshold);
                return;
            }
            
            // Remove input threshold
            Instance.dialogueAdvancement.RemoveInputThreshold();
        }

        private static ThresholdCondition GetThresholdConditionFromString(string input) {
            // Lower-cased first, so names are case-insensitive. An unknown name logs an error and
            // yields None, which makes a threshold that never fires.
            input = input.ToLowerInvariant();
            switch (input) {
                case "none": return ThresholdCondition.None;
                case "line_end": return ThresholdCondition.AtLineEnd;
                case "line": return ThresholdCondition.InLine;
                case "node": return ThresholdCondition.InNode;
                case "dialogue": return ThresholdCondition.InDialogue;
                case "director": return ThresholdCondition.DirectorTime;
                case "vo_end": return ThresholdCondition.AtVoiceLineEnd;
                case "vo_line": return ThresholdCondition.VoiceLineTimingPerLine;
                case "vo_node": return ThresholdCondition.VoiceLineTimingPerNode;
                default:
                    Debug.LogError($"Unable to resolve \"{input}\" to an AutoAdvanceCondition.");
                    return ThresholdCondition.None;
            }
        }

        /// <summary>
        /// 0–3 map to Default, Action, Information and Call; other values reach the throwing
        /// default branch in SetStyle.
        /// </summary>
        [YarnCommand("dialogue_set_style")]
        public static void SetStyle(int value = 0) => Instance.dialogueVisuals.SetStyle((DialogueStyle) value);

        [YarnCommand("dialogue_set_visible")]
        public static void SetVisibleState(bool value) =>
            Instance.dialogueVisuals.SetVisibleCondition(DialogueVisuals.VisibleCondition.Aesthetic, value);

        /// <summary>
        /// SetStyle also calls this, turning the typewriter on for Default and off for Action and
        /// Information.
        /// </summary>
        [YarnCommand("dialogue_set_typewriter")]
        public static void SetTypewriter(bool value) => Instance.textAnimatorPlayer.useTypeWriter = value;

        /// <summary>
        /// 0 is Skippable, 1 Continue and 2 Explicit.
        /// </summary>
        [YarnCommand("dialogue_set_skipmode")]
        public static void SetSkipMode(int value = 0) => Instance.dialogueAdvancement.SetAdvanceMode((AdvanceMode) value);

        /// <summary>
        /// 0 is None, 1 Text, 2 Audio and 3 TextOrAudio.
        /// </summary>
        [YarnCommand("dialogue_set_talkmode")]
        public static void DialogueSetTalkmode(int value = 0) => Instance.dialogueAnimation.SetTalkAnimMode((TalkAnimCondition) value);

        [YarnCommand("dialogue_immediately_skip")]
        public static void DialogueImmediatelySkip() => Instance.dialogueAdvancement.ImmediatelyAdvance();

        /// <summary>
        /// Takes effect at the next RunLine; RunDialogue overwrites it from the active flag.
        /// </summary>
        [YarnCommand("dialogue_set_automatic_advance")]
        public static void SetAutomaticAdvance(bool value) => Instance.automaticAdvanceMode = value;

        [YarnCommand("dialogue_skip_cancel")]
        public static void StopDialogueSkip() => Instance.dialogueAdvancement.StopSkipping();

        [YarnCommand("dialogue_set_can_cancel")]
        public static void SetDialogueCanCancel(bool canCancel, string cancelDescription = "Skip") {
            Instance.CancelState = (canCancel, cancelDescription);
        }

        /// <summary>
        /// Restored to true by the next new-dialogue reset.
        /// </summary>
        [YarnCommand("dialogue_set_can_skip")]
        public static void SetDialogueCanSkip(bool canSkip) {
            Instance.dialogueAdvancement.AllowDialogueSkip = canSkip;
        }

        [YarnCommand("dialogue_set_min_height")]
        public static void SetDialogueOutputMinimumHeight(float size = 0) => Instance.dialogueVisuals.SetMinimumHeight(size);

        /// <summary>
        /// Accepts HTML color strings; unparsable input logs a warning and uses black.
        /// </summary>
        [YarnCommand("dialogue_set_background_color")]
        public static void SetDialogueOutputBackgroundColor(string colorString = "black") {
            if (!ColorUtility.TryParseHtmlString(colorString, out Color color)) {
                Debug.LogWarning($"Unable to parse color \"{colorString}\"");
                color = Color.black;
            }
            
            Instance.dialogueVisuals.SetBackgroundColor(color);
        }

        [YarnCommand("invoke")]
        public static void InvokeEvent(string key) {
            // Without an EventRunner the event is silently dropped, while invoke_after_dialogue
            // logs an error instead.
            if (Instance.EventRunner) Instance.EventRunner.TriggerEvent(key);
        }

        [YarnCommand("invoke_after_dialogue")]
        public static void InvokeEventAfterDialogue(string key) {
            if (Instance.EventRunner) {
                // The runner is captured now because DialogueComplete clears EventRunner before
                // the queued events run.
                Instance.postDialogueEvents.Enqueue(new EnqueuedDialogueEvent(Instance.EventRunner, key));
            } else {
                Debug.LogError("Tried to run `invoke_after_dialogue` yarn command but there is no Instance.EventRunner available. No event will ever be run.");
            }
        }

        /// <summary>
        /// Hides the box by clearing Unexpired, which stays off until the next OnLineRan, opens the
        /// overlay, and after one frame waits until no overlay is open or GameOverlays is gone.
        /// While the overlay is open, CanAdvance is false.
        /// </summary>
        [YarnCommand("view_overlay")]
        public static IEnumerator ViewOverlay(string key, bool clearDialogue = true) {
            OverlayInterface overlayInterface = GameOverlays.Instance != null ? GameOverlays.Instance.GetInterface(key, false) : null;
            if (overlayInterface == null) {
                Debug.LogError($"No overlay found with key {key}");
                yield break;
            }

            if (clearDialogue) Instance.dialogueVisuals.SetVisibleCondition(DialogueVisuals.VisibleCondition.Unexpired, false);
            GameOverlays.Instance.SetActiveInterface(overlayInterface);
            yield return null;
            yield return new WaitUntil(() => GameOverlays.Instance == null || !GameOverlays.OverlayActive);
        }

        /// <summary>
        /// Waits for the cutscene to start and then to end; a missing target or component returns
        /// at once.
        /// </summary>
        [YarnCommand("cutscene_play_yielded")]
        public static IEnumerator YieldForCutscene(string targetName) {
            GameObject target = FindGameObject(targetName);
            if (target != null && target.TryGetComponent(out TimelineCinematic cinematic)) {
                cinematic.PlayCutscene();
                // Waiting for the start first keeps the second wait from passing before IsActive
                // turns true.
                yield return new WaitUntil(() => cinematic.IsActive);
                yield return new WaitUntil(() => !cinematic.IsActive);
            }
        }

        [YarnCommand("yield_until_video_finished")]
        public static IEnumerator YieldForVideoPlayback() {
            // Also ends while a cinematic skip is on.
            yield return new WaitUntil(() => Instance.dialogueAdvancement.IsSkippingCinematic || !Instance.dialogueVideo.IsVideoPlaying);
        }
        
        [YarnCommand("yield_frame")]
        public static IEnumerator YieldFrame(int count = 1) {
            // Counts below 1 still wait one frame.
            int objective = Mathf.Max(count, 1);
            for (int i = 0; i < objective; i++) {
                yield return null;
            }
        }

        [YarnCommand("cutscene_play")]
        public static void PlayCutscene(string targetName) {
            GameObject target = FindGameObject(targetName);
            if (target != null && target.TryGetComponent(out TimelineCinematic cinematic)) {
                cinematic.PlayCutscene();
            }
        }

        [YarnCommand("player_set_move_target")]
        public static void PlayerSetMoveTarget(string targetName, bool immediate = false) {
            if (PlayerCore.Instance == null) {
                Debug.LogError("Attempt to set player move target but there is no player present!");
                return;
            }
            
            GameObject target = FindGameObject(targetName);
            if (target != null) {
                if (immediate) {
                    PlayerCore.Instance.Mover.ClearMoveTarget();
                    PlayerCore.Instance.Mover.Teleport(target.transform);
                }
                
                PlayerCore.Instance.Mover.SetMoveTarget(target.transform, 4f, false);
            }
        }

        [YarnCommand("player_reset_move_target")]
        public static void PlayerClearMoveTarget() {
            if (PlayerCore.Instance == null) {
                Debug.LogError("Attempt to reset player move target but there is no player present!");
                return;
            }
            // Returns to the location stored by SetMoveLocation, which is null after a reset.
            PlayerCore.Instance.Mover.SetMoveTarget(Instance.moveLocation, 4f, false);
        }

        [YarnCommand("slow_zone_set_speeds")]
        public static void GameSetGlobalSlowZoneSpeeds(float walkSpeed, float sprintSpeed) {
            // These settings last until DialogueComplete calls DestroySlowZone.
            Instance.dialogueSlowZone.GetSlowZone().SetSpeedValues(walkSpeed, sprintSpeed);
        }

        [YarnCommand("slow_zone_set_preventions")]
        public static void GameSetGlobalSlowZonePreventions(bool restrictJump, bool restrictSprint, bool restrictCrouch) {
            Instance.dialogueSlowZone.GetSlowZone().SetPreventionValues(restrictJump, restrictSprint, restrictCrouch);
        }

        [YarnCommand("save_write")]
        public static void SaveGameWrite(string entranceFlag = "") {
            // Only recorded here; WriteSaveIfDesired writes at completion with this entrance flag.
            Instance.saveOnComplete = (true, entranceFlag);
        }
        
        [YarnCommand("achievement_grant")]
        public static void GrantAchievement(string internalAchievementKey) {
            Achievements.UnlockAchievement(internalAchievementKey);
        }
        
        [YarnCommand("quest_start")]
        public static void StartQuest(string key) {
            Quests.ActivateQuest(key, true);
        }

        [YarnCommand("quest_set_objective")]
        public static void SetQuestObjective(string questKey, string objectiveKey, float completionValue = 1) {
            Quests.SetObjectiveProgress(questKey, objectiveKey, completionValue, true);
        }

        [YarnCommand("quest_complete")]
        public static void CompleteQuest(string key) {
            Quests.CompleteQuest(key, true);
        }
        
        [YarnCommand("quest_fail")]
        public static void FailQuest(string key) {
            Quests.FailQuest(key);
        }

        [YarnCommand("quest_revoke")]
        public static void RevokeQuest(string key) {
            Quests.RevokeQuest(key);
        }

        [YarnCommand("item_grant")]
        public static void GrantItem(string key, int count = 1) {
            // Unknown keys log an error; vacancy is checked for one unit and then the full count
            // is granted.
            if (!Items.Lookup.TryGetValue(key, out var item)) {
                Debug.LogError($"No item found in database with name: {key}. Ensure the item has been added to the \"Items\" collection of the project.");
                return;
            }
            if (!Inventory.ItemHasVacantSpace(item, 1)) {
                Debug.LogWarning($"Inventory at capacity of item: {key}");
                return;
            }
            SaveFile.CurrentSave.Inventory.GrantItem(item, count);
        }

        [YarnCommand("item_revoke")]
        public static void RevokeItem(string key, int count = 1) {
            if (!Items.Lookup.TryGetValue(key, out var item)) {
                Debug.LogError($"No item found in database with name: {key}. Ensure the item has been added to the \"Items\" collection of the project.");
                return;
            }
            
            // Revoking takes a count, while item_purge passes no count.
            SaveFile.CurrentSave.Inventory.RevokeItem(item, count);
        }

        [YarnCommand("item_purge")]
        public static void PurgeItem(string key) {
            if (!Items.Lookup.TryGetValue(key, out var item)) {
                Debug.LogError($"No item found in database with name: {key}. Ensure the item has been added to the \"Items\" collection of the project.");
                return;
            }
            
            SaveFile.CurrentSave.Inventory.PurgeItem(item);
        }

        [YarnCommand("local_equipment_grant")]
        public static void GrantLocalEquipment(string key) {
            if (PlayerCore.Instance != null) {
                // The granted equipment is made active immediately; revoking makes array index 0
                // active.
                PlayerCore.Instance.Equipment.GrantLocalEquipment(key);
                PlayerCore.Instance.Equipment.SetActiveEquipmentByKey(key);
            }
        }
        
        [YarnCommand("local_equipment_revoke")]
        public static void RevokeLocalEquipment(string key) {
            if (PlayerCore.Instance != null) {
                PlayerCore.Instance.Equipment.RevokeLocalEquipment(key);
                PlayerCore.Instance.Equipment.SetActiveEquipmentByArrayIndex(0);
            }
        }

        [YarnCommand("equipment_set_active")]
        public static void SetActiveEquipment(string equipmentID) {
            if (PlayerCore.Instance == null) {
                Debug.LogError($"Attempt to set player equipment but there is no player present!");
                return;
            }
            PlayerCore.Instance.Equipment.SetActiveEquipmentByKey(equipmentID);
        }

        [YarnCommand("view_set_look_target")]
        public static void ViewSetLookTarget(string targetName) {
            GameObject target = FindGameObject(targetName);
            if (target != null) {
                SetSubject(target.transform);
            }
        }

        [YarnCommand("view_reset_look_target")]
        public static void ViewResetLookTarget() => ResetSubject();

        [YarnCommand("view_clear_look_target")]
        public static void ViewClearLookTarget() => SetSubject(null);

        [YarnCommand("view_set_fov")]
        public static void ViewSetFOV(float value = -1) {
            if (PlayerCore.Instance == null) {
                Debug.LogError($"Attempt to set player FOV but there is no player present!");
                return;
            }
            // The value is passed through unchanged, -1 when omitted; ResetStaticProperties clears
            // FOV and FOV timing overrides after dialogue.
            PlayerCore.Instance.Viewer.SetFOVOverride(value);
        }

        [YarnCommand("view_set_fov_timing")]
        public static void ViewSetFOVTiming(float value = -1) {
            if (PlayerCore.Instance == null) {
                Debug.LogError($"Attempt to set player FOV timing but there is no player present!");
                return;
            }
            PlayerCore.Instance.Viewer.SetFOVTimingOverride(value);
        }

        [YarnCommand("view_set_vcam")]
        public static void ViewFocusVirtualCamera(string targetName, bool isFocused = true) {
            // Focusing raises this camera through DialogueCameraController and restores any
            // previously focused one; unfocusing only affects the camera currently held.
            CinemachineVirtualCamera virtualCamera = FindTargetComponent<CinemachineVirtualCamera>(targetName);
            if (virtualCamera == null) return;
                
            if (isFocused) {
                Instance.dialogueCameraController.SetPriorityCamera(virtualCamera);
            } else {
                Instance.dialogueCameraController.ReleaseCamera(virtualCamera);
            }
        }

        [YarnCommand("screen_sprite_play")]
        public static void ScreenSpriteAnimatorPlay(string key, bool fullscreen) {
            // An unknown key does nothing. fullscreen picks Screen scaling and anything else
            // Letterbox, and the flag makes DialogueComplete stop the character.
            if (NPCVariables.SpriteAnimations.TryGetValue(key, out SpriteAnimator.Animation animation)) {
                ScreenSpaceCharacter.SetScalingMode(fullscreen ? PivotedLayoutElement.ScalingMode.Screen : PivotedLayoutElement.ScalingMode.Letterbox);
                ScreenSpaceCharacter.Play(animation);
                Instance.didControlCharacter = true;
            }
        }

        [YarnCommand("screen_sprite_load")]
        public static void ScreenSpriteAnimatorLoad(string key) {
            if (NPCVariables.SpriteAnimations.TryGetValue(key, out SpriteAnimator.Animation animation)) {
                ScreenSpaceCharacter.Load(key, animation);
                Instance.didControlCharacter = true;
            }
        }
        
        [YarnCommand("screen_sprite_stop")]
        public static void ScreenSpriteAnimatorStop() {
            // With the flag cleared, DialogueComplete won't stop it again.
            ScreenSpaceCharacter.Stop();
            Instance.didControlCharacter = false;
        }

        [YarnCommand("video_preload")]
        public static void PreloadVideo(string key) {
            Instance.dialogueVideo.PreloadVideoWithKey(key);
        }

        [YarnCommand("video_play")]
        public static IEnumerator PlayVideo(string key, int aspectModeEnum = 3, double startTime = 0, bool waitUntilPrepared = true) {
            // A started coroutine runs to its first yield at once, so IsPreparingVideo is already
            // true here. The command then waits until preparation ends or times out, unless
            // waitUntilPrepared is false or a cinematic skip is on; the video itself starts with
            // the next line. The default 3 is AspectMode.FitInParent.
            Instance.dialogueVideo.PlayVideoWithKey(key, false, (AspectRatioFitter.AspectMode) aspectModeEnum, startTime);
            if (!waitUntilPrepared || Instance.IsSkippingCinematic) yield break;
            while (Instance.dialogueVideo.IsPreparingVideo && !Instance.IsSkippingCinematic) yield return null;
        }

        [YarnCommand("video_play_loop")]
        public static void PlayLoopingVideo(string key, int aspectModeEnum = 3) {
            // Looping videos start at 0 and are not waited on.
            Instance.dialogueVideo.PlayVideoWithKey(key, true, (AspectRatioFitter.AspectMode) aspectModeEnum, 0);
        }

        [YarnCommand("video_pause")]
        public static void PauseCurrentVideo(float pauseTime) {
            // Exceptions are logged rather than passed to the caller.
            try {
                Instance.dialogueVideo.PauseVideo(pauseTime);
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        [YarnCommand("video_unpause")]
        public static void ResumeCurrentVideo(float resumeTime) {
            try {
                Instance.dialogueVideo.ResumeVideo(resumeTime);
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        [YarnCommand("video_stop")]
        public static void StopCurrentVideo() {
            // Warns and does nothing when no video is current.
            Instance.dialogueVideo.StopVideo();
        }

        [YarnCommand("shake_play")]
        public static void PlayScreenShake(string key) {
            if (!PlayerCore.Instance) {
                Debug.LogError($"Attempt to play screen shake but there is no player present!");
                return;
            }

            if (NPCVariables.ScreenShakes.TryGetValue(key, out ScreenShakeParams parameters)) {
                // Each shake is a new ScreenShakeInstance built from the named parameters.
                PlayerCore.Instance.Viewer.ApplyScreenShake(new ScreenShakeInstance(parameters));
            } else {
                Debug.LogError("No screen shake found to play");
            }
        }

        [YarnCommand("screen_anim_init")]
        public static void ScreenAnimatorInit(string animatorKey) {
            // Starts the named controller on the screen-space animator; the flag lets
            // DialogueComplete stop it.
            if (NPCVariables.AnimatorControllers.TryGetValue(animatorKey, out RuntimeAnimatorController controller)) {
                ScreenSpaceAnimator.Play(controller);
                Instance.didControlScreenAnimator = true;
            } else {
                Debug.LogError("No animator controller found to play");
            }
        }

        [YarnCommand("screen_anim_play")]
        public static void ScreenAnimatorPlay(string key, int layer = -1, float time = 0) {
            // Only init and play set the flag; the set_int, set_bool and set_trigger commands
            // don't.
            ScreenSpaceAnimator.AnimatorComponent.Play(key, layer, time);
            Instance.didControlScreenAnimator = true;
        }

        [YarnCommand("screen_anim_set_int")]
        public static void ScreenAnimatorSetInt(string name, int value = 0) {
            ScreenSpaceAnimator.AnimatorComponent.SetInteger(name, value);
        }

        [YarnCommand("screen_anim_set_bool")]
        public static void ScreenAnimatorSetBool(string name, bool value = true) {
            ScreenSpaceAnimator.AnimatorComponent.SetBool(name, value);
        }
        
        [YarnCommand("screen_anim_set_trigger")]
        public static void ScreenAnimatorSetTrigger(string name, bool trigger = true) {
            if (trigger) ScreenSpaceAnimator.AnimatorComponent.SetTrigger(name);
            else ScreenSpaceAnimator.AnimatorComponent.ResetTrigger(name);
        }

        [YarnCommand("screen_anim_stop")]
        public static void ScreenAnimatorStop() {
            ScreenSpaceAnimator.Stop();
            Instance.didControlScreenAnimator = false;
        }

        [YarnCommand("screen_play_grand_job_overlay")]
        public static void ScreenPlayGrandJobOverlay() {
            // Stops cinematic skipping before the overlay plays.
            Instance.dialogueAdvancement.StopSkipping();
            HUDSlotMachineGrand.Play();
        }

        [YarnCommand("screen_letterbox_set")]
        public static void ScreenLetterboxSet(int width, int height, int fitMode = 3, string colorString = "black") {
            // Any fit owned by this object is cleared first; the new one is owned by Instance, so
            // DialogueComplete and OnDestroy remove it.
            ScreenLetterboxClear();
            
            if (!ColorUtility.TryParseHtmlString(colorString, out Color color)) {
                Debug.LogWarning($"Unable to parse color \"{colorString}\"");
                color = Color.black;
            }
            
            LetterboxFilter.SetFit(new LetterboxFilter.FitParameters(width, height, (LetterboxFilter.FitMode)fitMode, color, 0.2f, 0.2f, Instance, 0f, 0f));
        }

        [YarnCommand("screen_letterbox_clear")]
        public static void ScreenLetterboxClear() {
            LetterboxFilter.ClearFit(Instance);
        }

        [YarnCommand("log")]
        public static void LogConsoleMessage(string phrase) => Debug.Log(phrase);

        [YarnCommand("recorder_label")]
        public static void RecorderLabelStandard(string entryName) {
            // Labels apply to the current entry until it is submitted.
            Instance.dialogueRecorder.LabelEntry(entryName, SaveDataDialogueLog.Priority.Standard);
        }
        
        [YarnCommand("recorder_label_major")]
        public static void RecorderLabelMajor(string entryName) {
            Instance.dialogueRecorder.LabelEntry(entryName, SaveDataDialogueLog.Priority.Major);
        }

        [YarnCommand("recorder_label_critical")]
        public static void RecorderLabelCritical(string entryName) {
            Instance.dialogueRecorder.LabelEntry(entryName, SaveDataDialogueLog.Priority.Critical);
        }

        [YarnCommand("recorder_set_active")]
        public static void RecorderSetActive(bool value) {
            // Turning recording off skips lines but keeps the current entry; recorder_submit_entry
            // hands an entry over early.
            Instance.dialogueRecorder.SetRecordingState(value);
        }

        [YarnCommand("recorder_set_log_info_lines")]
        public static void RecorderSetLogInformationLineState(bool value) {
            Instance.dialogueRecorder.SetLogInformationLineState(value);
        }
        
        [YarnCommand("recorder_clear_entry")]
        public static void RecorderClearEntry() => Instance.dialogueRecorder.ClearEntry();

        [YarnCommand("recorder_submit_entry")]
        public static void RecorderSubmitEntry() => Instance.dialogueRecorder.SubmitEntry();

        [YarnFunction("get_saverand_outcome")]
        public static bool GetSaveRandomizerOutcome(string key, float odds, int hashTypeIndex) {
            // The hash type index is clamped to 0–3, so 7 uses type 3 and -2 uses type 0.
            return SaveRandomizer.GetChance(SaveRandomizerHashes.GetHashByType((SaveRandomizerHashes.HashType) Mathf.Clamp(hashTypeIndex, 0, 3)), key, odds);
        }

        [YarnFunction("get_saverand_value")]
        public static float GetSaveRandomizerValue(string key, int hashTypeIndex) {
            return (float) SaveRandomizer.GetChanceRollValue(SaveRandomizerHashes.GetHashByType((SaveRandomizerHashes.HashType) Mathf.Clamp(hashTypeIndex, 0, 3)), key);
        }

        [YarnFunction("get_has_item")]
        public static bool HasItem(string key) {
            return Inventory.HasItem(key);
        }

        [YarnFunction("get_item_count")]
        public static int GetItemCount(string key) {
            return Inventory.GetItemCount(key);
        }

        [YarnFunction("get_item_vacant")]
        public static bool GetItemVacant(string key) {
            return Inventory.ItemHasVacantSpace(key, 1);
        }
        
        [YarnFunction("get_has_local_equipment")]
        public static bool GetHasLocalEquipment(string key) {
            // Without a player, the equipment and transformation functions report false or an
            // empty string.
            return PlayerCore.Instance != null && PlayerCore.Instance.Equipment.HasLocalEquipment(key);
        }

        [YarnFunction("get_player_is_transformed")]
        public static bool GetPlayerIsTransformed()
        {
            return PlayerCore.Instance != null && PlayerCore.Instance.Transformation.Active;
        }
        
        [YarnFunction("get_player_transformation_form")]
        public static string GetPlayerTransformationForm()
        {
            return PlayerCore.Instance != null ? PlayerCore.Instance.Transformation.TransformationKey : string.Empty;
        }

        [YarnFunction("get_quest_exists")]
        public static bool GetQuestExists(string key) => Quests.DoesQuestExist(key);

        [YarnFunction("get_quest_inactive")]
        public static bool GetQuestInactive(string key) => Quests.IsQuestInactive(key);

        [YarnFunction("get_quest_inprogress")]
        public static bool GetQuestInProgress(string key) => Quests.IsQuestInProgress(key);

        [YarnFunction("get_quest_iscomplete")]
        public static bool GetQuestComplete(string key) => Quests.IsQuestCompleted(key);

        [YarnFunction("get_objective_progress")]
        public static float GetQuestObjectiveProgress(string questKey, string objectiveKey) => Quests.GetObjectiveProgress(questKey, objectiveKey).Completion;

        [YarnFunction("get_objective_complete")]
        public static bool GetQuestObjectiveComplete(string questKey, string objectiveKey) => Quests.IsObjectiveCompleted(questKey, objectiveKey);
        
        [YarnFunction("get_app_owns_content")]
        public static bool GetAppOwnsContent(int dlcTypeEnumValue) {
            // Undefined enum values log an error and count as not owned.
            if (Enum.IsDefined(typeof(DLCOwnership.DLCType), dlcTypeEnumValue))
                return DLCOwnership.OwnsContent((DLCOwnership.DLCType)dlcTypeEnumValue);
            Debug.LogError($"There is no dlc type defined for \"{dlcTypeEnumValue}\" but there was an attempt to check ownership in dialogue. " +
                           $"Please verify your input matches a DLCOwnership.DLCType entry.");
            return false;
        }

        [YarnFunction("get_app_is_supporter")]
        public static bool GetIsSupporterEdition() => DLCOwnership.OwnsContent(DLCOwnership.DLCType.SupporterEdition);

        /// <summary>
        /// Tagged objects are searched first. With no match and the fallback allowed, every active
        /// GameObject is searched, and an error is logged either way, saying whether the object is
        /// missing or only lacks the tag.
        /// </summary>
        private static GameObject FindGameObject(string name, bool useFallback = true) {
            var taggedObjects = GameObject.FindGameObjectsWithTag(DialogueTargetTag);
            var chosenObject = PickBestGameObject(name, taggedObjects);
            if (chosenObject != null || !useFallback) return chosenObject;

            var allObjects = FindObjectsOfType<GameObject>();
            var otherObject = PickBestGameObject(name, allObjects);
            Debug.LogError(otherObject == null ? $"No object found with name \"{name}\". Ensure the name you are searching with is correct." :
                $"Object found with name \"{name}\" but did not have the \"{DialogueTargetTag}\". Please add this tag to the game object to significantly improve performance.");
            return otherObject;
        }

        /// <summary>
        /// When nothing is found, errors are logged both here and in FindGameObject.
        /// </summary>
        private static T FindTargetComponent<T>(string name, bool useFallback = true) {
            GameObject gameObject = FindGameObject(name, useFallback);
            if (gameObject == null) {
                Debug.LogError("Could not find game object with name: \"" + name + "\"");
                return default;
            }
            if (!gameObject.TryGetComponent(out T component)) {
                Debug.LogError($"Found game object with name \"{name}\" but it did not have an {typeof(T)} component.");
                return default;
            }
            return component;
        }

        /// <summary>
        /// An exact, case-sensitive name match beats a substring match, and within each group the
        /// first in array order wins, with a warning when several qualify. Searching "Door" among
        /// "Door (1)" and "Door" returns "Door"; among "Door (1)" and "Door (2)" it returns "Door
        /// (1)".
        /// </summary>
        private static GameObject PickBestGameObject(string name, GameObject[] taggedObjects) {
            var objectsWithExactName = new List<GameObject>();
            var objectsWithContainedName = new List<GameObject>();
            
            foreach (var taggedObject in taggedObjects) {
                if (taggedObject.name.Equals(name)) {
                    objectsWithExactName.Add(taggedObject);
                    objectsWithContainedName.Add(taggedObject);
                } else if (taggedObject.name.Contains(name)) {
                    objectsWithContainedName.Add(taggedObject);
                }
            }

            if (objectsWithExactName.Count > 0) {
                if (objectsWithExactName.Count > 1)
                    Debug.LogWarning($"Multiple game objects found with the exact name: \"{name}\". Using the first one found.");
                return objectsWithExactName[0];
            }

            if (objectsWithContainedName.Count > 0) {
                if (objectsWithContainedName.Count > 1)
                    Debug.LogWarning($"Multiple game objects containing the name: \"{name}\". Using the first one found.");
                return objectsWithContainedName[0];
            }

            return null;
        }
        
        private void InvokeDialogueOption(DialogueOption option) {
            // To avoid recursion issues with selecting elements that invoke this callback in a loop, instantly disable the options menu
            dialogueVisuals.SetOptionCanvasState(false);
            // Yarn receives the option's ID, not its button index.
            onOptionSelected?.Invoke(option.DialogueOptionID);
        }

        /// <summary>
        /// Pause suppresses advancing for that frame even if a general advance button is also
        /// pressed.
        /// </summary>
        private bool GetAdvanceButtonDown() {
            if (player.GetButtonDown(ActionID.Pause)) return false;

            // Otherwise, one of the general advance buttons
            return MathExtensions.GetAdvanceButtonDown(player);
        }

        private void WriteSaveIfDesired() {
            if (!saveOnComplete.enabled) return;
            
            SaveFile.WriteSaveWithEntrance(saveOnComplete.guid);
            saveOnComplete = (false, string.Empty);
        }

        private bool GetLineHasTag(string tagValue, LocalizedLine line) =>
            line != null && line.Metadata != null && line.Metadata.Any(nodeTag => nodeTag.TrimStart('#').Contains(tagValue, StringComparison.OrdinalIgnoreCase));

        private bool GetNodeHasTag(string tagValue, string nodeName) {
            // A null tag list from the runner counts as untagged.
            IEnumerable<string> nodeTags = dialogueRunner.GetTagsForNode(nodeName);
            return nodeTags != null && nodeTags.Any(nodeTag => nodeTag.TrimStart('#').Contains(tagValue, StringComparison.OrdinalIgnoreCase));
        }

        private bool GetLineOrNodeHasTag(string tagValue, LocalizedLine line, string nodeName) => GetLineHasTag(tagValue, line) || GetNodeHasTag(tagValue, nodeName);

        public void SetUseChatter(bool value) => dialogueAudio.UseChatter = value;

        public void SetChatterEvent(string chatterEventPath) {
            // The path is converted to an FMOD GUID once here, and each chatter sound then plays
            // from the GUID.
            dialogueAudio.chatterEventRef = RuntimeManager.PathToGUID(chatterEventPath);
        }

        public void SetChatterEvent(FMOD.GUID chatterEventGuid) {
            dialogueAudio.chatterEventRef = chatterEventGuid;
        }
        
        [VespaCommand("dialogue_skip_cinematic", Cheat = true)]
        private static void SkipCinematicCheat() {
            // If the dialogue is active we can skip a cinematic, otherwise there's no way to actually do it in a valid save
            if (Instance) Instance.SkipCinematic();
        }
        
        [VespaCommand("dialogue_run_node", Cheat = true)]
        private static void StartDialogueCheat(string startNode = "Start", bool active = true) {
            // A missing node is reported to the dev console, but RunDialogue is still called.
            if (!Instance.dialogueRunner.NodeExists(startNode))
                DevConsole.Log($"No dialogue node exists with name {startNode}");
            Instance.RunDialogue(startNode, active);
        }

        [CommandAutofill("dialogue_run_node")]
        private static AutofillValue GetNodeAutofill(AutofillBuilder builder) {
            // Completes only the first parameter, returning the first node name in the program's
            // key order that starts with the typed text, ignoring case, and isn't excluded.
            if (builder.RelevantParameterIndex != 0 || Instance == null) return null;
            string relevantWord = builder.GetRelevantWordText();
            foreach (string nodeName in Instance.dialogueRunner.yarnProject.Program.Nodes.Keys) {
                if (nodeName.StartsWith(relevantWord, StringComparison.OrdinalIgnoreCase) && !builder.Exclusions.Contains(nodeName))
                    return builder.CreateAutofill(nodeName);
            }
            return null;
        }

        /// <summary>
        /// Holds the runner captured at enqueue time together with the event key.
        /// </summary>
        private class EnqueuedDialogueEvent {
            public readonly DialogueEventRunner runner;
            public readonly string key;

            public EnqueuedDialogueEvent(DialogueEventRunner runner, string key) {
                this.runner = runner;
                this.key = key;
            }
        }

        /// <summary>
        /// Skippable lets the player cut the typewriter short. Continue lengthens the line-skip
        /// block under the first two sensitivity settings. Explicit, when backed by a threshold or
        /// director, stops the player from continuing and allows cinematic skipping.
        /// </summary>
        public enum AdvanceMode {
            Skippable = 0,
            Continue = 1,
            Explicit = 2,
        }

        public enum DialogueStyle {
            Default = 0,
            Action = 1,
            Information = 2,
            Call = 3,
        }

        /// <summary>
        /// Text and Audio are separate bits; with both set, DialogueAnimation picks between them by
        /// whether voiceover is playing.
        /// </summary>
        [Flags]
        public enum TalkAnimCondition {
            None = 0,
            Text = 1,
            Audio = 2,
            TextOrAudio = Text | Audio,
        }

        /// <summary>
        /// The numbers are accepted directly by advance_after and allow_input_after, and
        /// GetThresholdConditionFromString maps the names.
        /// </summary>
        public enum ThresholdCondition {
            None = 0,
            AtLineEnd = 1,
            InLine = 2,
            InNode = 3,
            InDialogue = 4,
            DirectorTime = 5,
            AtVoiceLineEnd = 6,
            VoiceLineTimingPerLine = 7,
            VoiceLineTimingPerNode = 8,
        }

        /// <summary>
        /// VoiceoverVideo is the only context synchronized to the dialogue video;
        /// StopCurrentVoiceover sets Inactive.
        /// </summary>
        public enum VoiceoverContext {
            Inactive = 0,
            Voiceover = 1,
            VoiceoverVideo = 2,
        }
    }
}
