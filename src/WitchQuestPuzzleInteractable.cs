/*
 * Links the witch quest puzzle overlay to this interactable and to the save file. Interacting
 * starts one of two dialogue nodes depending on a dialogue save flag, and a dialogue event
 * registered under invokeKey opens the overlay. Static overlay events, subscribed in Awake and
 * removed in OnDestroy, store the solved and reset flags, fire the scene's UnityEvents and can
 * unlock an achievement. Start fires the solved or unsolved event from the saved flag, so scene
 * state matches earlier sessions.
 */
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    public class WitchQuestPuzzleInteractable : Interactable
    {
        [SerializeField]
        [Tooltip("Dialogue Node that plays if no access is granted")]
        private string noAccessNode = "Witches_Crane";

        [SerializeField]
        private string askNode = "Witches_Crane_Ask";

        [SerializeField]
        [Tooltip("Triggered on scene start if the puzzle has not been solved.")]
        private UnityEvent OnPuzzleNotSolved;
        [SerializeField]
        [Tooltip("Triggered on scene start if the puzzle has been solved or after the PuzzleSolveEvent. Useful for setting game state that is consistent across sessions.")]
        private UnityEvent OnPuzzleSolved;
        [SerializeField]
        [Tooltip("Triggered when the puzzle has been solved. Useful for one time dramatic effects on the first time the puzzle is solved.")]
        private UnityEvent PuzzleSolveEvent;

        [SerializeField]
        private UnityEvent OverlayOpenEvent;
        [SerializeField]
        private UnityEvent OverlayCloseEvent;

        [SerializeField]
        private string invokeKey = "UseCrane";

        /// <summary>
        /// A single-slot event list, filled in Start.
        /// </summary>
        private readonly DialogueEventRunner.DialogueEvent[] dialogueEvents = new DialogueEventRunner.DialogueEvent[1];

        public const string WitchQuestPuzzleKey = "witchQuest_puzzleSolved";
        private const string WitchQuestPuzzleResetKey = "witchQuest_puzzleEverReset";
        private const string PerfectSolutionAchievementKey = "ACH_USB_CRANE_EXPERT";

        private DialogueEventRunner eventRunner;

        public override bool IsReady => base.IsReady && !HUDDialogue.IsRunning;

        /// <summary>
        /// StartPuzzle is bound under invokeKey and loaded into an existing or newly added
        /// DialogueEventRunner.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            var use = new UnityEvent();
            use.AddListener(StartPuzzle);
            dialogueEvents[0] = new DialogueEventRunner.DialogueEvent(invokeKey, use);
            eventRunner = GetComponent<DialogueEventRunner>();
            if (eventRunner == null)
            {
                eventRunner = gameObject.AddComponent<DialogueEventRunner>();
            }
            
            eventRunner.LoadEventList(dialogueEvents);

            // A missing key counts as unsolved.
            if (SaveFile.CurrentSave.TryGetStruct<bool>(DataType.Generic, WitchQuestPuzzleKey, out var hasSolved)
                && hasSolved)
            {
                OnPuzzleSolved.Invoke();
            }
            else
            {
                OnPuzzleNotSolved.Invoke();
            }
        }

        /// <summary>
        /// The overlay events are static, so these handlers must be removed in OnDestroy or a
        /// destroyed instance would still be called.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            WitchQuestPuzzleOverlay.PuzzleSolved += WitchQuestPuzzleOverlay_PuzzleSolved;
            WitchQuestPuzzleOverlay.PuzzleReset += WitchQuestPuzzleOverlayOnPuzzleReset;
            WitchQuestPuzzleOverlay.OverlayOpened += WitchQuestPuzzleOverlayOnOverlayOpened;
            WitchQuestPuzzleOverlay.OverlayClosed += WitchQuestPuzzleOverlayOnOverlayClosed;
        }

        private void OnDestroy()
        {
            WitchQuestPuzzleOverlay.PuzzleSolved -= WitchQuestPuzzleOverlay_PuzzleSolved;
            WitchQuestPuzzleOverlay.PuzzleReset -= WitchQuestPuzzleOverlayOnPuzzleReset;
            WitchQuestPuzzleOverlay.OverlayOpened -= WitchQuestPuzzleOverlayOnOverlayOpened;
            WitchQuestPuzzleOverlay.OverlayClosed -= WitchQuestPuzzleOverlayOnOverlayClosed;
        }

        /// <summary>
        /// The flag is saved before any event runs, and PuzzleSolveEvent fires before
        /// OnPuzzleSolved. The achievement is granted only if the save has never recorded a reset;
        /// a missing entry reads as false.
        /// </summary>
        private void WitchQuestPuzzleOverlay_PuzzleSolved()
        {
            SaveFile.CurrentSave.SetStruct(DataType.Generic, WitchQuestPuzzleKey, true);
            PuzzleSolveEvent.Invoke();
            OnPuzzleSolved.Invoke();
            var everReset = SaveFile.CurrentSave.GetValue(DataType.Generic, WitchQuestPuzzleResetKey, false);
            if (!everReset)
            {
                Achievements.UnlockAchievement(PerfectSolutionAchievementKey);
            }
        }

        /// <summary>
        /// Once set, this blocks the achievement for every later solve in this save.
        /// </summary>
        private void WitchQuestPuzzleOverlayOnPuzzleReset()
        {
            SaveFile.CurrentSave.SetStruct(DataType.Generic, WitchQuestPuzzleResetKey, true);
        }

        private void WitchQuestPuzzleOverlayOnOverlayOpened()
        {
            OverlayOpenEvent.Invoke();
        }

        private void WitchQuestPuzzleOverlayOnOverlayClosed()
        {
            OverlayCloseEvent.Invoke();
        }

        protected override void OnTrigger()
        {
            // A missing or false flag falls through to noAccessNode.
            if (SaveFile.CurrentSave.TryGetStruct<bool>(DataType.Dialogue, "$witchSpoken", out var spoken) && spoken)
            {HUDDialogue.StartDialogue(askNode);
                return;
            }
            
            HUDDialogue.StartDialogue(noAccessNode);
        }

        private void StartPuzzle()
        {
            GameOverlays.Instance.SetActiveInterface("witch_quest_puzzle");
        }
    }
}
