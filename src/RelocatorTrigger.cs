/*
 * Relocates the player when a collider or rigidbody carrying PlayerCore enters this object's
 * trigger or collision, with each route switchable by its own flag.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Relocator/Trigger Relocator")]
    public class RelocatorTrigger : PlayerRelocator
    {
        [SerializeField]
        private bool relocateOnTriggerEnter = true;

        [SerializeField]
        private bool relocateOnCollisionEnter = true;

        private void OnTriggerEnter(Collider other)
        {
            // isRelocating comes from PlayerRelocator and keeps a second contact from starting
            // another relocation while one is running.
            if (relocateOnTriggerEnter && !isRelocating && other.TryGetComponent(out PlayerCore player))
            {
                RelocatePlayer(player);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (relocateOnCollisionEnter && !isRelocating && collision.rigidbody.TryGetComponent(out PlayerCore player))
            {
                RelocatePlayer(player);
            }
        }
    }
}
