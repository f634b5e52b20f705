/*
 * Routes per-frame input to the overlay manager on the same object and decides which overlay may
 * open or close. Start publishes static handles, points child canvases at the world interface
 * camera and, with Steam running, listens for the Steam overlay. Update sets or lifts a
 * game-context restriction while an input-locking overlay is active, then sends Pause, Inventory
 * and the equipment button through CheckInput or CheckInputAlt, each with a validator. Controller
 * disconnects and Steam overlay openings only raise flags that can force an overlay open; the
 * flags are cleared once Update runs to its end. Other components suppress openings through
 * ApplyBlock and RevokeBlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using ObraNex.ENA4.Audio;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI.HUD.Dialogue;
using LMirman.RewiredGlyphs.UI;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using Steamworks;
using JetBrains.Annotations;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(OverlayManager))]
    public class GameOverlays : MonoBehaviour
    {
        /// <summary>
        /// True only after Start has run and while the manager has an active interface.
        /// </summary>
        public static bool OverlayActive => Instance != null && Instance.ActiveInterface != null;

        /// <summary>
        /// Self is this component and Instance is its OverlayManager; both, like the private
        /// gameOverlays, are set in Start.
        /// </summary>
        public static GameOverlays Self { get; private set; }
        
        public static OverlayManager Instance { get; private set; }

        public GameOverlaysVisuals Visuals => this.visuals;

        private enum CheckInputResult
        {
            /// <summary>
            /// Undefined is -1 so Successful takes 0; CheckInputAlt returns Undefined when input
            /// arrives but neither opens nor closes anything.
            /// </summary>
            Undefined = -1,
            Successful,
            FailedNoInput,
            FailedValidator,
            FailedInvalidTarget,
            FailedOtherOverlayActive,
            FailedBlocked,
        }

        #region Editor Fields

        /// <summary>
        /// Kept in a field so the Steamworks.NET callback registration stays referenced for the
        /// life of this component.
        /// </summary>
        [UsedImplicitly]
        private Callback<GameOverlayActivated_t> gameOverlayActivatedCallback;

        [SerializeField, Required]
        private GameOverlaysVisuals visuals = null!;

        [SerializeField, Required]
        private Canvas confirmationCanvas = null!;

        [SerializeField]
        private EventReference invalidOpenAttemptEventRef;

        #endregion

        #region Internal Fields

        /// <summary>
        /// Components currently preventing overlays from opening; destroyed ones are pruned before
        /// each check.
        /// </summary>
        private readonly List<MonoBehaviour> overlayBlocks = new();

        /// <summary>
        /// One-frame flags raised by events and read by CheckInput to force an overlay open.
        /// </summary>
        private bool hasControllerDisconnected;
        private bool hasSystemOverlayOpened;

        /// <summary>
        /// Tracks whether this component holds a GameContext restriction, so SetRestriction and
        /// RemoveRestriction are called once per change rather than every frame.
        /// </summary>
        private bool isRestricting;
        
        private Player player = null!;

        private static GameOverlays gameOverlays = null!;

        #endregion

        private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
        {
            // Only openings are recorded; the overlay closing leaves the flag untouched.
            if (pCallback.m_bActive == 1)
            {
                this.hasSystemOverlayOpened = true;
            }
        }

        private void Start()
        {
            this.player = ReInput.players.GetPlayer(0);
            Self = this;
            Instance = GetComponent<OverlayManager>();
            gameOverlays = this;

            Canvas[] canvases = GetComponentsInChildren<Canvas>();
            foreach (Canvas c in canvases)
            {
                c.worldCamera = CameraController.WorldInterfaceCamera;
            }

            // The Steam overlay callback is registered only when Steam has initialised.
            if (SteamManager.Initialized)
            {
                this.gameOverlayActivatedCallback =
                    Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);

            }
        }

        private void OnEnable()
        {
            ReInput.ControllerDisconnectedEvent += ReInputOnControllerDisconnectedEvent;
        }

        private void OnDisable()
        {
            // Dropping the restriction here keeps it from outliving this component while disabled.
            this.isRestricting = false;
            GameContext.RemoveRestriction(this);
            ReInput.ControllerDisconnectedEvent -= ReInputOnControllerDisconnectedEvent;
        }

        private void ReInputOnControllerDisconnectedEvent(ControllerStatusChangedEventArgs eventArgs)
        {
            this.hasControllerDisconnected = true;
        }

        private void Update()
        {
            // Only overlays with LockInput true restrict the game context, which excludes the
            // equipment pickers.
            bool canOverlayActive =
                Instance.ActiveInterface != null! && Instance.ActiveInterface.LockInput;
            if (!this.isRestricting && canOverlayActive)
            {
                this.isRestricting = true;
                GameContext.SetRestriction(this, GameContext.RestrictContext.Overlay);
            }
            else if (this.isRestricting && !canOverlayActive)
            {
                this.isRestricting = false;
                GameContext.RemoveRestriction(this);
            }
            
            // While a UI element has focus no shortcut is handled, and the disconnect and
            // system-overlay flags carry over to a later frame.
            if (UIFunctions.IsFocused)
            {
                return;
            }

            void PlayErrorSoundOnInvalid(CheckInputResult result)
            {
                // Only a validator refusal is audible; no input, blocks or a missing target stay
                // silent.
                if (result != CheckInputResult.FailedValidator)
                {
                    return;
                }
                
                AudioEvent.PlayOneShotIfDefined(this.invalidOpenAttemptEventRef);
            }

            // During dialogue, Pause closes the active overlay and nothing else is checked this
            // frame, not even the equipment button.
            if (HUDDialogue.IsRunning && Instance.ActiveInterface && this.player.GetButtonDown(ActionID.Pause))
            {
                Instance.ActiveInterface.RequestClose();
                return;
            }
            else if (!GameContext.CanOpenOverlay || HUDDialogue.Instance.CancelState.Item1 || (OverlayActive && Instance.ActiveInterface is DialogueSkipperOverlay))
            {
                // When overlays are disallowed, a dialogue cancel is pending or the skipper is
                // already open, Pause targets dialogue_skip and ignores blocks; the inventory is
                // not checked.
                this.CheckInput(this.player.GetButtonDown(ActionID.Pause),
                    "dialogue_skip", DialogueSkipperOverlay.GetCanOpenSkipOverlay, ignoreBlocks: true,
                    allowForceOpen: true);
            }
            else
            {
                // Pause has no validator and may be forced open by a disconnect or system overlay;
                // an inventory refused by its validator plays the error sound.
                this.CheckInput(this.player.GetButtonDown(ActionID.Pause), "pause_menu",
                    null, allowForceOpen: true);
                CheckInputResult invResult =
                    this.CheckInput(this.player.GetButtonDown(ActionID.Inventory),
                        "inventory", GetCanOpenInventory);
                PlayErrorSoundOnInvalid(invResult);
            }

            if (GameContext.CanOpenOverlay)
            {
                // The equipment overlay uses held-button handling with 33 passed as the Rewired
                // action ID, and it is checked after the Pause handling whenever overlays are
                // allowed.
                CheckInputResult invResult = this.CheckInputAlt(33,
                    "equipment_cycle", GetCanOpenEquipmentMenu);
                PlayErrorSoundOnInvalid(invResult);
            }

            // Cleared last so a flagged event affects only the frame in which it is handled.
            this.hasControllerDisconnected = false;
            this.hasSystemOverlayOpened = false;
        }

        /// <summary>
        /// Requires save data, at least one quest past Inactive or one item with positive quantity,
        /// and no active transformation. It also requires hasAmputated, which is true when there is
        /// no PlayerCore or it reports both arms.
        /// </summary>
        public static bool GetCanOpenInventory()
        {
            bool hasItems = SaveFile.CurrentSave.Inventory.Lookup
                .Any(pair => pair.Value.Quantity > 0);

            bool hasCompletedFirstQuest = SaveFile.CurrentSave.QuestData.AllQuestProgress
                .Any(pair => pair.Value.Stage != SaveDataPlayerQuestData.Stage.Inactive);

            bool hasTransformed = PlayerCore.Instance != null && PlayerCore.Instance.Transformation.Active;

            bool hasAmputated = PlayerCore.Instance == null || PlayerCore.Instance.BodyRegionObserver.GetHasBothArms();


            return SaveFile.HasData &&
                   (hasCompletedFirstQuest || hasItems) &&
                   hasAmputated &&
                   !hasTransformed;
        }

        /// <summary>
        /// Needs a PlayerCore with more than one equippable item, so a loadout of one fails, and
        /// neither a transformation nor a disarmed state.
        /// </summary>
        public static bool GetCanOpenEquipmentMenu()
        {
            PlayerCore core = PlayerCore.Instance;
            bool hasCore = core != null;
            
            bool hasEquipments = hasCore && core.Equipment.Equipment.Count(equipment => equipment.CanEquip) > 1;
            bool hasTransformed = hasCore && core.Transformation.Active;
            bool hasDisarmed = hasCore && core.Equipment.Disarmed;

            return hasEquipments &&
                !hasTransformed &&
                !hasDisarmed;
        }

        /// <summary>
        /// Handles input for overlays that only aim to have one open at a time
        /// </summary>
        /// <param name="inputDown">Whether or not a button was pressed this frame for this transition</param>
        /// <param name="interfaceTarget">Which interface we want to open</param>
        /// <param name="validator">A callback that must return true for the interface to open</param>
        /// <param name="ignoreBlocks">If opening interfaces should be blocked with overlayBlocks</param>
        /// <param name="allowForceOpen">If disconnect or system overlay pausing behavior could call this function with
        /// inputDown = false</param>
        private CheckInputResult CheckInput(bool inputDown, string interfaceTarget, Func<bool> validator,
            bool ignoreBlocks = false, bool allowForceOpen = false)
        {
            // Shown right after the target overlay opens, only when a disconnect forced it; its
            // confirm and cancel callbacks are empty.
            void CreateDisconnectWindow()
            {
                ENAConfirmationWindow.CustomRequest data = new ENAConfirmationWindow.CustomRequest(
                    onConfirm: () => { },
                    onCancel: () => { },
                    title: "Геймпад отключён",
                    body: "Геймпад был отключён от вашего устройства.\n\n<i><color=#888>Автоматическая пауза может быть выключена в настройках \"Ввода\".</color></i>",
                    confirmText: "Понятно",
                    cancelText: "");
                
                UIFunctions.CreateConfirmationWindow(
                    data, Resources.Load<GameObject>("UI/Confirmation Window"), confirmationCanvas);
            }

            // Forcing needs allowForceOpen, the event flag and the matching input preference.
            bool disconnectShouldOpen = allowForceOpen && this.hasControllerDisconnected &&
                                        Preferences.Current.input.pauseOnControllerDisconnect;
            bool systemOpenShouldOpen = allowForceOpen && this.hasSystemOverlayOpened &&
                                        Preferences.Current.input.pauseOnSystemOverlayOpen;
            bool forceOpen = disconnectShouldOpen || systemOpenShouldOpen;
            
            // Should we try to open?
            if (!inputDown && !(forceOpen && !OverlayActive))
            {
                // Proceeds on a press, or on a forced open while no overlay is active, so a forced
                // open never toggles an open overlay closed.
                return CheckInputResult.FailedNoInput;
            }

            // Ensure we are allowed to open.
            if (validator != null! && !validator())
            {
                // The validator runs before the target lookup, so a refusal reports
                // FailedValidator even when the target is missing.
                return CheckInputResult.FailedValidator;
            }

            RemoveNullBlocks();
            // Any null interface from the manager ends the attempt as FailedInvalidTarget.
            OverlayInterface? @interface = Instance.GetInterface(interfaceTarget, checkBlocked: true);
            if (@interface == null!)
            {
                return CheckInputResult.FailedInvalidTarget;
            }

            // Toggle behaviour for if there is already an open overlay. (For two-way shortcuts)
            // Prevents multiple overlays opening at the same time, which allows consistent behaviour.
            if (Instance.ActiveInterface)
            {
                Instance.ActiveInterface.RequestClose();
                // The press that closes the open overlay does not also open the target, so a
                // second press is needed.
                return CheckInputResult.FailedOtherOverlayActive;
            }

            // Stop opening other overlays if blocked.
            if (!ignoreBlocks && this.IsBlocked)
            {
                // Blocks are checked after the toggle, so while blocked a press can still close
                // the open overlay.
                return CheckInputResult.FailedBlocked;
            }
            
            Instance.SetActiveInterface(@interface);
            if (disconnectShouldOpen)
            {
                CreateDisconnectWindow();
            }

            return CheckInputResult.Successful;
        }

        /// <summary>
        /// Handles input for overlays that expect to be held down to open, and released to close.
        /// </summary>
        private CheckInputResult CheckInputAlt(int actionID, string interfaceTarget, Func<bool> validator)
        {
            // Both edges of the same action are read: the press opens the overlay and the release
            // closes it.
            bool down = this.player.GetButtonDown(actionID);
            bool up = this.player.GetButtonUp(actionID);
            if (!down && !up)
            {
                return CheckInputResult.FailedNoInput;
            }

            RemoveNullBlocks();
            OverlayInterface? @interface = Instance.GetInterface(interfaceTarget, checkBlocked: true);
            if (@interface == null!)
            {
                return CheckInputResult.FailedInvalidTarget;
            }
            // Blocks apply to releases as well, so a release while blocked leaves the overlay
            // open.
            if (this.IsBlocked)
            {
                return CheckInputResult.FailedBlocked;
            }

            // When the button is pressed, another overlay could be open.
            if (Instance.ActiveInterface != null && Instance.ActiveInterface != @interface)
            {
                return CheckInputResult.FailedOtherOverlayActive;
            }

            // Ensure we are allowed to open, unless it's a close event.
            if (!up && validator != null! && !validator())
            {
                // Skipping the validator on release lets a held overlay close even if its
                // conditions stopped holding while it was open.
                return CheckInputResult.FailedValidator;
            }

            // The conditions loosely represent whether the overlay is opening or closing.
            if (down && Instance.ActiveInterface != @interface && !TimeManager.IsPaused)
            {
                // Opening also requires time not to be paused; a press during pause falls through
                // to Undefined.
                Instance.SetActiveInterface(@interface);
            }
            // Can't just use @interface because it may have changed between frames.
            else if (up && Instance.ActiveInterface == @interface)
            {
                @interface.Close();
            }
            else
            {
                // Reached for a press while the overlay is already open or a release while it is
                // not active.
                return CheckInputResult.Undefined;
            }

            return CheckInputResult.Successful;
        }

        public static void ApplyBlock(MonoBehaviour component)
        {
            // Before Start runs there is no instance and the call does nothing.
            if (gameOverlays == null!)
            {
                return;
            }
            
            // A component is listed at most once, so one RevokeBlock fully removes it.
            if (!gameOverlays.overlayBlocks.Contains(component))
            {
                gameOverlays.overlayBlocks.Add(component);
            }
            gameOverlays.RemoveNullBlocks();
        }

        public static void RevokeBlock(MonoBehaviour component)
        {
            if (gameOverlays == null!)
            {
                return;
            }

            if (gameOverlays.overlayBlocks.Contains(component))
            {
                gameOverlays.overlayBlocks.Remove(component);
            }
            gameOverlays.RemoveNullBlocks();
        }

        private void RemoveNullBlocks()
        {
            // Iterating backwards keeps RemoveAt from skipping the element that shifts into a
            // removed slot; the null comparison also catches destroyed Unity objects.
            for (int i = this.overlayBlocks.Count - 1; i >= 0; i--)
            {
                if (this.overlayBlocks[i] == null!)
                {
                    this.overlayBlocks.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Any live block stops CheckInput openings unless ignoreBlocks is set, and stops every
        /// CheckInputAlt open or close.
        /// </summary>
        private bool IsBlocked => overlayBlocks.Count > 0;
    }
}
