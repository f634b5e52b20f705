/*
 * Fires OnSeen when this object enters a cone in front of the player's view point and OnNotSeen
 * when it leaves. The check runs every frame and is limited by an optional range. A three-state
 * field makes each event fire only on a change.
 */
using ObraNex.ENA4.Rendering;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    public class LookReactor : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent OnSeen;
        [SerializeField]
        private UnityEvent OnNotSeen;
        /// <summary>
        /// Despite its name, this acts as the largest allowed distance, and 0 removes the limit.
        /// </summary>
        [SerializeField, Tooltip("Minimum distance required to trigger look events. Set to 0 for infinite distance.")]
        private float minDistance = 10;
        [SerializeField, Tooltip("Angle of cone of sight (Degrees) before look events are triggered.")]
        private float testAngle = 45;

        private Transform viewPoint;

        /// <summary>
        /// Starting in Inactive means the first frame in range always fires either OnSeen or
        /// OnNotSeen.
        /// </summary>
        private LookState lookState = LookState.Inactive;

        private enum LookState
        {
            Inactive = -1,
            NotSeen,
            Seen,
        }

        private Vector3 TowardTarget => Vector3.Normalize(transform.position - viewPoint.position);
        private Vector3 LookDirection => viewPoint.forward;
        private float Distance => Vector3.Distance(viewPoint.position, transform.position);

        private void Start()
        {
            viewPoint = PlayerCore.Instance != null ? PlayerCore.Instance.ViewPoint : CameraController.MainCamera.transform;
        }

        private void Update()
        {
            // Both vectors have unit length, so acos of their dot product is the angle between
            // them. A target 30 degrees off centre passes the default 45.
            var angle = Mathf.Acos(Vector3.Dot(TowardTarget, LookDirection)) * Mathf.Rad2Deg;

            if (Distance > minDistance && minDistance != 0)
            {
                // Leaving range reports NotSeen only if the target was seen. Coming back into
                // range with the target outside the cone then fires OnNotSeen, because Inactive
                // differs from NotSeen.
                if (lookState == LookState.Seen)
                {
                    OnNotSeen.Invoke();
                }
                lookState = LookState.Inactive;
                return;
            }

            if (angle <= testAngle && lookState != LookState.Seen)
            {
                lookState = LookState.Seen;
                OnSeen.Invoke();
            }
            else if (angle > testAngle && lookState != LookState.NotSeen)
            {
                lookState = LookState.NotSeen;
                OnNotSeen.Invoke();
            }
        }
    }
}
