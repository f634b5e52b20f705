/*
 * Base component for objects the player activates with an input key. A caller forwards input
 * through KeyDown, KeyHeld and KeyUp. Each of these runs a virtual hook for subclasses, then plays
 * interact audio and triggers if IsReady is true and the configured TriggerCondition matches.
 * Triggering goes through NotifyOnTrigger, which counts the trigger, resets input state, starts
 * the cooldown and raises both callbacks before the subclass's OnTrigger runs. Update counts the
 * cooldown down each frame. An InteractableConfig bundle can overwrite the mechanics settings.
 */
using System;
using JetBrains.Annotations;
using FMODUnity;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using ObraNex.ENA4.UI;

namespace ObraNex.ENA4
{
    /// <summary>
    /// [HIGH-LEVEL SERVICE/UTILITY COMPONENT]: Baseline class for 'things the player can press or interact with'
    /// in a building block manner. e.g. A door or a coin pickup.
    /// </summary>
    [AddComponentMenu("ENA/Interactable"), PublicAPI]
    public class Interactable : MonoBehaviour
    {
        // General
        [Header("Interactable Mechanics")]

        [Tooltip("How the interactable is triggered")]
        [SerializeField] protected TriggerCondition condition = TriggerCondition.OnKeyDown;

        /// <summary>
        /// Shown only for OnKeyHeld; KeyHeld compares the accumulated inputTime against this value.
        /// </summary>
        [ShowIf(nameof(UsesHeld)), Tooltip("How long the input needs to be held to take effect"), Range(0f, 10f)]
        [SerializeField] protected float timeRequired = 0.2f;

        [ShowIf(nameof(UsesHeld)), Tooltip("Should the holding progress reset when released?")]
        [SerializeField] protected bool resetOnRelease = true;

        /// <summary>
        /// Read by IsInRange, which compares a caller-supplied distance against it, and drawn as
        /// the gizmo radius.
        /// </summary>
        [Tooltip("If the player is further than this distance, they can't interact."), Range(0f, 10f)]
        [SerializeField] protected float interactionRange = 4f;

        /// <summary>
        /// Seconds copied into cooldown on each trigger; IsReady stays false until Update drains it
        /// to zero.
        /// </summary>
        [Tooltip("How long after interaction can this be activated again?"), Range(0f, 10f)]
        [SerializeField] protected float interactionCooldown = 1f;

        [Tooltip("Fired when the behavior is triggered.")]
        [SerializeField] protected UnityEvent onTrigger;

        // Overrides
        [Header("Interactable Audio/Visuals")]

        [Tooltip("Override the icon on the hud for this interactable. Leaving this empty will use the default asset (the pointer).")]
        [SerializeField] protected InteractableHoverAsset customHoverAsset;

        // State variables
        protected float inputTime;
        /// <summary>
        /// Remaining seconds before IsReady can be true; Update counts it down to zero and no
        /// lower.
        /// </summary>
        protected float cooldown;
        protected bool interactEnabled = true;

        // Hard references
        protected Player player;

        /// <summary>
        /// Fetched in Awake; null when the object has no Rigidbody.
        /// </summary>
        [CanBeNull] protected Rigidbody rigidbodyComponent;
        [CanBeNull] protected Collider firstCollider;
        protected Collider[] colliders;

        protected MeshCollider meshCollider;
        /// <summary>
        /// When set, this sound replaces interactEventRef in TriggerBehaviorWithInteract.
        /// </summary>
        [SerializeField]
        protected EventReference interactEventRefOverride;
        /// <summary>
        /// Fallback interact sound; a subclass can assign it before calling base.Awake.
        /// </summary>
        protected string interactEventRef;

        #region Events

        /// <summary>
        /// Starts with an empty delegate, so Triggered() can be called without a null check even
        /// with no subscribers.
        /// </summary>
        public event Action Triggered = () => { };

        #endregion
        #region Properties

        /// <summary>
        /// Incremented on every trigger, including TriggerBehavior calls that skip IsReady.
        /// </summary>
        public int TriggerCount { get; private set; }
        /// <summary>
        /// Set by KeyDown; cleared by KeyUp, a trigger or ResetTarget. KeyHeld adds time only while
        /// it is true, and OnKeyUp triggers require it.
        /// </summary>
        public bool InputDown { get; private set; }

        private bool UsesHeld => condition == TriggerCondition.OnKeyHeld;
        private float Range => interactionRange;

