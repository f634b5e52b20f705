/*
 * Pushes the player while they stay inside a trigger volume, moving them directly each physics
 * step by a velocity from GetImpulseVelocity. World and Self use a fixed configured vector, in
 * world space or rotated by this transform. TowardsOrigin and FromOrigin use the direction between
 * the trigger's position and the player's center, optionally flattened to horizontal or vertical,
 * and scale it to impulseMagnitude. The same method drives the editor gizmos sampled around the
 * trigger.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [DisallowMultipleComponent]
    [AddComponentMenu("ENA/ Platforming/Wind Trigger")]
    public class WindTrigger : MonoBehaviour
    {
        public enum ImpulseType
        {
            World,
            Self,
            TowardsOrigin,
            FromOrigin
        }

        [Header("Core Functionality")]
        [SerializeField] private ImpulseType impulseType;
        [Header("Specific Direction Behaviors")]
        [ShowIf(nameof(UseSpecifiedDirection)), ValidateInput(nameof(IsNonZeroDirection), "Impulse magnitude is too insignificant"), Tooltip("The direction and magnitude to apply the impulse, measured in units per second.")]
        [SerializeField] private Vector3 impulseDirection = Vector3.up;

        [Header("Relative Behaviors")]
        [HideIf(nameof(UseSpecifiedDirection)), Tooltip("The magnitude of the impulse applied to the player in units per second"), SerializeField, Min(.1f)]
        private float impulseMagnitude = 5f;
        
        [HideIf(nameof(UseSpecifiedDirection)), Tooltip("When true: only apply horizontal forces to the player relative to it's origin."), SerializeField]
        private bool removeVertical;

        [HideIf(nameof(UseSpecifiedDirection)), DisableIf(nameof(removeVertical)), Tooltip("When true: only apply vertical forces to the player relative to it's origin. Has no meaning when `removeVertical` is also true."), SerializeField]
        private bool removeHorizontal;

        /// <summary>
        /// World and Self use impulseDirection, while the other types use impulseMagnitude and the
        /// filter flags, matching the ShowIf and HideIf attributes.
        /// </summary>
        private bool UseSpecifiedDirection => impulseType is ImpulseType.Self or ImpulseType.World;

        /// <summary>
        /// Checked only by ValidateInput in the inspector; a zero vector still gives no push at
        /// runtime.
        /// </summary>
        private bool IsNonZeroDirection => impulseDirection.magnitude > .001f;

        private void OnTriggerStay(Collider other)
        {
            if (!MathExtensions.TryGetPlayer(other, out var player)) return;
            
            var playerImpulse = GetImpulseVelocity(player.Mover.CenterPoint);
            // Scaling by deltaTime turns the per-second velocity into a per-step move, so 5 units
            // per second over a 0.02 second step moves 0.1 units.
            player.Mover.TranslateImmediately(playerImpulse * Time.deltaTime);
        }

        private void OnDrawGizmosSelected()
        {
            // Draws a dot and the impulse line from a sample point; a null point samples the
            // trigger's own position.
            void DrawGizmoFrom(Vector3? inputPosition)
            {
                var position = inputPosition ?? transform.position;
                Gizmos.DrawSphere(position, .1f);
                Gizmos.DrawLine(position, position + GetImpulseVelocity(inputPosition));
            }

            Gizmos.color = Color.magenta;
            // The six samples sit one unit from the trigger along each of its local axes in both
            // directions.
            DrawGizmoFrom(transform.position + transform.up);
            DrawGizmoFrom(transform.position + transform.right);
            DrawGizmoFrom(transform.position + transform.forward);
            DrawGizmoFrom(transform.position - transform.up);
            DrawGizmoFrom(transform.position - transform.right);
            DrawGizmoFrom(transform.position - transform.forward);
        }
        
        private Vector3 GetImpulseVelocity(Vector3? inputPlayerPosition)
        {
            var playerPosition = inputPlayerPosition ?? transform.position;
            var vectorDifference = MathExtensions.GetVectorDifference(transform.position, playerPosition);
            // When the player is at the origin the difference has no direction, so straight up is
            // used; with removeVertical that fallback is then flattened to zero and gives no push.
            if (vectorDifference.magnitude <= 1e-5f)
            {
                vectorDifference = Vector3.up;
            }
            var filteredVectorDifference = vectorDifference;
            if (removeVertical)
            {
                // Keeps only x and z, so (3,4,0) becomes (3,0,0) and normalizes to (1,0,0).
                filteredVectorDifference = Vector3.Scale(filteredVectorDifference, new Vector3(1, 0, 1));
            }
            else if (removeHorizontal)
            {
                // Reached only when removeVertical is false, matching the DisableIf on
                // removeHorizontal.
                filteredVectorDifference = Vector3.Scale(filteredVectorDifference, new Vector3(0, 1, 0));
            }
            
            // Directional types ignore the player's position; relative types return a vector of
            // length impulseMagnitude, or zero when the filtered difference is zero.
            return impulseType switch
            {
                ImpulseType.World => impulseDirection,
                ImpulseType.Self => transform.rotation * impulseDirection,
                ImpulseType.TowardsOrigin => -filteredVectorDifference.normalized * impulseMagnitude,
                ImpulseType.FromOrigin => filteredVectorDifference.normalized * impulseMagnitude,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
