using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// A pile of keys.
    ///
    /// This object manages the pile sizes, as well as activating and deactivating the pile objects when the player
    /// interacts with this object.
    /// </summary>
    [RequireComponent(typeof(CapsuleCollider))]
    public class KeyboardAbyssKeyPile : Interactable
    {
        [PublicAPI]
        private enum PileSize
        {
            Small,
            Medium,
            Large
        }

        [SerializeField] private PileSize startingSize = PileSize.Large;

        [SerializeField]
        [Tooltip("Key Pile Array; Limited to 3 objects; Order: Small Medium Large")]
        private List<GameObject> piles = new List<GameObject>();

        private int currentPile;
        private CapsuleCollider capsuleCollider;
        
        protected override void Start()
        {
            base.Start();

            capsuleCollider = GetComponent<CapsuleCollider>();
            // The enum value doubles as the list index, so the list order must be Small, Medium,
            // Large.
            SetActiveByIndex((int)startingSize);
        }

        private void OnValidate()
        {
            // Re-sync pile sizes
            if (piles.Count > 2)
            {
                capsuleCollider = GetComponent<CapsuleCollider>();
                SetActiveByIndex((int)startingSize);
            }
        }

        private void SetActiveByIndex(int index)
        {
            currentPile = index;

            for (var i = 0; i < piles.Count; i++)
            {
                piles[i].SetActive(i == index);
            }

            UpdateCollider();
        }

        private void UpdateCollider()
        {
            // Each pile object needs a Renderer; its world bounds set the collider's size.
            var target = piles[currentPile].GetComponent<Renderer>();

            // Uses 0.3 of the x and z bounds, ignoring y; a 10 by 10 footprint gives a radius of
            // about 4.24.
            capsuleCollider.radius = Vector3.Magnitude(Vector3.Scale(target.bounds.size , new Vector3(0.3f, 0.0f, 0.3f)));
            capsuleCollider.height = target.bounds.size.y + 8; // +8 accounts for the height of the suitcase we want the player to climb atop of.
            // World-space bounds center made relative by subtracting position, which holds only
            // while the object is unrotated and unscaled.
            capsuleCollider.center = target.bounds.center - transform.position;
        }

        protected override void OnTrigger()
        {
            DecreasePileSize();
        }

        private void DecreasePileSize()
        {
            // After the last pile is removed currentPile stays at -1, so further triggers do
            // nothing.
            if (currentPile <= -1) return; // Pile is already empty

            if (currentPile == 0)
            {
                // Turns off the collider instead of resizing it, since there is no smaller pile to
                // fit.
                capsuleCollider.enabled = false;
                piles[currentPile].SetActive(false);

                currentPile--;
                return;
            }

            piles[currentPile].SetActive(false);
            currentPile--;
            piles[currentPile].SetActive(true);

            UpdateCollider();
        }
    }
}
