/*
 * Runs a boot-time setup sequence as one coroutine. It shows an optional disclaimer with a
 * countdown and confirmation, then a volume step and a gamma step, each started by an animator
 * trigger, and ends with a close animation. Each step waits on the wantsToContinue flag, which
 * UserRequestContinue sets from the submit button in Update or from a UI callback. The flag is
 * cleared before every wait, so an earlier press cannot skip ahead. Animation waits are divided by
 * the playback speed picked from the quick-animation preference, and the finally block closes the
 * overlay and writes preferences to disk.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using LMirman.Utilities;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using Rewired;
using ActionID = RewiredConsts.ActionID;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    public class BootSettingsOverlay : OverlayInterface
    {
        [BoxGroup("Behavior")]
        [SerializeField] private bool showDisclaimerPanel;
        [BoxGroup("Behavior")]
        [SerializeField, Range(0, 30)]
        private float disclaimerDuration = 5f;
        
        [BoxGroup("Behavior")]
        [SerializeField, Required]
        private TMP_Text disclaimerDurationText;

        [BoxGroup("Components")]
        [SerializeField, Required]
        private GameObject confirmButton;
        [BoxGroup("Components")]
        [SerializeField, Required]
        private GameObject volumeSlider;
        [BoxGroup("Components")]
        [SerializeField, Required]
        private GameObject gammaSlider;

        [BoxGroup("Components")]
        [SerializeField, Required]
        private TMP_Text descriptionOutput;

        [BoxGroup("Components")]
        [SerializeField, Required]
        private Animator animator;
        [BoxGroup("Components")]
        [SerializeField, Required]
        private GameObject disclaimerPanel;
        [BoxGroup("Components")]
        [SerializeField, Required]
        private Image headImage;

        [BoxGroup("Descriptions")]
        [SerializeField, ResizableTextArea]
        private string volumeDescription;
        [BoxGroup("Descriptions")]
        [SerializeField, ResizableTextArea]
        private string gammaDescription;

        private static readonly int AnimTriggerVolumeID = Animator.StringToHash("Volume");
        private static readonly int AnimTriggerGammaID = Animator.StringToHash("Gamma");
        private static readonly int AnimTriggerCloseID = Animator.StringToHash("Close");
        /// <summary>
        /// Animator float set once per run, so the step animations play at the same speed that the
        /// divided waits below assume.
        /// </summary>
        private static readonly int AnimFloatPlaybackSpeed = Animator.StringToHash("Playback Speed");

        private Player player;
        private bool wantsToContinue;
        /// <summary>
        /// With quick animations on, every wait shrinks fourfold; for example the 2.5 s gamma wait
        /// becomes 0.625 s.
        /// </summary>
        private const float FastAnimationSpeed = 4;

        private void Start()
        {
            player = ReInput.players.GetPlayer(0);
        }

        private void Update()
        {
            if (!IsOpen)
            {
                return;
            }

            if (player.GetButtonDown(ActionID.UISubmit))
            {
                UserRequestContinue();
            }
        }

        public override void Open()
        {
            base.Open();
            // Stopping first makes a reopen restart the sequence instead of running two copies
            // that share wantsToContinue.
            StopAllCoroutines();
            StartCoroutine(BootSettingsRunner());
        }

        private IEnumerator BootSettingsRunner()
        {
            try
            {
                // speedVal is 1 or 4 and never zero, so the 1 / speedVal divisions below are
                // always defined.
                float speedVal = Preferences.Current.player.useQuickInterfaceAnimations ? FastAnimationSpeed : 1;
                animator.SetFloat(AnimFloatPlaybackSpeed, speedVal);
                if (showDisclaimerPanel)
                {
                    // Rounded to whole seconds because the text ticks once per second: 5 shows 5,
                    // 4, 3, 2, 1, while anything below 0.5 rounds to 0 and goes straight to the
                    // confirm button.
                    int remain = Mathf.RoundToInt(disclaimerDuration);
                    while (remain > 0)
                    {
                        disclaimerDurationText.text = $"<color=#333>{remain}</color>";
                        yield return Yielders.WaitForSeconds(1f);
                        remain--;
                    }

                    disclaimerDurationText.gameObject.SetActive(false);
                    confirmButton.SetActive(true);
                    SetAutoSelectObject(confirmButton);
                    // Cleared just before waiting, so a press made during the countdown does not
                    // count as confirmation.
                    wantsToContinue = false;
                    yield return new WaitUntil(() => wantsToContinue);
                }

                headImage.enabled = true;
                disclaimerPanel.SetActive(false);
                // Hides both sliders, the confirm button and the description, so each step starts
                // blank and re-enables only its own controls.
                ResetUIObjectState();
                
                animator.SetTrigger(AnimTriggerVolumeID);
                yield return new WaitForSeconds(1 / speedVal);
                ChangeDescription(volumeDescription);
                volumeSlider.SetActive(true);
                confirmButton.SetActive(true);
                SetAutoSelectObject(volumeSlider);
                wantsToContinue = false;
                yield return new WaitUntil(() => wantsToContinue);
                
                ResetUIObjectState();
                animator.SetTrigger(AnimTriggerGammaID);
                yield return new WaitForSeconds(2.5f / speedVal);
                ChangeDescription(gammaDescription);
                gammaSlider.SetActive(true);
                confirmButton.SetActive(true);
                SetAutoSelectObject(gammaSlider);
                wantsToContinue = false;
                yield return new WaitUntil(() => wantsToContinue);
                
                ResetUIObjectState();
                animator.SetTrigger(AnimTriggerCloseID);
                yield return new WaitForSeconds(1 / speedVal);
            }
            finally
            {
                // As a finally block this also runs if a step throws, so the overlay still closes
                // and preferences are saved.
                Close();
                Preferences.WriteToDisk();
            }
        }


        public void UserRequestContinue()
        {
            wantsToContinue = true;
        }

        public override bool RequestClose()
        {
            // Close requests are refused, so the overlay stays up until the coroutine reaches its
            // finally block.
            return false;
        }

        private void ChangeDescription(string value)
        {
            descriptionOutput.enabled = true;
            descriptionOutput.text = value;
        }

        private void ResetUIObjectState()
        {
            volumeSlider.SetActive(false);
            gammaSlider.SetActive(false);
            confirmButton.SetActive(false);
            descriptionOutput.enabled = false;
        }

        internal static void SetAutoSelectObject(GameObject target)
        {
            // EventSystem.current can be null when no event system is active; then no selection is
            // made.
            if(EventSystem.current != null) EventSystem.current.SetSelectedGameObject(target);
        }
    }
}
