/*
 * Launches the player away from the platform on contact by replacing their velocity outright.
 * Trigger and solid-collision contacts both find the player, choose a direction by the configured
 * method and pass it to ApplyRepulsion. That method sets the speed either to a fixed value or to a
 * clamped fraction of the player's speed just before contact.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using System;
using System.Linq;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    ///     This component propels the player away from it during contact.
    /// </summary>
    [AddComponentMenu("ENA/ Platforming/Repulsion Platform")]
    public class RepulsionPlatform : MonoBehaviour
    {
        private enum DirectionMethod
        {
            /// <summary>
            /// Sums the negated contact normals and normalizes the sum, so it needs the contact
            /// points that only solid collisions provide.
            /// </summary>
            ContactNormal,
            /// <summary>
            /// Uses the normalized difference between this transform's position and the player's
            /// center point.
            /// </summary>
            FromTransformOrigin,
            /// <summary>
            /// Uses this transform's up axis wherever the contact happens.
            /// </summary>
            LocalTransformUp,
        }
        
        private enum MagnitudeMethod
        {
            /// <summary>
            /// Outgoing speed is the player's previous speed times bounciness, clamped to
            /// relativeMagnitudeBounds.
            /// </summary>
            Relative,
            /// <summary>
            /// Outgoing speed is always absoluteMagnitude, whatever the incoming speed.
            /// </summary>
            Absolute,
        }

        [SerializeField, Tooltip("Determines the method by which the outbound direction is determined.")]
        private DirectionMethod directionMethod;
        
        [SerializeField, Tooltip("Determine the method by which the magnitude of the outbound vector is determined.")]
        private MagnitudeMethod magnitudeMethod;
        
        [SerializeField, Range(0,100), ShowIf("IsAbsolute"), Tooltip("The magnitude of the force applied on contact with this platform")]
        private float absoluteMagnitude = 10.0f;
        
        /// <summary>
        /// Values above 1 make the outgoing speed larger than the incoming one before clamping.
        /// </summary>
        [SerializeField, Range(0,2), ShowIf("IsRelative"), Tooltip("How much of the initial velocity is maintained when the player makes contact with this platform.")]
        private float bounciness = 0.5f;
        
        /// <summary>
        /// x is the lower and y the upper clamp applied to the relative speed.
        /// </summary>
        [SerializeField, MinMaxSlider(0,100), ShowIf("IsRelative"), Tooltip("Minimum and maximum magnitude values that can be achieved after bounciness factor calculation.")]
        private Vector2 relativeMagnitudeBounds = new Vector2(0, 100);

        /// <summary>
        /// Read by name in the ShowIf attributes, so the inspector shows only the fields for the
        /// chosen magnitude method.
        /// </summary>
        private bool IsRelative => magnitudeMethod == MagnitudeMethod.Relative;

        private bool IsAbsolute => magnitudeMethod == MagnitudeMethod.Absolute;

        private void OnTriggerEnter(Collider other)
        {
            if (!MathExtensions.TryGetPlayer(other, out var player)) return;

            if (directionMethod == DirectionMethod.ContactNormal)
            {
                // Only a warning; the switch below handles ContactNormal exactly like
                // FromTransformOrigin.
                Debug.LogWarning($"Repulsion platform doesn't support trigger based \"Contact Normal\" direction method, but \"{name}\" uses it.\nFalling back to FromTransformOrigin method. Please change the direction method in edit mode or disable \"Is Trigger\" on the collider.");
            }
            
            var direction = directionMethod switch
            {
                DirectionMethod.ContactNormal or DirectionMethod.FromTransformOrigin => MathExtensions.GetVectorDifference(transform.position, player.Mover.CenterPoint).normalized,
                DirectionMethod.LocalTransformUp => transform.up,
                _ => throw new ArgumentOutOfRangeException(),
            };

            ApplyRepulsion(player, direction);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!MathExtensions.TryGetPlayer(collision, out var player)) return;
            
            // Seed for the aggregate; for two contacts both with normal (0,1,0) the sum is
            // (0,-2,0), which normalizes to (0,-1,0). If the normals cancel out, the normalized
            // sum is zero and the player ends with zero velocity.
            var directionAggregate = Vector3.zero;
            var direction = directionMethod switch
            {
                DirectionMethod.ContactNormal => collision.contacts.Aggregate(directionAggregate, (current, contact) => current - contact.normal).normalized,
                DirectionMethod.FromTransformOrigin => MathExtensions.GetVectorDifference(transform.position, player.Mover.CenterPoint).normalized,
                DirectionMethod.LocalTransformUp => transform.up,
                _ => throw new ArgumentOutOfRangeException(),
            };

            ApplyRepulsion(player, direction);
        }

        private void ApplyRepulsion([NotNull] PlayerCore player, Vector3 direction)
        {
            // For example, with Relative, a previous speed of 30, bounciness 0.5 and bounds
            // (0,100), the speed is 15; with bounds (20,100) it is raised to 20.
            var magnitude = magnitudeMethod switch
            {
                MagnitudeMethod.Relative => Mathf.Clamp(player.Mover.PreviousVelocity.magnitude * bounciness,
                    relativeMagnitudeBounds.x,
                    relativeMagnitudeBounds.y),
                MagnitudeMethod.Absolute => absoluteMagnitude,
                _ => throw new ArgumentOutOfRangeException(),
            };
            
            // Normalizing again makes the final speed equal the magnitude exactly; the player's
            // current velocity is replaced, not added to.
            player.Mover.SetImmediateVelocity(direction.normalized * magnitude);
        }
    }
}
