/*
 * Stages an incoming call that leads into a dialogue. When the interaction becomes pending, it
 * switches the player to the "empty" equipment, disarms them, applies a 16:9 letterbox and starts
 * a coroutine. The coroutine plays a ring while slowing the player and narrowing the field of
 * view, then holds them in a cutscene restriction and plays the optional screen effect. Execute
 * undoes the disarm, the effect and the letterbox, can clear move and look targets, and starts the
 * dialogue. It then sets hasExecuted, which makes the coroutine leave its loops so its finally
 * block restores the view, the restriction and the slow zone.
 */
using System.Collections;
using JetBrains.Annotations;
using ObraNex.ENA4.Audio;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using LMirman.Utilities;
using UnityEngine;

#nullable enable

namespace ObraNex.ENA4
{
    public class FroggyCallScreenInteraction : ScreenInteraction
    {
        private const float SlowDownSpeedScalar = 0.1f;
        private const float SlowDownFOV = 60;
        private const float SlowDownDuration = 2f;
        private const float AnswerDuration = 3.5f;
        /// <summary>
        /// The ring phase and the answer phase each count down AnswerDuration, 3.5 + 3.5 = 7
        /// seconds of scaled time, which matches this delay and the disarm length.
        /// </summary>
        private const float ExecuteAfterSeconds = 7f;
        private readonly LetterboxFilter.FitParameters fitParameters;
        private readonly string startNode;
        private readonly GameObject? screenEffect;
        private readonly bool clearSubjectOverrides;
        private readonly GlobalSlowZone slowZone = new GlobalSlowZone();
        private bool hasExecuted;

        public FroggyCallScreenInteraction(string startNode, [CanBeNull] GameObject screenEffect,
            bool clearSubjectOverrides = false) : base(ExecuteAfterSeconds, screenEffect == null)
        {
            this.startNode = startNode;
            this.screenEffect = screenEffect;
            this.clearSubjectOverrides = clearSubjectOverrides;
            // The fit is keyed by this instance, so ClearFit(this) in Execute removes exactly this
            // letterbox.
            fitParameters = new LetterboxFilter.FitParameters(16, 9, LetterboxFilter.FitMode.UseEither, Color.black, 0.2f, 0.2f, 
                key: this);
        }

        public override void OnPending()
        {
            if (PlayerCore.Instance)
            {
                PlayerCore.Instance.Equipment.SetActiveEquipmentByKey("empty");
            }
            Disarm();
            StaticCoroutineRunner.StartCoroutineOnInstance(PreEffectAnticipation());
            LetterboxFilter.SetFit(fitParameters);
        }

        public override void Execute()
        {
            UnsetDisarm();
            DestroyEffect();
            LetterboxFilter.ClearFit(this);
            // Targets are cleared only when a player exists and the constructor asked for it; by
            // default they are left in place.
            if (PlayerCore.Instance != null && clearSubjectOverrides)
            {
                PlayerCore.Instance.Mover.ClearMoveTarget();
                PlayerCore.Instance.Viewer.ClearLookTarget();
            }
            HUDDialogue.StartDialogue(startNode);
            // Set last, so the coroutine's loops see it on their next check and exit, skipping any
            // phase that hasn't started.
            hasExecuted = true;
        }

        private void Disarm()
        {
            if (PlayerCore.Instance != null)
            {
                // Keyed by this instance so UnsetDisarm in Execute can lift it before the timed
                // disarm ends.
                PlayerCore.Instance.Equipment.SetDisarm(this, ExecuteAfterSeconds);
            }
        }

        private void UnsetDisarm()
        {
            if (PlayerCore.Instance != null)
            {
                PlayerCore.Instance.Equipment.UnsetDisarm(this);
            }
        }
        private void PlayEffect()
        {
            // Unity's implicit bool check fails for a destroyed object as well as for null.
            if (screenEffect)
            {
                ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffect!).Restart();
            }
        }
        private void DestroyEffect()
        {
            if (screenEffect)
            {
                Object.Destroy(ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffect!).gameObject);
            }
        }

        private IEnumerator PreEffectAnticipation()
        {
            // Covers the case where Execute ran before the coroutine got its first step.
            if (hasExecuted) yield break;
            if (PlayerCore.Instance == null) yield break;

            // The viewer is fetched before the try, so the finally block can clear its override
            // without looking up the player again.
            var viewer = PlayerCore.Instance.Viewer;

            try
            {
                var zone = slowZone.GetSlowZone();
                zone.SetPreventionValues(true, true, false);
                AudioEvent.PlayOneShotIfDefined("event:/UI/Overlays/Froggy_Calls/FroggyCall_Ring");

                var timer = AnswerDuration;
                var maxWalkSpeed = PlayerCore.Instance.Config.WalkSpeed;
                var minWalkSpeed = maxWalkSpeed * SlowDownSpeedScalar;
                var maxSprintSpeed = PlayerCore.Instance.Config.SprintSpeed;
                var minSprintSpeed = maxSprintSpeed * SlowDownSpeedScalar;
                while (timer > 0f && !hasExecuted)
                {
                    timer = Mathf.MoveTowards(timer, 0f, Time.deltaTime);
                    // Speed and field of view stay at full while the timer is above
                    // SlowDownDuration, then ease down over its last 2 seconds. For example, timer
                    // 1 gives time 0.5, so walk speed is Lerp(0.1w, w, 0.5) = 0.55w.
                    var time = Mathf.Clamp01(timer / SlowDownDuration);
                    zone.SetSpeedValues(Mathf.Lerp(minWalkSpeed, maxWalkSpeed, time),
                        Mathf.Lerp(minSprintSpeed, maxSprintSpeed, time));
                    viewer.SetFOVOverride(Mathf.Lerp(SlowDownFOV, Preferences.Current.player.fieldOfView, time));
                    yield return null;
                }

                // If the call was answered during the ring, the answer phase is skipped, but the
                // finally block still runs.
                if (hasExecuted) yield break;

                // Holds the fully slowed state and adds the cutscene restriction for the answer
                // phase.
                viewer.SetFOVOverride(SlowDownFOV);
                GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
                zone.SetSpeedValues(minWalkSpeed, minSprintSpeed);
                PlayEffect();
                timer = AnswerDuration;
                // If Execute never runs, this second 3.5-second wait simply ends and the finally
                // block releases everything anyway.
                while (timer > 0f && !hasExecuted)
                {
                    timer = Mathf.MoveTowards(timer, 0f, Time.deltaTime);
                    yield return null;
                }
            }
            finally
            {
                // Runs whenever the try is left, including the early yield break after Execute and
                // the normal end of both phases.
                viewer.ClearFOVOverride();
                GameContext.RemoveRestriction(this);
                slowZone.DestroySlowZone();
            }
        }
    }
}
