/*
 * Links a timeline cutscene to the player camera. Invoke points the view at lookAt with the
 * configured field of view, and Finish clears both. The PlayableDirector's stopped event, hooked
 * up in Start, fires onTimelineFinish.
 */
using DG.Tweening;
using ObraNex.ENA4.Rendering;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace ObraNex.ENA4.Locations
{
    [RequireComponent(typeof(TimelineCinematic))]
    public class PurgeEventTutorialCutscene : MonoBehaviour
    {
        [SerializeField]
        private Transform lookAt;
        [SerializeField]
        private float fov = 50f;
        [SerializeField]
        private UnityEvent onTimelineFinish;

        private PlayableDirector timelineDirector;

        private void Start()
        {
            // The stopped handler is attached in Start, so a timeline that stops before then does
            // not raise onTimelineFinish.
            timelineDirector = GetComponent<PlayableDirector>();
            timelineDirector.stopped += OnTimelineStopped;
        }

        private void OnTimelineStopped(PlayableDirector director)
        {
            onTimelineFinish.Invoke();
        }

        public void Invoke()
        {
            PlayerCore.Instance.Viewer.SetLookTarget(lookAt, 0.14f);
            PlayerCore.Instance.Viewer.SetFOVOverride(fov);
        }

        public void Finish()
        {
            PlayerCore.Instance.Viewer.ClearLookTarget();
            PlayerCore.Instance.Viewer.ClearFOVOverride();
        }
    }
}
