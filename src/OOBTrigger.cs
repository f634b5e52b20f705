/*
 * Reports the player entering and leaving this collider's trigger volume to the referenced
 * OOBController, which counts the player as out of bounds while any such trigger holds them.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Out of Bounds/Out of Bounds Trigger")]
    [RequireComponent(typeof(Collider))]
    public class OOBTrigger : MonoBehaviour
    {
        /// <summary>
        /// ValidateInput only flags a missing controller in the inspector; the trigger callbacks
        /// still use the controller directly.
        /// </summary>
        [SerializeField] [ValidateInput(nameof(HasController), "OOBTriggers need to reference an OOBController.")]
        private OOBController controller;

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                controller.SubscribeTrigger(this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                controller.UnsubscribeTrigger(this);
            }
        }

        private bool HasController()
        {
            return controller != null;
        }
    }
}
