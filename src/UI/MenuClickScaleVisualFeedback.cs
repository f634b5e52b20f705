/*
 * Makes a UI element react to left mouse presses from player 0's mouse. Each frame the scale
 * element eases back toward the scale it had at Awake. A press inside clickRectTransform plays an
 * FMOD event and bumps the scale up by scaleFactor. A press can instead become a rarer trigger,
 * gated by a random roll and a cooldown, which plays triggerEventRef when one is set and fires an
 * Animator trigger. When PokeEventIndex is set to zero or more, each played event receives it as a
 * parameter.
 */
using System;
using FMODUnity;
using NaughtyAttributes;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public class MenuClickScaleVisualFeedback : MonoBehaviour
    {
        [BoxGroup("References")]
        [SerializeField, Required]
        private RectTransform clickRectTransform;

        [BoxGroup("References")]
        [SerializeField, Required]
        private RectTransform scaleRectTransform;

        [BoxGroup("References")]
        [SerializeField, Tooltip("Will only play feedback if this component is active. Can be null, if null will not perform check.")]
        private MonoBehaviour checkActiveComponent;

        [BoxGroup("Click Feedback")]
        [SerializeField]
        private EventReference clickEventRef;
        
        [BoxGroup("Click Feedback")]
        [SerializeField, Min(1)]
        private float decayFactor = 16f;
        [BoxGroup("Click Feedback")]
        [SerializeField, Range(0f, 2f)]
        private float scaleFactor = 1.1f;

        [BoxGroup("Animation Trigger")]
        [SerializeField]
        private Animator animator;
        [BoxGroup("Animation Trigger")]
        [SerializeField, AnimatorParam("animator")]
        private int triggerAnimId;
        [BoxGroup("Animation Trigger")]
        [SerializeField]
        private EventReference triggerEventRef;
        [BoxGroup("Animation Trigger")]
        [SerializeField, Min(0f)]
        private float triggerAnimCooldown = 1f;
        [BoxGroup("Animation Trigger")]
        [SerializeField, Range(0f, 1f)]
        private float triggerAnimChance = 0.1f;

        private float nextTriggerTime;
        
        public int PokeEventIndex { get; set; } = -1;

        /// <summary>
        /// Captured once in Awake, and both the bump and the easing work from it, so any scale that
        /// other code sets on scaleRectTransform gets pulled back to this value.
        /// </summary>
        private Vector3 baseScale;

        private Player player;

        private void Awake()
        {
            player = ReInput.players.GetPlayer(0);
            baseScale = scaleRectTransform.localScale;
        }

        private void Update()
        {
            // Easing runs before the mouse check, so a bump still settles when no mouse is
            // connected.
            scaleRectTransform.localScale = MathExtensions.ExponentialDecay(scaleRectTransform.localScale,
                baseScale, decayFactor, Time.deltaTime);

            if (!player.controllers.hasMouse)
            {
                return;
            }

            if (GetPointerDownInRect())
            {
                OnPointerDown();
            }
        }

        private bool GetPointerDownInRect()
        {
            Mouse mouse = player.controllers.Mouse;

            if (!player.controllers.hasMouse || !mouse.GetButtonDown(0))
            {
                return false;
            }

            if (checkActiveComponent != null && !checkActiveComponent.isActiveAndEnabled)
            {
                return false;
            }

            return RectTransformUtility.RectangleContainsScreenPoint(clickRectTransform, mouse.screenPosition);
        }

        private void OnPointerDown()
        {
            // Both the cooldown and the roll must pass. Example: with cooldown 1 and chance 0.1, a
            // trigger at 5 seconds blocks further triggers until 6 seconds; after that each press
            // has about a one-in-ten chance.
            bool doTrigger = Time.timeSinceLevelLoad >= nextTriggerTime && UnityEngine.Random.Range(0f, 1f) <= triggerAnimChance;
            var evt = doTrigger && !triggerEventRef.IsNull ? triggerEventRef : clickEventRef;
            PlayEvent(evt);
            // The bump replaces the current scale rather than adding to it, so rapid presses never
            // grow past baseScale times scaleFactor. With 1.1, a unit scale jumps to 1.1 and
            // Update eases it back.
            scaleRectTransform.localScale = baseScale * scaleFactor;
            if (doTrigger)
            {
                nextTriggerTime = Time.timeSinceLevelLoad + triggerAnimCooldown;
                if (animator != null)
                {
                    animator.SetTrigger(triggerAnimId);
                }
            }
        }

        private void PlayEvent(EventReference eventReference)
        {
            if (eventReference.IsNull)
            {
                return;
            }
            
            var instance = RuntimeManager.CreateInstance(eventReference);
            if (PokeEventIndex >= 0)
            {
                instance.setParameterByName("EmojiType", PokeEventIndex);
            }
            instance.start();
            // Releasing right after start lets FMOD free the instance once it stops playing, so no
            // handle has to be kept.
            instance.release();
        }
    }
}
