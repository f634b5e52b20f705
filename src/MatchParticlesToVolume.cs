/*
 * Resizes this particle system's emitter into a box the size of a renderer's bounds, so particles
 * fill that volume. The resize runs at Start and from an inspector button.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [RequireComponent(typeof(ParticleSystem))]
    public class MatchParticlesToVolume : MonoBehaviour
    {
        [SerializeField]
        private Renderer baseVolume;

        private void Start()
        {
            if (baseVolume == null)
            {
                // With no renderer assigned, it uses the first one found on its parents.
                baseVolume = transform.parent != null ? transform.parent.GetComponentInParent<Renderer>() : null;
            }
            UpdateParticleBounds();
        }

        /// <summary>
        /// The button lets the box be refitted in the editor after the volume changes.
        /// </summary>
        [Button]
        private void UpdateParticleBounds()
        {
            if (baseVolume == null)
            {
                return;
            }
            // The shape module is a struct, but its setters write to the particle system itself.
            var shape = GetComponent<ParticleSystem>().shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            // Renderer.bounds is a world-space box, so the emitter takes the size of the
            // renderer's axis-aligned bounds.
            shape.scale = baseVolume.bounds.size;
        }
    }
}
