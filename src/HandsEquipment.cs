/*
 * Drives the first-person hands. On each sprint start it may play a rare run-start animation,
 * rolled at most once per roll interval and only when both arms are present. Pressing the focus
 * action turns the viewer's focus mode on, and releasing it or losing control turns it off.
 * setFocusMode records whether this component turned focus mode on, so it only undoes its own
 * change. The random generator is static and shared by all instances, created once and seeded from
 * the play-session seed.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using Random = System.Random;

namespace ObraNex.ENA4
{
    public class HandsEquipment : MonoBehaviour
    {
        [SerializeField, Required]
        private Animator handsAnimator;
        [SerializeField, AnimatorParam(nameof(handsAnimator))]
        private int runStartAnimTrigger;

        [BoxGroup("Rare Sprint Animation"), SerializeField, Range(1, 5_000)]
        private int runStartAnimationChance = 100;
        [BoxGroup("Rare Sprint Animation"), SerializeField, Range(0, 60)]
        private float runStartAnimationRollRate = 2;
        
        private const int FocusModeActionId = 32;
        
        /// <summary>
        /// Example: a chance of 100 gives probability 0.01, and a chance of 1 gives 1.
        /// </summary>
        private float RunStartProbability => Mathf.Clamp01(1 / (float)runStartAnimationChance);
        
        private PlayerCore playerCore;
        private Rewired.Player player;
        private bool setFocusMode;
        /// <summary>
        /// Starting at float.MinValue makes the gap huge, so the first sprint always passes the
        /// rate check.
        /// </summary>
        private float lastRunStartRollTime = float.MinValue;

        /// <summary>
        /// Shared by all instances and created by the first Awake. A given session seed therefore
        /// yields the same roll sequence.
        /// </summary>
        private static Random runStartChanceGenerator;
        
        private void Awake()
        {
            // Requires a PlayerCore on the root object. Awake sets it before OnEnable subscribes
            // to its mover.
            playerCore = transform.root.GetComponent<PlayerCore>();
            player = Rewired.ReInput.players.GetPlayer(0);
            
            if (runStartChanceGenerator == null)
            {
                runStartChanceGenerator = new Random(SaveRandomizer.GetRandomSeed(SaveRandomizerHashes.PlaySessionHash, "run_start_chance"));
            }
        }

        private void OnEnable()
        {
            // Rebind resets the animator to defaults, and Update(0) applies that at once, so
            // re-enabled hands start clean.
            handsAnimator.Rebind();
            handsAnimator.Update(0);
            
            // Subscribed here and removed in OnDisable, so repeated enable cycles never stack
            // handlers.
            playerCore.Mover.StartSprint += MoverOnStartSprint;
        }

        private void OnDisable()
        {
            // Only undoes focus mode if this component was the one that set it.
            UnsetFocusMode();
            
            playerCore.Mover.StartSprint -= MoverOnStartSprint;
        }

        private void Update()
        {
            if (playerCore.ControlEnabled && player.GetButtonDown(FocusModeActionId))
            {
                SetFocusMode();
            }

            if (setFocusMode)
            {
                // Ends focus on release of the action or on loss of control, even without a
                // release.
                if (!playerCore.ControlEnabled || player.GetButtonUp(FocusModeActionId))
                {
                    UnsetFocusMode();
                }
            }
        }

        private void MoverOnStartSprint()
        {
            // Don't allow running start animation consistently
            if (Mathf.Abs(Time.timeSinceLevelLoad - lastRunStartRollTime) <= runStartAnimationRollRate) return;
            
            // No need to randomize when missing either hands
            var playerRegionObserver = playerCore.BodyRegionObserver;
            // Returning here records no roll time, so no cooldown starts.
            if (!playerRegionObserver.GetHasLeftArm() || !playerRegionObserver.GetHasRightArm()) return;
            
            // Actually roll
            lastRunStartRollTime = Time.timeSinceLevelLoad;
            if (MathExtensions.NextRange(runStartChanceGenerator, 0f, 1f) <= RunStartProbability)
            {
                handsAnimator.SetTrigger(runStartAnimTrigger);
            }
        }
        
        private void SetFocusMode()
        {
            // If focus mode is already on from elsewhere, this component does not claim it and
            // will not turn it off.
            if (!playerCore.Viewer.FocusMode)
            {
                playerCore.Viewer.FocusMode = true;
                setFocusMode = true;
            }
        }
        
        private void UnsetFocusMode()
        {
            if (setFocusMode)
            {
                playerCore.Viewer.FocusMode = false;
                setFocusMode = false;
            }
        }
    }
}
