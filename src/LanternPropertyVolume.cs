/*
 * Trigger volume that changes the lantern's radius while the player is inside it. When the player
 * enters, it either pushes itself onto LanternPropertyDirector as the current volume or, with
 * radius control off, only sets the director's default radius and timing. Leaving the volume or
 * disabling it takes it back off.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// A special area in a level where aspects of the lantern will temporarily change.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class LanternPropertyVolume : MonoBehaviour
    {
        /// <summary>
        /// Only takes effect when the volume actually leaves the director's list on exit or
        /// disable; its radius then becomes the fallback.
        /// </summary>
        [Tooltip(
            "When true set this volume's radius as the permanent radius for the lantern in this scene when the player is in no other volume.")]
        [SerializeField]
        [ShowIf(nameof(changeRadius))]
        [Label("Set as Default Radius")]
        private bool keepRadius;

        [Header("Property")]
        [Tooltip(
            "When true control the lantern's radius while within this volume until the player leaves it.")]
        [SerializeField]
        [Label("Control Radius in Volume")]
        private bool changeRadius = true;

        /// <summary>
        /// Target radius for the lantern, limited to 0 to 10 in the inspector.
        /// </summary>
        [Header("Value")]
        [SerializeField]
        [Range(0f, 10f)]
        private float radius = 4f;

        /// <summary>
        /// Smoothing time given to the director, used both while inside and for the fallback after
        /// leaving.
        /// </summary>
        [SerializeField]
        [Range(0f, 10f)]
        private float interpolationTime = 1f;

        public bool KeepRadius
        {
            get => keepRadius;
        }

        public float Radius
        {
            get => radius;
        }

        public float InterpolationTime
        {
            get => interpolationTime;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Colliders that do not resolve to the player are ignored.
            if (!other.TryGetPlayer(out PlayerCore _))
            {
                return;
            }

            if (changeRadius)
            {
                LanternPropertyDirector.ActivateVolume(this);
            }
            else
            {
                // Makes the radius the new default immediately, with nothing undone on exit.
                LanternPropertyDirector.SetDefaultValue(this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.TryGetPlayer(out PlayerCore _))
            {
                return;
            }

            // Also runs for volumes that only set defaults; the director then stores their timing
            // but has nothing to remove.
            LanternPropertyDirector.DeactivateVolume(this);
        }

        private void OnDisable()
        {
            LanternPropertyDirector.DeactivateVolume(this);
        }
    }
}
