/*
 * Fades a full-screen image to the changer's fade colour and back. Initialize builds a transparent
 * and an opaque copy of that colour and starts a single coroutine. The coroutine fades in, holds,
 * commits to the scene, waits for the new scene's Out stage, holds again, fades out and completes
 * the effect. It raises hold events between these phases.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public sealed class SceneFadeTransition : SceneTransition
    {
        [SerializeField] private Image fillImage;
        private Color fadeEmpty;
        private Color fadeFull;

        /// <summary>
        /// In real-time mode, unscaled time is capped at Time.maximumDeltaTime, so the fade runs
        /// while time is paused but can't jump far after a long frame.
        /// </summary>
        private float DeltaTime => sceneChanger.FadeUsesRealtime
            ? Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime)
            : Time.deltaTime;

        public override void Initialize(SceneChanger changer)
        {
            base.Initialize(changer);
            fadeEmpty = changer.FadeColor;
            fadeEmpty.a = 0f;
            fadeFull = changer.FadeColor;
            fadeFull.a = 1f;
            fillImage.color = fadeEmpty;
            StartCoroutine(RunTransition());
        }

        private IEnumerator RunTransition()
        {
            if (Stage != TransitionStage.In)
                yield return new WaitUntil(() => Stage == TransitionStage.In);

            var timer = 0f;
            var duration = sceneChanger.TransitionEnterDuration;
            while (timer < duration)
            {
                timer += DeltaTime;
                fillImage.color = Color.Lerp(fadeEmpty, fadeFull, timer / duration);
                yield return null;
            }

            SceneChanger.InvokeSceneChangeEvent(new SceneChanger.SceneChangeEventArgs(
                SceneChanger.SceneChangeContext.TransitionInHold, sceneChanger));

            // Carries the fade's overshoot into the hold. If the fade ended at timer 1.03 with a
            // duration of 1, the hold starts at 0.03.
            timer -= duration;
            duration = sceneChanger.FadeEnterHoldDuration;
            while (timer < duration)
            {
                timer += DeltaTime;
                fillImage.color = fadeFull;
                yield return null;
            }

            CommitToScene();

            // Complete also releases the wait, so the coroutine doesn't hang if the stage skipped
            // past Out.
            yield return new WaitUntil(() => Stage == TransitionStage.Out || Stage == TransitionStage.Complete);

            duration = sceneChanger.FadeExitHoldDuration;
            timer = duration;
            while (timer > 0f)
            {
                timer -= DeltaTime;
                fillImage.color = fadeFull;
                yield return null;
            }

            SceneChanger.InvokeSceneChangeEvent(new SceneChanger.SceneChangeEventArgs(
                SceneChanger.SceneChangeContext.TransitionOutHoldEnd, sceneChanger));

            duration = sceneChanger.TransitionExitDuration;
            // The timer is zero or slightly negative here, so adding the exit duration carries the
            // hold's overshoot into the fade-out. The fade-out lerps from full back toward empty
            // as the timer falls.
            timer += duration;
            while (timer > 0f)
            {
                timer -= DeltaTime;
                fillImage.color = Color.Lerp(fadeEmpty, fadeFull, timer / duration);
                yield return null;
            }

            CompleteEffect();
        }
    }
}
