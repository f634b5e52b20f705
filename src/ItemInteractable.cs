/*
 * On trigger, asks the required ItemPickupEmitter to attempt a pickup and disables interaction
 * only when the attempt succeeds, so a failed pickup can be tried again after the cooldown.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Item pickup emitter that inherits from <see cref="Interactable"/>.
    /// </summary>
    [RequireComponent(typeof(ItemPickupEmitter))]
    public class ItemInteractable : Interactable
    {
        protected ItemPickupEmitter itemPickup;

        protected override void Awake()
        {
            base.Awake();
            itemPickup = GetComponent<ItemPickupEmitter>();
        }

        protected override void OnTrigger()
        {
            if (itemPickup.TryPickup())
                SetInteractEnabled(false);
        }
    }
}
