/*
 * Decides when on-screen input hints should appear and writes each decision through InputGuide
 * save keys, together with flags recording that the player has already done the action. Update
 * turns per-frame measurements into timers: distance moved, degrees turned, distance sprinted,
 * overlay availability and nearby equipment targets. Each timer ramps toward its threshold with
 * Mathf.MoveTowards, and a hint turns on only when its timer has reached the threshold and its
 * condition still holds on that frame. The overlay events for opening the inventory and switching
 * equipment mark those actions as done. The move, look and sprint hints run only when
 * suggestBasicInputs is set, and their conditions exclude one another, so at most one of the three
 * shows at a time.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;

namespace ObraNex.ENA4
{
    public class PlayerInputGuides : MonoBehaviour
    {
        /// <summary>
        /// Suggest… keys carry whether a hint should show now; Has… keys are set to true once the
        /// action has been seen.
        /// </summary>
        private const string SuggestOpenInventoryKey = "player_inventory_suggest_open";
        private const string HasOpenedInventoryKey = "player_inventory_opened";

        private const string SuggestUseEquipmentRadialKey = "player_equip_radial_suggest_use";
        private const string HasUsedEquipmentRadialKey = "player_equip_radial_used";
        /// <summary>
        /// Set on any equipment switch, unlike the key above, which needs the switch to match the
        /// nearby target's equipment.
        /// </summary>
        private const string HasUsedEquipmentRadialEverKey = "player_equip_radial_used_ever";

        private const string SuggestMoveKey = "player_suggest_move";
        private const string HasMoveKey = "player_has_moved";

        private const string SuggestLookKey = "player_suggest_look";
        private const string HasLookKey = "player_has_look";

        private const string SuggestSprintKey = "player_suggest_sprint";
        private const string HasSprintKey = "player_has_sprint";

        private const float SuggestOpenInventoryAfterSeconds = 15f; // seconds
        private const float SuggestUseEquipmentRadialAfterSeconds = 3f; // seconds
        /// <summary>
        /// The nearest-target search runs at most five times per second instead of every frame.
        /// </summary>
        private const float FindEquipmentTargetRate = 0.2f; // seconds
        private const float CheckFirstEquipmentSwapRate = 1f;

        private const float SuggestMoveAfterSeconds = 8f; // seconds
        private const float SaveMoveAfterUnits = 4f; // meters

        private const float SuggestLookAfterSeconds = 8f; // seconds
        private const float SaveLookAfterDegrees = 80f; // degrees

        /// <summary>
        /// The sprint timer starts at minus this value, so the first sprint hint needs 10 + 3 = 13
        /// seconds of qualifying movement.
        /// </summary>
        private const float SuggestSprintDelayBuffer = 10f;
        private const float SuggestSprintAfterSeconds = 3f; // seconds
        private const float SaveSprintAfterUnits = 4f; // meters
        
        /// <summary>
        /// Requires the game context to allow overlays and no overlay to be open already.
        /// </summary>
        private static bool CanOpenOverlay => GameContext.CanOpenOverlay && !ObraNex.ENA4.UI.GameOverlays.OverlayActive;

        [SerializeField, Required]
        private PlayerCore playerCore;

        [SerializeField, Tooltip("When true suggest basic movement and look tutorials if the player doesnt use them for some amount of time.")]
        private bool suggestBasicInputs;

        // Open Inventory
        private float canOpenInventoryTimer;
        private bool suggestOpenInventoryValue;
        
        // Inputs
        private float totalDistanceMoved;
        /// <summary>
        /// Counts up while the move hint's condition holds and back down toward zero while it does
        /// not.
        /// </summary>
        private float shouldMoveTimer;
        private bool suggestMoveValue;
        /// <summary>
        /// Makes sure HasMoveKey is written only once during this component's lifetime.
        /// </summary>
        private bool hasSetMoveValue;

        private float totalDistanceSprint;
        private bool suggestSprintValue;
        private bool hasSetSprintValue;
        /// <summary>
        /// Once the timer has risen above zero, a false condition decays it only to Mathf.Min(0,
        /// timer), which is zero, so the buffer is never restored and later sprint hints need only
        /// 3 seconds.
        /// </summary>
        private float shouldSprintTimer = -SuggestSprintDelayBuffer;

        /// <summary>
        /// The Viewer rotation from the previous frame, used to measure how far the player turned.
        /// </summary>
        private float lastRotation;
        private float totalDegreesLooked;
        private float shouldLookTimer;
        private bool suggestLookValue;
        private bool hasSetLookValue;

        // Equipment Switch
        private bool shouldFirstEquipmentSwap;

        private float firstEquipmentSwapTimer;
        private float findEquipmentTargetTimer;
        
        /// <summary>
        /// The nearest equipment target, or null when none is found.
        /// </summary>
        [CanBeNull]
        private IEquipmentTarget equipmentTarget;

        private float shouldUseEquipmentRadialTimer;
        private bool suggestUseEquipmentRadialValue;

        #region MonoBehaviour Methods
        private void Start()
        {
            // Open Inventory Setup
            bool inventoryAutoCanBeOpened = SaveFile.CurrentSave.GetValue(DataType.InputGuide, HasOpenedInventoryKey, false);
            // Forced, so the save key is written even if it matches the field's default.
            SetSuggestOpenInventoryValue(inventoryAutoCanBeOpened, true);
            // A saved "opened" flag starts the timer full, so the hint shows on the first frame
            // the inventory can be opened. Otherwise the inventory must be openable for 15 seconds
            // first.
            canOpenInventoryTimer = inventoryAutoCanBeOpened ? SuggestOpenInventoryAfterSeconds : 0f;

            // Has equipped something from equip menu
            InputGuide.SetSaveKey(HasUsedEquipmentRadialKey, false);
            
            // Player Moved Setup
            InputGuide.SetSaveKey(SuggestMoveKey, false);

            // Player Rotated Camera Setup
            InputGuide.SetSaveKey(SuggestLookKey, false);
            // Seeds the look delta, so the first Update does not count the initial rotation as
            // turning.
            lastRotation = playerCore.Viewer.PlayerRotation;
        }

        private void OnEnable()
        {
            // Both events are static; the matching unsubscribes in OnDisable stop a disabled
            // component from receiving callbacks.
            ObraNex.ENA4.UI.InventoryOverlay.InventoryOpened += InventoryOverlayOnInventoryOpened;
            ObraNex.ENA4.UI.EquipmentSelectOverlay.SwitchedEquipment += EquipmentSelectOverlayOnSwitchedEquipment;
        }

        private void OnDisable()
        {
            ObraNex.ENA4.UI.InventoryOverlay.InventoryOpened -= InventoryOverlayOnInventoryOpened;
            ObraNex.ENA4.UI.EquipmentSelectOverlay.SwitchedEquipment -= EquipmentSelectOverlayOnSwitchedEquipment;
        }

        /// <summary>
        /// Static because it only writes a save key and touches no instance state.
        /// </summary>
        private static void InventoryOverlayOnInventoryOpened()
        {
            InputGuide.SetSaveKey(HasOpenedInventoryKey, true);
        }

        private void EquipmentSelectOverlayOnSwitchedEquipment(string previousEquipmentKey, string newEquipmentKey)
        {
            // Make sure to stop it after first swap attempt
            shouldFirstEquipmentSwap = false;
            // Once the player has switched equipment by any means they know how to swap, so save that they used it ever.
            InputGuide.SetSaveKey(HasUsedEquipmentRadialEverKey, true);
            // Once the player has switched with the target set the save key to hide or show immediately
            if (equipmentTarget != null && equipmentTarget.RelatedEquipmentKey.Equals(newEquipmentKey, System.StringComparison.OrdinalIgnoreCase))
            {
                InputGuide.SetSaveKey(HasUsedEquipmentRadialKey, true);
            }
        }

        private void Update()
        {
            // The basic inputs are only suggested if suggestBasicInputs is true
            if (suggestBasicInputs)
            {
                // Player Moving
                float moveAmount = playerCore.Mover.VelocityInputSpace.magnitude;
                // Distance comes from input-space speed times frame time. At 5 m/s the 4 m
                // threshold is crossed after 0.8 s of movement.
                float thisFramesDistance = moveAmount * Time.deltaTime;
                totalDistanceMoved += thisFramesDistance; // count up when the player moves

                // Important! We want to use the player controls here and the game context because this should not appear in cutscenes or wallpaper mode, etc
                bool hasBeenLongEnough = totalDistanceMoved > SaveMoveAfterUnits;
                bool shouldShow = !hasBeenLongEnough && GameContext.CanControlPlayer;
                // The timer moves by one per second toward 8 while the hint is allowed and toward
                // 0 otherwise. Example: 5 s allowed, then 2 s blocked, leaves 3 s, so 5 more
                // seconds are needed.
                shouldMoveTimer = Mathf.MoveTowards(shouldMoveTimer, shouldShow ? SuggestMoveAfterSeconds : 0f, Time.deltaTime);
                SetSuggestMoveValue(shouldMoveTimer >= SuggestMoveAfterSeconds && shouldShow);
                
                if (hasBeenLongEnough && !hasSetMoveValue)
                {
                    InputGuide.SetSaveKey(HasMoveKey, true);
                    hasSetMoveValue = true;
                }

                // Player Look
                float rotation = playerCore.Viewer.PlayerRotation;
                // DeltaAngle takes the shortest way around the circle, so turning from 359 to 1
                // counts as 2 degrees.
                float amountRotated = Mathf.Abs(Mathf.DeltaAngle(rotation, lastRotation));
                // Each frame adds at most SuggestSprintDelayBuffer (10) degrees, so reaching 80
                // takes at least eight frames of turning.
                totalDegreesLooked += Mathf.Clamp(amountRotated, 0f, SuggestSprintDelayBuffer); // count up angle change
                lastRotation = playerCore.Viewer.PlayerRotation;
                
                hasBeenLongEnough = totalDegreesLooked > SaveLookAfterDegrees;
                // The look hint is held back whenever the move hint's condition holds.
                bool shouldShowLook = !hasBeenLongEnough && !shouldShow && GameContext.CanControlPlayer;
                shouldLookTimer = Mathf.MoveTowards(shouldLookTimer, shouldShowLook ? SuggestLookAfterSeconds : 0f, Time.deltaTime);
                SetSuggestLookValue(shouldLookTimer >= SuggestLookAfterSeconds && shouldShowLook);
                
                if (hasBeenLongEnough && !hasSetLookValue)
                {
                    InputGuide.SetSaveKey(HasLookKey, true);
                    hasSetLookValue = true;
                }
                
                // Player Sprint
                totalDistanceSprint += playerCore.Mover.Sprinting ? thisFramesDistance : 0f; // count up when the player moves
                
                hasBeenLongEnough = totalDistanceSprint > SaveSprintAfterUnits;
                // Needs movement faster than 1 without sprinting, and neither the move hint nor
                // the look hint may qualify.
                bool shouldShowSprint = !hasBeenLongEnough && !shouldShow && !shouldShowLook && !playerCore.Mover.Sprinting && moveAmount > 1.0f;
                shouldSprintTimer = Mathf.MoveTowards(shouldSprintTimer, shouldShowSprint ? SuggestSprintAfterSeconds : Mathf.Min(0f, shouldSprintTimer), Time.deltaTime);
                SetSuggestSprintValue(shouldSprintTimer >= SuggestSprintAfterSeconds && shouldShowSprint);
                
                if (hasBeenLongEnough && !hasSetSprintValue)
                {
                    InputGuide.SetSaveKey(HasSprintKey, true);
                    hasSetSprintValue = true;
                }
            }

            // Inventory
            // Is the player able to open the inventory? if so incrememnt was_able_to_open until we time out
            // Is the player opening the inventory for the first time? if so hide from inventory guides on startup.
            bool canOpenInventory = CanOpenOverlay && ObraNex.ENA4.UI.GameOverlays.GetCanOpenInventory() && !ObraNex.ENA4.UI.HUD.Dialogue.HUDDialogue.Instance.CancelState.canCancel;
            // The same ramp as the move hint, but with a 15-second threshold.
            canOpenInventoryTimer = Mathf.MoveTowards(canOpenInventoryTimer, canOpenInventory ? SuggestOpenInventoryAfterSeconds : 0f, Time.deltaTime);
            SetSuggestOpenInventoryValue(canOpenInventoryTimer >= SuggestOpenInventoryAfterSeconds && canOpenInventory);

            // Equipment
            UpdateEquipmentTarget();
            UpdateEquipmentFirstSwap();
            // With no target nearby this stays false, and only the first-swap flag can trigger the
            // radial hint.
            bool shouldSwitchEquipments = equipmentTarget != null && EquipmentTargets.PlayerShouldSwitch(equipmentTarget, playerCore.Equipment);

            // The radial hint qualifies when a nearby target calls for different equipment or when
            // the player has never switched equipment.
            bool canOpenEquipmentOverlay = CanOpenOverlay && (shouldSwitchEquipments || shouldFirstEquipmentSwap);
            float timeEquipmentRadialActive = canOpenEquipmentOverlay ? SuggestUseEquipmentRadialAfterSeconds : 0f;;
            shouldUseEquipmentRadialTimer = Mathf.MoveTowards(shouldUseEquipmentRadialTimer, timeEquipmentRadialActive, Time.deltaTime);
            SetSuggestUseEquipmentRadialValue(shouldUseEquipmentRadialTimer >= SuggestUseEquipmentRadialAfterSeconds && canOpenEquipmentOverlay);

            void UpdateEquipmentTarget()
            {
                findEquipmentTargetTimer += Time.deltaTime;
                if (findEquipmentTargetTimer >= FindEquipmentTargetRate)
                {
                    // The modulo keeps the leftover time; for example, 0.21 becomes 0.01 rather
                    // than 0.
                    findEquipmentTargetTimer %= FindEquipmentTargetRate;

                    // Can set equipmentTarget back to null when no target is found.
                    equipmentTarget = EquipmentTargets.GetNearestTarget(playerCore, false);
                }
            }

            void UpdateEquipmentFirstSwap()
            {
                firstEquipmentSwapTimer += Time.deltaTime;
                if (firstEquipmentSwapTimer >= CheckFirstEquipmentSwapRate)
                {
                    firstEquipmentSwapTimer %= CheckFirstEquipmentSwapRate;

                    // Reads the save only once per second rather than every frame.
                    bool hasEverUsed = SaveFile.CurrentSave.GetValue(DataType.InputGuide, HasUsedEquipmentRadialEverKey, false);
                    shouldFirstEquipmentSwap = !hasEverUsed && CanOpenOverlay && ObraNex.ENA4.UI.GameOverlays.GetCanOpenEquipmentMenu();
                }
            }
        }
        #endregion

        #region Setters
        /// <summary>
        /// Each setter writes its save key only when the value changes, so steady states cause no
        /// repeated writes; forced bypasses that check.
        /// </summary>
        private void SetSuggestOpenInventoryValue(bool value, bool forced = false)
        {
            if (!forced && suggestOpenInventoryValue == value)
            {
                return;
            }

            suggestOpenInventoryValue = value;
            InputGuide.SetSaveKey(SuggestOpenInventoryKey, value);
        }

        private void SetSuggestUseEquipmentRadialValue(bool value, bool forced = false)
        {
            if (!forced && suggestUseEquipmentRadialValue == value)
            {
                return;
            }

            suggestUseEquipmentRadialValue = value;
            InputGuide.SetSaveKey(SuggestUseEquipmentRadialKey, value);
        }

        private void SetSuggestMoveValue(bool value, bool forced = false)
        {
            if (!forced && suggestMoveValue == value)
            {
                return;
            }

            suggestMoveValue = value;
            InputGuide.SetSaveKey(SuggestMoveKey, value);
        }
        
        private void SetSuggestLookValue(bool value, bool forced = false)
        {
            if (!forced && suggestLookValue == value)
            {
                return;
            }

            suggestLookValue = value;
            InputGuide.SetSaveKey(SuggestLookKey, value);
        }

        private void SetSuggestSprintValue(bool value, bool forced = false)
        {
            if (!forced && suggestSprintValue == value)
            {
                return;
            }

            suggestSprintValue = value;
            InputGuide.SetSaveKey(SuggestSprintKey, value);
        }
        #endregion
    }
}
