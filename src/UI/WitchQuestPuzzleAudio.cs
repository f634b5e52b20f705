/*
 * Turns puzzle overlay events into FMOD sounds. The opened handler uses a static event that is
 * subscribed in Awake and removed in OnDestroy, so it stays hooked while this component is
 * disabled. The reset handler is also static but, like the instance events on the sibling overlay,
 * is hooked only while enabled. Movement plays a directional stick sound, plus one travel sound
 * that is tracked so it can be stopped when movement ends.
 */
using ObraNex.ENA4.Audio;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(WitchQuestPuzzleOverlay))]
    public class WitchQuestPuzzleAudio : MonoBehaviour
    {
        [SerializeField]
        private FMODUnity.EventReference crashEventRef = default;
        [SerializeField]
        private FMODUnity.EventReference resetEventRef = default;
        [SerializeField]
        private FMODUnity.EventReference stickEventRef = default;
        [SerializeField]
        private FMODUnity.EventReference travelEventRef = default;
        [SerializeField]
        private FMODUnity.EventReference openedEventRef = default;
        [SerializeField]
        private FMODUnity.EventReference solvedEventRef = default;
        [SerializeField]
        private FMODUnity.EventReference closingEventRef = default;

        private FMOD.Studio.EventInstance travelEventInstance;

        private WitchQuestPuzzleOverlay overlay;

        private void Awake()
        {
            overlay = GetComponent<WitchQuestPuzzleOverlay>();

            // A static event fires for whichever code raises it, not only for this object's
            // overlay.
            WitchQuestPuzzleOverlay.OverlayOpened += OnOverlayOpened;
        }
        private void OnDestroy()
        {
            WitchQuestPuzzleOverlay.OverlayOpened -= OnOverlayOpened;
        }

        private void OnEnable()
        {
            WitchQuestPuzzleOverlay.PuzzleReset += WitchQuestPuzzleOverlayOnPuzzleReset;
            overlay.PlayerMoveStart += OverlayOnPlayerMoveStart;
            overlay.PlayerMoveStop += OverlayOnPlayerMoveStop;
            overlay.PlayerHitObstacle += OverlayOnPlayerHitObstacle;
            overlay.PlayerReachedGoal += OverlayOnPlayerReachedGoal;
            overlay.OverlayClosing += OverlayOnOverlayClosing;
        }
        private void OnDisable()
        {
            WitchQuestPuzzleOverlay.PuzzleReset -= WitchQuestPuzzleOverlayOnPuzzleReset;
            overlay.PlayerMoveStart -= OverlayOnPlayerMoveStart;
            overlay.PlayerMoveStop -= OverlayOnPlayerMoveStop;
            overlay.PlayerHitObstacle -= OverlayOnPlayerHitObstacle;
            overlay.PlayerReachedGoal -= OverlayOnPlayerReachedGoal;
            overlay.OverlayClosing -= OverlayOnOverlayClosing;
        }

        private void OnOverlayOpened()
        {
            AudioEvent.PlayOneShotIfDefined(openedEventRef);
        }
        private void WitchQuestPuzzleOverlayOnPuzzleReset()
        {
            AudioEvent.PlayOneShotIfDefined(resetEventRef);
        }
        private void OverlayOnPlayerMoveStart(WitchQuestPuzzleOverlay.Direction direction)
        {
            PlayStickAudio(direction);
            StartTravelEvent();
        }
        private void OverlayOnPlayerMoveStop()
        {
            // Stopping sends Direction None to the stick sound, then fades the travel sound out.
            PlayStickAudio(WitchQuestPuzzleOverlay.Direction.None);
            StopTravelEvent();
        }
        private void OverlayOnPlayerHitObstacle()
        {
            AudioEvent.PlayOneShotIfDefined(crashEventRef);
        }
        private void OverlayOnOverlayClosing()
        {
            AudioEvent.PlayOneShotIfDefined(closingEventRef);
        }
        private void OverlayOnPlayerReachedGoal()
        {
            AudioEvent.PlayOneShotIfDefined(solvedEventRef);
        }

        private void PlayStickAudio(WitchQuestPuzzleOverlay.Direction direction)
        {
            // Leaves without a sound when the stick instance cannot be created.
            if (!AudioEvent.TryCreateInstanceIfDefined(stickEventRef,
				out FMOD.Studio.EventInstance instance, true))
				return;

            // The enum's numeric value drives the Direction parameter, and the true flag applies
            // it without parameter seek.
            instance.setParameterByName("Direction", (float)direction, true);
            instance.start();
            // Releasing right after start lets FMOD free the instance once it finishes playing, so
            // no handle is kept.
            instance.release();
        }
        private void StartTravelEvent()
        {
            // Any earlier travel sound is faded out first, so only the newest instance is tracked
            // in travelEventInstance.
            StopTravelEvent();
            if (AudioEvent.TryCreateInstanceIfDefined(travelEventRef,
				out travelEventInstance, true))
            {
                travelEventInstance.start();
                // Even after release, the handle stays usable for stop while the instance plays,
                // and FMOD frees it afterwards.
                travelEventInstance.release();
            }
        }
        private void StopTravelEvent()
        {
            // isValid is false when no travel sound was made or it was already freed, and then
            // stop is skipped.
            if (travelEventInstance.isValid())
				travelEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }
}
