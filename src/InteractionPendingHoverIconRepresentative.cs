/*
 * Swaps an interactable's hover icon between two assets as its evaluator's pending state changes.
 * A true state selects the pending asset and false selects the not-pending one.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Interaction Pending/Hover Icon Representative")]
    public class InteractionPendingHoverIconRepresentative : InteractionPendingRepresentative
    {
        [SerializeField] private Interactable interactable = null;

        [Header("Assets")]
        [SerializeField] private UI.InteractableHoverAsset pendingAsset = default;
        [SerializeField] private UI.InteractableHoverAsset notPendingAsset = default;
        
        private void OnValidate()
        {
            // Editor-time fallback to an Interactable on the same object when none is assigned.
            if (interactable == null)
            {
                interactable = GetComponent<Interactable>();
            }
        }

        protected override void UpdateState(bool value)
        {
            if (interactable)
            {
                interactable.CustomHoverAsset = (value) ? pendingAsset : notPendingAsset;
            }
        }
    }
}
