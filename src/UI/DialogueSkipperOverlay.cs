/*
 * Pauses time and audio while open and lets the player skip whatever GetSkipCandidate reports.
 * With the Немедленно sensitivity, one press of the skip action requests a skip. With the other
 * sensitivities, holding the action fills a progress image at a preference-dependent rate, and
 * reaching 0.99 requests the skip. RequestSkip closes the overlay first, which unpauses, then
 * dispatches on a freshly read candidate. A static open timestamp blocks both closing and
 * reopening within half a second of an open.
 */
using LMirman.Utilities;
using LMirman.Utilities.UI;
using ObraNex.ENA4.Audio;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI.HUD.Dialogue;
using NaughtyAttributes;
using Rewired;
using ActionID = RewiredConsts.ActionID;
using Febucci.UI;
using Febucci.UI.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [DefaultExecutionOrder(10)]
    public partial class DialogueSkipperOverlay : OverlayInterface
    {
        private const string DefaultSkipText = "Skip";
        private const string DefaultCantSkipText = "Unskippable";
        
        [SerializeField, Required] private GameObject skipElement;
        [SerializeField, Required] private TMP_Text skipTextMesh;
        [SerializeField, Required] private Image progressImage;

        public enum SkipSensitivity
        {
            Немедленно, Быстро, Стандарт
        }

        /// <summary>
        /// Uses unscaled time, which keeps advancing regardless of Time.timeScale; Abs keeps the
        /// result non-negative.
        /// </summary>
        private static float TimeSinceOpen => Mathf.Abs(lastOverlayOpenTime - Time.unscaledTime);

        private enum SkipCandidate
        {
            Unavailable,
            PauseOnly,
            DialogueSkip,
            DialogueCancel,
            TimelineSkip,
        }
        
        private Player player;
        /// <summary>
        /// Static so the static GetCanOpenSkipOverlay can compare against the last open of any
        /// instance.
        /// </summary>
        private static float lastOverlayOpenTime;
        private float skipProgress = 0; // 0-1

        protected override void Awake()
        {
            base.Awake();
            player = ReInput.players.GetPlayer(0);
        }

        private void Update()
        {
            if (!IsOpen)
                return;

            SkipSensitivity sensitivity = Preferences.Current.player.skipSensitivity;
            // Instant mode keeps the bar empty and returns early, so the hold logic below never
            // runs for it.
            if (sensitivity == SkipSensitivity.Немедленно)
            {
                SetSkipProgress(0);
                if (player.GetButtonDown(ActionID.DialogueSkip))
                {
                    if (UIFunctions.IsFocused)
                    {
                        return;
                    }
                    RequestSkip();
                }

                return;
            }

            if (!player.GetButton(ActionID.DialogueSkip))
            {
                SetSkipProgress(0);
                return;
            }

            // At 3 per second the bar fills in about 0.33 s (Быстро); at 1.5 per second, used for
            // Стандарт, it reaches 0.99 after about 0.66 s.
            float speedVal = sensitivity == SkipSensitivity.Быстро ? 3f : 1.5f;
            SetSkipProgress(Mathf.MoveTowards(skipProgress, 1, Time.unscaledDeltaTime * speedVal));
            if (skipProgress >= 0.99f)
            {
                RequestSkip();
            }
        }

        public void RequestSkip()
        {
            if (!GetCanSkipInOverlay())
            {
                return;
            }
            
            // Closing before committing unpauses time and audio before the skip action runs.
            Close();
            CommitSkip();
        }

        public override void Open()
        {
            base.Open();
            SetSkipProgress(0);
            lastOverlayOpenTime = Time.unscaledTime;

            TimeManager.Pause();
            AudioPlayback.PauseAudio();

            // Unavailable and PauseOnly hide the skip element, so the overlay then serves only as
            // a pause screen.
            skipElement.gameObject.SetActive(GetCanSkipInOverlay());
            skipTextMesh.text = GetSkipCandidate().Item2;
        }

        public override bool RequestClose()
        {
            // Requests within 0.5 s of opening are refused, matching the half-second check in
            // GetCanOpenSkipOverlay.
            if (TimeSinceOpen < 0.5f)
                return false;
            Close();
            return true;
        }

        public override void Close()
        {
            base.Close();
            SetSkipProgress(0);
            TimeManager.Unpause();
            AudioPlayback.UnpauseAudio();
        }

        private void SetSkipProgress(float value)
        {
            skipProgress = Mathf.Clamp01(value);
            progressImage.fillAmount = Mathf.Clamp01(skipProgress);
        }
        
        private void OnDestroy()
        {
            // Unpauses on destruction, so removing the overlay while open does not leave time and
            // audio paused.
            TimeManager.Unpause();
            AudioPlayback.UnpauseAudio();
        }

        private static void CommitSkip()
        {
            // The candidate is read again here, after Close, rather than reused from what Open
            // displayed.
            var (skipCandidate, _) = GetSkipCandidate();
            switch (skipCandidate)
            {
                case SkipCandidate.Unavailable:
                // RequestSkip's GetCanSkipInOverlay check normally stops these cases before
                // CommitSkip is reached.
                case SkipCandidate.PauseOnly:
                    break;
                case SkipCandidate.DialogueSkip:
                    HUDDialogue.Instance.SkipCinematic();
                    break;
                case SkipCandidate.DialogueCancel:
                    HUDDialogue.Instance.ProgressAllDialogueLines();
                    break;
                case SkipCandidate.TimelineSkip:
                    TimelineCinematic.CurrentCinematic.NotifySkipRequest();
                    break;
            }
        }

        public static bool GetCanOpenSkipOverlay()
        {
            // Example: opened at 10.0 s unscaled, the overlay cannot reopen until after 10.5 s,
            // even with a skippable candidate.
            return GetSkipCandidate().Item1 != SkipCandidate.Unavailable && Mathf.Abs(Time.unscaledTime - lastOverlayOpenTime) > 0.5f;
        }

        private static bool GetCanSkipInOverlay()
        {
            SkipCandidate skipCandidate = GetSkipCandidate().Item1;
            return skipCandidate != SkipCandidate.PauseOnly && skipCandidate != SkipCandidate.Unavailable;
        }
    }
}