        /// <summary>
        /// All three must hold. For example, 0.3 s of cooldown left makes it false whatever the
        /// other two are. Subclasses add further conditions.
        /// </summary>
        public virtual bool IsReady => cooldown <= 0 && interactEnabled && GameContext.CanPlayerInteract;

        public bool UseHoverAsset => customHoverAsset != null;
        public InteractableHoverAsset CustomHoverAsset { get => customHoverAsset; set => customHoverAsset = value; }

        #endregion
        #region Methods - Implementation

        protected virtual void OnTrigger()
        {
        }

        protected virtual void OnKeyDown()
        {
        }

        protected virtual void OnKeyUp()
        {
        }

        protected virtual void OnKeyHeld(float delta)
        {
        }

        #endregion

        protected virtual void Awake()
        {
            rigidbodyComponent = GetComponent<Rigidbody>();
            colliders = GetComponents<Collider>();
            meshCollider = GetComponent<MeshCollider>();

            // firstCollider stays null when the object has no colliders.
            if (colliders.Length > 0)
                firstCollider = colliders[0];
        }

        protected virtual void Start()
        {
            // Looks up input player 0 once, at Start.
            player = ReInput.players.GetPlayer(0);
        }

        protected virtual void Update()
        {
            // MoveTowards steps by at most deltaTime and stops at 0, so a 1 s cooldown reaches 0
            // after one second of frames.
            cooldown = Mathf.MoveTowards(cooldown, 0, Time.deltaTime);
        }

        protected virtual void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(transform.position, interactionRange);
        }

        public void TriggerBehaviorWithInteract()
        {
            // An override event reference wins; otherwise the string path is played.
            if(!interactEventRefOverride.IsNull)
            {
                PlayerInteractor.PlayInteractAudio(interactEventRefOverride);
            }
            else
            {
                PlayerInteractor.PlayInteractAudio(interactEventRef);
            }
            TriggerBehavior();
        }

        /// <summary>
        /// Skips IsReady and the trigger condition. This is the entry point for Explicit triggering
        /// and for subclasses that trigger from elsewhere.
        /// </summary>
        public void TriggerBehavior()
        {
            // Notifying first means Triggered and onTrigger listeners run before OnTrigger and
            // already see the reset cooldown and input state.
            NotifyOnTrigger();
            OnTrigger();
        }

        protected void NotifyOnTrigger()
        {
            TriggerCount++;
            inputTime = 0;
            // Plain assignment, so this replaces any longer cooldown set through SetCooldown.
            cooldown = interactionCooldown;
            InputDown = false;

            Triggered();
            onTrigger.Invoke();
        }

        public void KeyDown()
        {
            InputDown = true;
            // The hook runs before the ready check, so subclasses see every press even during
            // cooldown.
            OnKeyDown();

            if (IsReady && condition == TriggerCondition.OnKeyDown)
            {
                TriggerBehaviorWithInteract();
            }
        }

        public void KeyUp()
        {
            OnKeyUp();

            // Requires InputDown, so a release without a matching press on this object does not
            // trigger.
            if (IsReady && condition == TriggerCondition.OnKeyUp && InputDown)
            {
                TriggerBehaviorWithInteract();
            }

            // Cleared only after the check above, which needs to see the press.
            InputDown = false;

            // With resetOnRelease false, held progress survives a release, and the next press
            // resumes from it.
            if (resetOnRelease)
            {
                inputTime = 0;
            }
        }

        public void KeyHeld(float delta)
        {
            OnKeyHeld(delta);

            if (InputDown)
            {
                inputTime += delta;

                // Example: with timeRequired 0.2 and 0.1 s frames, this triggers on the second
                // call. NotifyOnTrigger then clears InputDown, so continuing to hold adds no more
                // time.
                if (IsReady && condition == TriggerCondition.OnKeyHeld && inputTime >= timeRequired)
                {
                    TriggerBehaviorWithInteract();
                }
            }
        }

        public void SetCooldown()
        {
            SetCooldown(interactionCooldown);
        }

        #region API

        public void SetCooldown(float value)
        {
            // Only ever lengthens the cooldown: Max keeps a larger remaining value. RemoveCooldown
            // is the way to clear it.
            cooldown = Mathf.Max(cooldown, value);
        }

        public void RemoveCooldown()
        {
            cooldown = 0;
        }

