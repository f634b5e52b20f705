using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    [RequireComponent(typeof(Collider))]
    public class PlayerSurfaceEffect : MonoBehaviour
    {
        [SerializeField]
        private GameObject effectPrefab;

        [SerializeField]
        private Vector3 offset = Vector3.zero;

        /// <summary>
        /// Trigger and collision entry both spawn the effect, so a collider used either way works;
        /// the effect goes at the player's position, not at the contact point.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                CreateEffect(PlayerCore.Instance.Mover.Position);
            }
        }

        private void OnCollisionEnter(Collision other)
        {
            if (other.collider.CompareTag("Player"))
            {
                CreateEffect(PlayerCore.Instance.Mover.Position);
            }
        }

        /// <summary>
        ///     Creates an instance of the attached effect, positioning it at the provided worldposition.
        ///     Ideally positioned at the origin of the waking.
        /// </summary>
        private void CreateEffect(Vector3 worldPosition)
        {
            // A fresh copy is made on every contact and is never parented or destroyed here.
            GameObject trailCopy = Instantiate(effectPrefab);
            trailCopy.transform.position = worldPosition + offset;
        }
    }
}
