/*
 * Runs the inventory overlay's intro, tab-switch and close sequences as coroutines. Each one sets
 * Animator parameters, waits for a duration divided by the playback speed preference, and then
 * restores the interactive functionality object. IsBusy stays true while a sequence runs and is
 * cleared in a finally block, so tab switches and closing are ignored during another sequence.
 * PlayIntro instead stops every running coroutine and starts regardless. An open counter kept in
 * the save file chooses between the long and short intro, and LateUpdate separately swings the two
 * side tab buttons outward and back.
 */
using System.Collections;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using ObraNex.ENA4.Audio;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(InventoryOverlay))]
    public class InventoryOverlayAnimations : MonoBehaviour
    {
        public bool IsBusy { get; private set; }
        /// <summary>
        /// Animator parameter names are hashed once and shared by every instance, so the sequences
        /// pass ints instead of strings.
        /// </summary>
        private static readonly int PlaybackSpeedAnimID = Animator.StringToHash("Playback Speed");
        private static readonly int LongIntroAnimID = Animator.StringToHash("Long Intro");
        private static readonly int ShortIntroAnimID = Animator.StringToHash("Short Intro");
        private static readonly int CloseMenuAnimID = Animator.StringToHash("Close Menu");
        private static readonly int PanelIndexAnimID = Animator.StringToHash("Panel Index");

        [SerializeField, Range(1f, 4f)]
        private float quickInterfaceAnimationSpeed = 2f;
        [SerializeField, Min(0f)]
        private float longIntroDuration = 2.5f;
        [SerializeField, Min(0f)]
        private float shortIntroDuration = 1f;
        [SerializeField, Min(0f)]
        private float switchTabDuration = 0.66f;
        [SerializeField, Min(0f)]
        private float closeDuration = 0.33f;

        [SerializeField, Required]
        private GameObject functionality;
        [SerializeField, Required]
        private InventoryTabGroup tabGroup;

        [Header("Tab Text"), SerializeField, Required]
        private Image previousTabImage;
        [SerializeField, Required]
        private Image nextTabImage;

        [Header("Animation"), SerializeField, Required]
        private Animator animator;

        [Header("FMOD Audio Events"), SerializeField]
        private EventReference overlayOpenedEventRef;
        [SerializeField]
        private EventReference overlayOpenedLongEventRef;
        [SerializeField]
        private EventReference switchTabEventRef;

        [Header("Side Tab Button"), SerializeField]
        private float sideTabBreatheDistance = 32f;
        [SerializeField, Min(0.1f)]
        private float sideTabBreatheTime = 2f;
        [SerializeField, Min(0f)]
        private float sideTabDelayTime = 2f;
        [SerializeField]
        private Ease breatheEase = Ease.InOutCubic;
        [SerializeField, Required]
        private RectTransform sideTabLeft;
        [SerializeField, Required]
        private RectTransform sideTabRight;

        /// <summary>
        /// Save key for the number of times the overlay intro has played.
        /// </summary>
        private const string IntroPlayCountIdentifier = "interface_inventory_open_count";
        private EventInstance openEventInstance;
        private PauseImageEffect pauseImageEffect;
        private InventoryOverlay inventoryOverlay;

        /// <summary>
        /// Every sequence duration is divided by this value: for example, a 2.5 s long intro at
        /// quick speed 2 waits 1.25 s.
        /// </summary>
        private float PlaybackSpeed => Preferences.Current.player.useQuickInterfaceAnimations
            ? quickInterfaceAnimationSpeed
            : 1f;

        private void Awake()
        {
            inventoryOverlay = GetComponent<InventoryOverlay>();
            // Reads GameOverlays.Self during Awake, so that object has to exist before this
            // component wakes.
            pauseImageEffect = GameOverlays.Self.Visuals.InventoryPauseImage;
            tabGroup.ReloadInitialItems();
        }

        private void LateUpdate()
        {
            // Each cycle lasts delay plus breathe seconds. The first sideTabDelayTime seconds
            // clamp to 0, then progress runs 0 to 2 over the breathe time. With delay 2 and
            // breathe 2, a time of 3 s gives (3 % 4 - 2) / 2 = 0.5, doubled to 1.
            var waitTime = sideTabBreatheTime + sideTabDelayTime;
            var inputT = (Mathf.Max(Time.timeSinceLevelLoad % waitTime - sideTabDelayTime, 0f) / sideTabBreatheTime)
                % 1f * 2f;
            // Folds 0..2 into a triangle, rising 0 to 1 and falling back, so the eased offset
            // peaks mid-breath and returns to rest.
            var t = Mathf.Min(inputT, 2f - inputT);
            var value = DOVirtual.EasedValue(0f, 1f, t, breatheEase);
            // The two buttons mirror each other, left moving toward negative x and right toward
            // positive x.
            sideTabLeft.anchoredPosition = new Vector2(value * -sideTabBreatheDistance, 0f);
            sideTabRight.anchoredPosition = new Vector2(value * sideTabBreatheDistance, 0f);
        }

        public void PlayIntro()
        {
            // IntroRunner does not check IsBusy, so the intro starts even if another sequence was
            // running.
            StopAllCoroutines();
            StartCoroutine(IntroRunner());
        }

        public void PlayClose()
        {
            // No busy check here because ClosingRunner makes that check itself.
            StartCoroutine(ClosingRunner());
        }

        public void SetTabIfNotBusy(int index)
        {
            if (IsBusy)
            {
                return;
            }

            StartCoroutine(SwitchTabRunner(index));
        }

        public void GoToNextTabIfNotBusy()
        {
            if (!tabGroup.TryGetNextTab(out var nextItem))
            {
                return;
            }

            // The neighbouring tab is found by key and turned into an index, then passes through
            // the same busy guard.
            var nextIndex = tabGroup.GetIndexAtKey(nextItem.Key);
            SetTabIfNotBusy(nextIndex);
        }

        public void GoToPrevTabIfNotBusy()
        {
            if (!tabGroup.TryGetPreviousTab(out var nextItem))
            {
                return;
            }

            var nextIndex = tabGroup.GetIndexAtKey(nextItem.Key);
            SetTabIfNotBusy(nextIndex);
        }

        private void SetPanelIndexAnimParameter(int panelIndex)
        {
            animator.SetInteger(PanelIndexAnimID, panelIndex);
        }

        private void UpdateTabButtons(int relativeIndex)
        {
            previousTabImage.sprite = tabGroup.GetPreviousTabSprite(relativeIndex);
            nextTabImage.sprite = tabGroup.GetNextTabSprite(relativeIndex);
        }

        private IEnumerator IntroRunner()
        {
            try
            {
                IsBusy = true;
                functionality.SetActive(false);
                SetPanelIndexAnimParameter(0);
                UpdateTabButtons(0);

                var playbackSpeed = PlaybackSpeed;
                var playCount = SaveFile.CurrentSave.GetValue(DataType.Generic, IntroPlayCountIdentifier, 0);
                // The counter is stored before the choice below and is at least 1, so a wrapped or
                // negative count restarts at 1.
                SaveFile.CurrentSave.SetStruct(DataType.Generic, IntroPlayCountIdentifier, Mathf.Max(playCount + 1, 1), false);

                animator.SetFloat(PlaybackSpeedAnimID, playbackSpeed);
                // The long intro plays on the first open (stored count 0) and whenever the prior
                // count is a multiple of 30, such as 30 or 60. Every other open gets the short
                // intro.
                if (playCount <= 0 || playCount % 30 == 0)
                {
                    animator.SetTrigger(LongIntroAnimID);
                    var waitTime = longIntroDuration / playbackSpeed;
                    // The pause image effect animates over the same scaled time as the intro.
                    pauseImageEffect.SetAnimateTime(waitTime);
                    PlayOpenSFX(true);
                    yield return new WaitForSeconds(waitTime);
                }
                else
                {
                    animator.SetTrigger(ShortIntroAnimID);
                    var waitTime = shortIntroDuration / playbackSpeed;
                    pauseImageEffect.SetAnimateTime(waitTime);
                    PlayOpenSFX(false);
                    yield return new WaitForSeconds(waitTime);
                }
            }
            finally
            {
                // Restoring state in finally puts the overlay on tab 0 with controls enabled once
                // the wait ends, even if the try block throws.
                tabGroup.SetActiveItem(0);
                functionality.SetActive(true);
                IsBusy = false;
            }
        }

        private IEnumerator SwitchTabRunner(int newIndex)
        {
            // Checked again here, so a runner started directly still never overlaps another
            // sequence.
            if (IsBusy)
            {
                yield break;
            }

            try
            {
                IsBusy = true;
                functionality.SetActive(false);
                // The new panel index drives the animator's transition. The tab button sprites
                // change only at the midpoint: with 0.66 s at speed 1, that is after 0.33 s.
                SetPanelIndexAnimParameter(newIndex);
                AudioEvent.PlayOneShotIfDefined(switchTabEventRef);

                var playbackSpeed = PlaybackSpeed;
                animator.SetFloat(PlaybackSpeedAnimID, playbackSpeed);
                var waitTime = switchTabDuration / playbackSpeed;

                yield return new WaitForSeconds(waitTime / 2f);

                UpdateTabButtons(newIndex);

                yield return new WaitForSeconds(waitTime / 2f);
            }
            finally
            {
                // Applied again in finally, so the buttons match the new tab even if the midpoint
                // step never ran.
                UpdateTabButtons(newIndex);
                tabGroup.SetActiveItem(newIndex);
                functionality.SetActive(true);
                IsBusy = false;
            }
        }

        private IEnumerator ClosingRunner()
        {
            if (IsBusy)
            {
                yield break;
            }

            try
            {
                IsBusy = true;
                // Fades out whichever open sound PlayOpenSFX last started.
                openEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                functionality.SetActive(false);

                var playbackSpeed = PlaybackSpeed;
                animator.SetFloat(PlaybackSpeedAnimID, playbackSpeed);
                animator.SetTrigger(CloseMenuAnimID);
                var waitTime = closeDuration / playbackSpeed;
                pauseImageEffect.IsApplied = false;
                pauseImageEffect.SetAnimateTime(waitTime);
                yield return new WaitForSeconds(waitTime);
            }
            finally
            {
                IsBusy = false;
                // Close is called after IsBusy is cleared, whether the wait completed or an
                // exception was thrown.
                inventoryOverlay.Close();
            }
        }

        private void PlayOpenSFX(bool longOpen)
        {
            var eventRef = longOpen ? overlayOpenedLongEventRef : overlayOpenedEventRef;
            try
            {
                // The instance is created, started and released at once. The handle is kept so
                // ClosingRunner can stop it, and a missing event only logs, so the intro
                // continues.
                openEventInstance = RuntimeManager.CreateInstance(eventRef);
                openEventInstance.start();
                openEventInstance.release();
            }
            catch (EventNotFoundException exception)
            {
                Debug.LogException(exception);
            }
        }
    }
}