        public void SetInteractEnabled(bool value)
        {
            interactEnabled = value;
        }

        public void ResetTarget()
        {
            InputDown = false;
            inputTime = 0;
        }

        public bool IsInRange(float rayDistance)
        {
            // Abs compares by magnitude, and a distance exactly equal to the range still counts as
            // in range.
            return Mathf.Abs(rayDistance) <= Range;
        }

        /// <returns>A <see cref="float"/> representing how much time the input has been held for.</returns>
        public float GetHeldProgress()
        {
            // Returns 0 for other conditions or a non-positive timeRequired, which avoids dividing
            // by zero; otherwise 0.1 held of 0.2 gives 0.5.
            if (condition != TriggerCondition.OnKeyHeld || !(timeRequired > 0))
                return 0;

            return Mathf.Clamp01(inputTime / timeRequired);
        }

        public void LoadInteractableConfig(InteractableConfig config)
        {
            // Replaces all six settings but leaves the current cooldown, input time and enabled
            // state as they are.
            condition = config.Condition;
            timeRequired = config.TimeRequired;
            resetOnRelease = config.ResetOnRelease;
            interactionRange = config.InteractionRange;
            interactionCooldown = config.InteractionCooldown;
            customHoverAsset = config.CustomHoverAsset;
        }

        #endregion
        #region Internal Data Structures/Types

        /// <summary>
        /// How the input requirement is treated.
        /// </summary>
        public enum TriggerCondition
        {
            /// <summary>
            /// Triggers in KeyDown on the press itself.
            /// </summary>
            OnKeyDown,
            /// <summary>
            /// Triggers in KeyUp, and only after a press reached this object.
            /// </summary>
            OnKeyUp,

            /// <summary>
            /// The trigger condition is met when the input is held for a specific amount of time.
            /// </summary>
            OnKeyHeld,

            /// <summary>
            /// Behavior is called implicitly, or elsewhere. Used by a few interactables to manage calls via keys in other areas.
            /// </summary>
            Explicit
        }

        /// <summary>
        /// Vessel for an <see cref="Interactable"/> containing settings.
        /// </summary>
        [System.Serializable]
        public class InteractableConfig
        {
            /// <summary>
            /// How the interactable is triggered
            /// </summary>
            public TriggerCondition Condition => condition;
            /// <summary>
            /// How long the input needs to be held to take effect
            /// </summary>
            public float TimeRequired => timeRequired;
            /// <summary>
            /// Should the holding progress reset when released?
            /// </summary>
            public bool ResetOnRelease => resetOnRelease;
            /// <summary>
            /// If the player is further than this distance, they can't interact.
            /// </summary>
            public float InteractionRange => interactionRange;
            /// <summary>
            /// How long after interaction can this be activated again?
            /// </summary>
            public float InteractionCooldown => interactionCooldown;
            /// <summary>
            /// Override the icon on the hud for this interactable. Leaving this empty will use the default asset (the pointer).
            /// </summary>
            public InteractableHoverAsset CustomHoverAsset => customHoverAsset;

            // For display purposes
            private bool UsesHeld => condition == TriggerCondition.OnKeyHeld;

            /// <summary>
            /// Serialized copy of the outer mechanics fields with the same defaults, exposed
            /// read-only through the properties above.
            /// </summary>
            [Header("Interactable Mechanics")]

            [Tooltip("How the interactable is triggered")]
            [SerializeField] private TriggerCondition condition = TriggerCondition.OnKeyDown;

            [ShowIf(nameof(UsesHeld)), Tooltip("How long the input needs to be held to take effect"), Range(0f, 10f)]
            [SerializeField] private float timeRequired = 0.2f;

            [ShowIf(nameof(UsesHeld)), Tooltip("Should the holding progress reset when released?")]
            [SerializeField] private bool resetOnRelease = true;

            [Tooltip("If the player is further than this distance, they can't interact."), Range(0f, 10f)]
            [SerializeField] private float interactionRange = 4f;

            [Tooltip("How long after interaction can this be activated again?"), Range(0f, 10f)]
            [SerializeField] private float interactionCooldown = 1f;

            [Header("Interactable Audio/Visuals")]

            [Tooltip("Override the icon on the hud for this interactable. Leaving this empty will use the default asset (the pointer).")]
            [SerializeField] protected InteractableHoverAsset customHoverAsset;
        }

        #endregion
    }
}
