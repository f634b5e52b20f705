/*
 * Watches whether the player's view point is looking at a target and raises events for entering
 * view, leaving view and looking long enough. Each physics step tests eligibility, range and angle
 * and passes the result to SetIsInView. SetIsInView fires the enter or exit event only when the
 * state changes. Time spent in view adds up until onSeen fires, and leaving view clears that time.
 * fireOnce decides whether onSeen can fire again after a later return.
 */
using JetBrains.Annotations;
using ObraNex.ENA4.Rendering;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    [PublicAPI]
    [AddComponentMenu("ENA/Look Event")]
    public class LookEvent : MonoBehaviour
    {
        [SerializeField, Tooltip("Invoked the moment this object enters the view (according to angleCutoff and distance) every time it does"), Foldout("Events")]
        private UnityEvent onViewEnter;

        [SerializeField, Tooltip("Invoked the moment this object exits the view (either moving out of range or angle becoming too large) every time it does"), Foldout("Events")]
        private UnityEvent onViewExit;

        [SerializeField, Tooltip("Invoked when the object has been in view for `requiredLookTime`. May only occur once if `fireOnce` is true."), Foldout("Events")]
        private UnityEvent onSeen;

        [BoxGroup("Components"), SerializeField, Required, Tooltip("The transform to check if the player is looking at")]
        private Transform target;

        [BoxGroup("Condition"), SerializeField, Range(0, 180), Tooltip("The maximum allowed angle to consider the `target` as being looked at by the player")]
        private float angleCutoff = 5;

        [BoxGroup("Condition"), SerializeField, Min(0), Tooltip("If the player is greater than this distance away from the target, never consider the player as looking at it.")]
        private float maxDistance = 10;

        [BoxGroup("Condition"), SerializeField, Min(0), Tooltip("If the player is within this distance, the player is always considered to be looking at the Target.")]
        private float minDistance = 0;
        
        [BoxGroup("Condition"), SerializeField, Tooltip("The amount of time the player must be looking at the target to trigger OnSeen"), Label("OnSeen Trigger Time")]
        private float requiredLookTime = 1;

        [BoxGroup("Mechanics"), SerializeField, Tooltip("When true only fire the OnSeen event once (per scene load usually)"), Label("Only Fire OnSeen Once")]
        private bool fireOnce = false;
        
        private Transform viewPoint;

        /// <summary>
        /// With no target assigned, the object's own transform is watched.
        /// </summary>
        private Transform Target => target != null ? target : transform;

        private bool IsEligible { get; set; } = true;
        /// <summary>
        /// The comparison is strict, so a distance of exactly maxDistance counts as out of range.
        /// </summary>
        private bool WithinDistance => Vector3.Distance(viewPoint.position, Target.position) < maxDistance;
        private Vector3 OffsetVector => MathExtensions.GetVectorDifference(viewPoint.position, Target.position);
        private Vector3 ForwardVector => viewPoint.forward;
        /// <summary>
        /// Vector3.Angle gives degrees from 0 to 180, which matches the range of angleCutoff.
        /// </summary>
        private float Angle => Vector3.Angle(OffsetVector, ForwardVector);
        private bool WithinAngle => Angle <= angleCutoff;

        private void Start()
        {
            // Falls back to the main camera when no player exists.
            viewPoint = PlayerCore.Instance != null ? PlayerCore.Instance.ViewPoint : CameraController.MainCamera.transform;
        }

        private bool isInView = false;
        private float timeInView;
        private bool hasInvokedSeen;

        /// <summary>
        /// The checks run in order: eligibility, then max distance, then the min-distance override,
        /// then angle.
        /// </summary>
        private void FixedUpdate()
        {
            if (!this.IsEligible)
            {
                this.SetIsInView(false);
                return;
            }
            if (!this.WithinDistance)
            {
                this.SetIsInView(false);
                return;
            }
            // Inside minDistance the angle test is skipped. When minDistance is 0 this never
            // holds, because a distance cannot be negative.
            if (Vector3.Distance(viewPoint.position, Target.position) < minDistance)
            {
                SetIsInView(true);
            }
            else if (!this.WithinAngle)
            {
                this.SetIsInView(false);
                return;
            }
            // A repeated true call does nothing here, since SetIsInView ignores a value it already
            // has.
            this.SetIsInView(true);
            this.timeInView += Time.deltaTime;
            // If requiredLookTime is 1 and the step is 0.02 s, onSeen fires on the 50th step in a
            // row in view. After that, hasInvokedSeen blocks it until a view exit.
            if (this.hasInvokedSeen || this.timeInView < this.requiredLookTime)
            {
                return;
            }
            this.OnSeen();
        }

        private void OnViewEnter()
        {
            onViewEnter.Invoke();
        }

        private void OnViewExit()
        {
            onViewExit.Invoke();
            // Leaving view restarts the look timer. With fireOnce set, hasInvokedSeen stays true,
            // so onSeen never fires again for this instance.
            timeInView = 0;
            if (!fireOnce)
            {
                hasInvokedSeen = false;
            }
        }

        private void OnSeen()
        {
            hasInvokedSeen = true;
            onSeen.Invoke();
        }

        /// <summary>
        /// Turning eligibility off makes the next physics step report the target as out of view,
        /// which fires onViewExit if it was in view.
        /// </summary>
        public void SetLookEligible(bool value)
        {
            this.IsEligible = value;
        }

        private void SetIsInView(bool value)
        {
            // isInView starts false, so a target that is never seen raises no exit event.
            if (value == isInView) return;
            isInView = value;
            if (value)
            {
                OnViewEnter();
            }
            else
            {
                OnViewExit();
            }
        }

        private void OnDrawGizmosSelected()
        {
            // Outside play mode Start has not run, so the scene camera's transform stands in for
            // the view point.
            if (!Application.isPlaying)
            {
                if (Camera.main == null) return;
                viewPoint = Camera.main.transform;
            }

            Color distanceColor = WithinDistance ? Color.green : Color.white;
            // Once onSeen has fired, the gizmos fade to show it.
            distanceColor.a = hasInvokedSeen ? 0.1f : 1f;
            Gizmos.color = distanceColor;
            Gizmos.DrawWireSphere(Target.position, maxDistance);
            Gizmos.DrawWireSphere(Target.position, minDistance);
            Color targetColor = IsEligible && WithinAngle && WithinDistance ? Color.green : Color.white;
            targetColor.a = hasInvokedSeen ? 0.1f : 1f;
            Gizmos.color = targetColor;
            Gizmos.DrawSphere(Target.position, .3f);
            Gizmos.color = Color.grey;
            var relativeVector = OffsetVector;
            Gizmos.DrawRay(viewPoint.position, relativeVector);
            Gizmos.color = WithinAngle ? Color.green : Color.white;
            Gizmos.DrawRay(viewPoint.position, ForwardVector * relativeVector.magnitude);
        }
    }
}
