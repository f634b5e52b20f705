/*
 * Runs an out-of-bounds countdown for the player. OOBTrigger components register through
 * SubscribeTrigger and UnsubscribeTrigger, and while any remain registered, Update grows
 * OutOfBoundsTime until it reaches timeTillRelocate and then calls PlayerRelocator.RelocatePlayer.
 * Outside every trigger the time decays back to zero, and the relocator's OnRelocate callback
 * resets it. SetTimeValue pushes the resulting percentage into an FMOD parameter and, for the
 * post-process style, into the volume weight. UpdateState starts the sound and the screen effect
 * whenever a trigger is added or removed while the player is still out.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using ObraNex.ENA4.UI;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [RequireComponent(typeof(PlayerRelocator))]
    [AddComponentMenu("ENA/ Out of Bounds/Out of Bounds Controller")]
    public class OOBController : MonoBehaviour
    {
        private enum VisualStyle
        {
            None,
            ScreenEffect,
            PostProcessVolume
        }

        [SerializeField] [Range(0, 20)] [BoxGroup("Mechanics")] private float timeTillRelocate = 4;
        /// <summary>
        /// A set, so repeated enters from the same trigger count once, and removing a trigger that
        /// is not present changes nothing.
        /// </summary>
        private readonly HashSet<OOBTrigger> activeTriggers = new HashSet<OOBTrigger>();

        [SerializeField] [BoxGroup("Audio")] private EventReference oobSFXEventRef;

        [SerializeField]
        [BoxGroup("Visuals")]
        [DisableIf(nameof(IsApplicationRunning))]
        private VisualStyle visualStyle = VisualStyle.None;

        [SerializeField]
        [BoxGroup("Visuals")]
        [ShowIf(nameof(UseScreenEffect))]
        private GameObject screenEffect;

        [SerializeField]
        [BoxGroup("Visuals")]
        [ShowIf(nameof(UsePostProcess))]
        private UnityEngine.Rendering.Volume postProcessVolume;

        private EventInstance oobSFXEvent;

        private PlayerRelocator playerRelocator;
        private OOBScreenEffect oobScreenEffect;

        private float OutOfBoundsTime { get; set; }
        /// <summary>
        /// With timeTillRelocate 4 and 1 second spent out of bounds, this gives 0.25.
        /// </summary>
        public float OutOfBoundsPercentage => Mathf.Clamp01(OutOfBoundsTime / timeTillRelocate);

        public bool IsOutOfBounds => activeTriggers.Count > 0;

        private bool UseScreenEffect => visualStyle == VisualStyle.ScreenEffect;
        private bool UsePostProcess => visualStyle == VisualStyle.PostProcessVolume;
        private bool IsApplicationRunning => Application.isPlaying;

        private void Awake()
        {
            playerRelocator = GetComponent<PlayerRelocator>();
            playerRelocator.OnRelocate.AddListener(OnRelocate);

            oobSFXEvent = RuntimeManager.CreateInstance(oobSFXEventRef);
        }

        private void Update()
        {
            // The timer freezes while relocating; the OnRelocate listener sets it back to zero.
            if (playerRelocator.IsRelocating)
            {
                return;
            }

            if (IsOutOfBounds)
            {
                SetTimeValue(OutOfBoundsTime + Time.deltaTime);

                if (OutOfBoundsTime >= timeTillRelocate)
                {
                    playerRelocator.RelocatePlayer();
                }
            }
            else if (OutOfBoundsTime > 0)
            {
                // Decays at one unit per second, the same rate at which it grows, so 3 seconds
                // spent out of bounds take 3 seconds to fade.
                SetTimeValue(Mathf.MoveTowards(OutOfBoundsTime, 0, Time.deltaTime));
            }
        }

        private void SetTimeValue(float value)
        {
            // Clamping keeps the percentage between 0 and 1 for the sound parameter and the volume
            // weight.
            OutOfBoundsTime = Mathf.Clamp(value, 0, timeTillRelocate);

            oobSFXEvent.setParameterByName("OOBPercentage", OutOfBoundsPercentage);

            if (visualStyle == VisualStyle.PostProcessVolume)
            {
                postProcessVolume.weight = OutOfBoundsPercentage;
            }
        }

        private void OnRelocate()
        {
            SetTimeValue(0);
        }

        private void OnDestroy()
        {
            oobSFXEvent.release();
        }

        private void UpdateState()
        {
            // Removing the last trigger does nothing here; the fade comes from the decay in
            // Update.
            if (!IsOutOfBounds) return;

            if (oobSFXEvent.getPlaybackState(out PLAYBACK_STATE playbackState) == FMOD.RESULT.OK)
            {
                if (playbackState != PLAYBACK_STATE.PLAYING)
                {
                    oobSFXEvent.start();
                }
            }

            UpdateScreenEffect();

            void UpdateScreenEffect()
            {
                if (visualStyle != VisualStyle.ScreenEffect) return;

                ScreenSpaceEffect effect = ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffect);
                effect.Play();

                // The OOBScreenEffect is looked up once and cached. If it is missing, the error is
                // logged and the lookup repeats on the next call.
                if (oobScreenEffect == null)
                {
                    oobScreenEffect = effect.GetComponent<OOBScreenEffect>();

                    if (oobScreenEffect == null)
                    {
                        Debug.LogError("OOBController tried to get an OOBScreenEffect but one does not exist.");
                        return;
                    }
                }

                // Hands this controller over on every call so the effect can read
                // OutOfBoundsPercentage.
                oobScreenEffect.SetOOBController(this);
            }
        }

        public void SubscribeTrigger(OOBTrigger trigger)
        {
            activeTriggers.Add(trigger);

            UpdateState();
        }

        public void UnsubscribeTrigger(OOBTrigger trigger)
        {
            activeTriggers.Remove(trigger);

            UpdateState();
        }
    }
}
