/*
 * A scene transition driven by per-frame countdowns. In the In stage it counts down the changer's
 * enter duration and commits to the scene at zero. In the Out stage it counts down the exit
 * duration and completes the effect. When a timer's type is Explicit, this class never takes that
 * step itself. When the new scene loads, it also fires a "Finished Loading" trigger on an attached
 * Animator, if there is one.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObraNex.ENA4
{
    public sealed class SceneAnimatedTransition : SceneTransition
    {
        [SerializeField] private TimerType commitType = TimerType.UseSceneChangerTiming;
        [SerializeField] private TimerType cleanupType = TimerType.UseSceneChangerTiming;
        private float cleanupTimer;
        private float commitTimer;
        private static readonly int FinishedLoadingProperty = Animator.StringToHash("Finished Loading");

        // Update is called once per frame
        private void Update()
        {
            if (Stage == TransitionStage.In && commitType == TimerType.UseSceneChangerTiming)
            {
                // Uses unscaled time, so the countdown runs even with time scale at zero. Each
                // step is capped at 0.05 s, so a 0.2 s hitch subtracts only 0.05. CommitToScene
                // moves the stage to Changing, which stops this branch from repeating.
                commitTimer = Mathf.MoveTowards(commitTimer, 0, Mathf.Min(Time.unscaledDeltaTime, 0.05f));
                if (commitTimer <= 0f) CommitToScene();
            }
            else if (Stage == TransitionStage.Out && cleanupType == TimerType.UseSceneChangerTiming)
            {
                cleanupTimer = Mathf.MoveTowards(cleanupTimer, 0, Mathf.Min(Time.unscaledDeltaTime, 0.05f));
                if (cleanupTimer <= 0f) CompleteEffect();
            }
        }

        public override void Initialize(SceneChanger changer)
        {
            base.Initialize(changer);
            // Both timers are loaded from the changer only here, so they start at full duration
            // for each transition.
            commitTimer = changer.TransitionEnterDuration;
            cleanupTimer = changer.TransitionExitDuration;
        }

        protected override void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
        {
            base.OnLevelFinishedLoading(scene, mode);
            if (TryGetComponent(out Animator animator))
            {
                animator.SetTrigger(FinishedLoadingProperty);
            }
        }

        [PublicAPI]
        private enum TimerType
        {
            Explicit,

            /// <summary>
            /// Use the simulated timings defined on the scene changer to drive
            /// this timer.
            /// </summary>
            UseSceneChangerTiming
        }
    }
}
