/*
 * Runs the smoke machine slapping quick-time sequence. ActivateQTE starts RunQuickTime and narrows
 * the field of view. The coroutine poses the player as a cutscene with a letterbox and screen
 * effect, starts the quick-time action after 2.5 seconds and subscribes to PlayerStatus events.
 * Each input kicks the FOV inward, while Update eases the FOV back and feeds progress to the
 * music. When the player's status leaves the quick-time event, the wait ends, and the coroutine
 * saves the state and undoes its setup.
 */
using System.Collections;
using FMODUnity;
using JetBrains.Annotations;
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using static UnityEngine.Mathf;

namespace ObraNex.ENA4.Locations
{
    public class SmokeMachineSlap : MonoBehaviour
    {
        [SerializeField, Required] 
        private Interactable interactable;
        [SerializeField, Required]
        private GameObject smokeMachineScreenEffect;
        [SerializeField, Required] 
        private Animator smokeMachineAnim;
        [SerializeField, Required] 
        private BooleanSaveState saveState;
        [SerializeField, Required] 
        private MoveAndLookTargetEmitter positionTargetEmitter;
        
        [SerializeField]
        private UnityEvent onSmack;
        [SerializeField]
        private UnityEvent onSmackComplete;
        
        [SerializeField]
        private float fovOverride = 53f;
        
        [BoxGroup("Music")]
        [SerializeField] 
        private string musicParameter = "Progress_SmokeMachine";
        [BoxGroup("Music")]
        [SerializeField, Required] [CanBeNull]
        private StudioEventEmitter musicEventEmitter;
        
        private bool hasQuickTimeEnd;
        /// <summary>
        /// Tracks whether the two static PlayerStatus handlers are attached, so Subscribe and
        /// Unsubscribe never add or remove them twice.
        /// </summary>
        private bool subscribed;
        private bool isInQuickTime;

        private ScreenShakeEmitter screenShake;
        
        private LetterboxFilter.FitParameters fitParameters;
        
        /// <summary>
        /// Extra FOV narrowing added per smack, clamped to 0–20 and drained by Update.
        /// </summary>
        private float fovReactiveModifier;
        private float currentFov;

        private void Start()
        {
            screenShake = GetComponent<ScreenShakeEmitter>();
            fitParameters = new LetterboxFilter.FitParameters(16, 9, LetterboxFilter.FitMode.UseEither, Color.black,
                1f, 0.5f, null, 0f, 0f);
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        public void ActivateQTE()
        {
            // StartCoroutine runs RunQuickTime up to its first yield at once. isInQuickTime is
            // therefore already set when this returns, and a repeated call is ignored.
            if(isInQuickTime)
                return;
            
            StartCoroutine(RunQuickTime());

            currentFov = fovOverride;
            if (PlayerCore.Instance != null)
            {
                PlayerCore.Instance.Viewer.SetFOVOverride(fovOverride);
            }
        }

        private IEnumerator RunQuickTime()
        {
            if (isInQuickTime)
                yield break;
            isInQuickTime = true;
            
            try
            {
                interactable.SetCooldown(10f);
                positionTargetEmitter.SetMoveTarget();
                positionTargetEmitter.SetLookTarget();
                LetterboxFilter.SetFit(fitParameters);
                ScreenSpaceEffectManager.FindScreenSpaceEffect(smokeMachineScreenEffect).Play();

                // The restriction is keyed to this component, and the finally block removes it.
                GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);

                yield return new WaitForSeconds(2.5f);

                if (PlayerCore.Instance)
                {
                    PlayerCore.Instance.Status.StartQuickTimeAction(10f, 0f);
                    PlayerCore.Instance.Equipment.SetActiveEquipmentByArrayIndex(0);
                    Subscribe();
                }
                    
                // Only OnQuickTimeEnd sets this flag, and it is reached only through the
                // subscribed state-change handler.
                yield return new WaitUntil(() => hasQuickTimeEnd);
                
                saveState.SetState(true);
                
                LetterboxFilter.ClearFit(fitParameters);
                positionTargetEmitter.ClearMoveTarget();
                positionTargetEmitter.ClearLookTarget();
                interactable.SetCooldown();
            }
            finally
            {
                // These steps run whether the sequence finishes or the iterator is disposed early.
                GameContext.RemoveRestriction(this);

                isInQuickTime = false;
                PlayerCore.Instance.Viewer.ClearFOVOverride();
            
                Unsubscribe();
            }
        }

        private void OnQuickTimeStateChange()
        {
            // A missing player also ends the sequence, so the coroutine does not keep waiting on a
            // player that is gone.
            if (PlayerCore.Instance == null || !PlayerCore.Instance.Status.InQuickTimeEvent)
            {
                OnQuickTimeEnd();
            }
        }

        private void OnQuickTimeInput()
        {
            // Restarts the Smack state on animator layer 1 from time 0, so rapid presses replay it
            // from the start.
            smokeMachineAnim.Play("Smack", 1, 0f);
            screenShake.PlayShake(0);
            Vibration.PlayVibration(0.15f, 0.1f);
            fovReactiveModifier += 10f;
            onSmack.Invoke();
        }

        private void OnQuickTimeEnd()
        {
            hasQuickTimeEnd = true;
            
            onSmackComplete.Invoke();

            if (PlayerCore.Instance != null)
            {
                PlayerCore.Instance.Viewer.ClearFOVOverride();
            }
        }

        private void Update()
        {
            if (!isInQuickTime || PlayerCore.Instance == null)
                return;

            fovReactiveModifier = Clamp(fovReactiveModifier, 0f, 20f);
            // The FOV eases toward fovOverride minus the modifier. With the default 53, one smack
            // gives a target of 43, and the clamp to 20 caps it at 33. The modifier drains at 100
            // per unscaled second, so a +10 kick fades in about 0.1 s.
            float fov = MathExtensions.ExponentialDecay(currentFov, fovOverride - fovReactiveModifier, 80.0f, Time.deltaTime);
            PlayerCore.Instance.Viewer.SetFOVOverride(fov);
            fovReactiveModifier -= Time.unscaledDeltaTime * 100.0f;
            currentFov = fov;

            if (musicEventEmitter != null)
            {
                musicEventEmitter.SetParameter(musicParameter, PlayerCore.Instance.Status.QuickTimeProgress, false);
            }
        }

        private void Subscribe()
        {
            if (subscribed)
                return;
            
            PlayerStatus.QuickTimeStateChange += OnQuickTimeStateChange;
            PlayerStatus.QuickTimeInput += OnQuickTimeInput;
            subscribed = true;
        }
        
        private void Unsubscribe()
        {
            if (!subscribed)
                return;
            
            PlayerStatus.QuickTimeStateChange -= OnQuickTimeStateChange;
            PlayerStatus.QuickTimeInput -= OnQuickTimeInput;
            subscribed = false;
        }
        
        private void OnDisable()
        {
            if (PlayerCore.Instance != null)
            {
                PlayerCore.Instance.Viewer.ClearFOVOverride();
            }
        }
    }
}
