/*
 * Picks one mannequin variant by weight at start and applies it to the sibling WanderWithinBounds.
 * It then disables one random limb renderer if any are listed and destroys this component, so the
 * pick happens once.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ObraNex.ENA4
{
    [RequireComponent(typeof(WanderWithinBounds))]
    public class WanderingMannequinPicker : MonoBehaviour
    {
        [FormerlySerializedAs("mannequins")]
        [SerializeField]
        private WanderWithinBounds.WeightedWanderValues[] mannequinTypes;

        [SerializeField]
        private SkinnedMeshRenderer[] removableMannequinLimbs;

        private WanderWithinBounds wander;

        private void Start()
        {
            wander = GetComponent<WanderWithinBounds>();

            int index = GetRandomWeightedIndex();
            wander.SetValues(mannequinTypes[index]);
            if (removableMannequinLimbs.Length != 0)
            {
                // Range's int upper bound is exclusive.
                removableMannequinLimbs[UnityEngine.Random.Range(0, removableMannequinLimbs.Length)].enabled =
                    false;
            }

            Destroy(this);
        }

        private int GetRandomWeightedIndex()
        {
            if (mannequinTypes == null || mannequinTypes.Length == 0)
            {
                throw new IndexOutOfRangeException($"There are no mannequin types available for Mannequin \"{name}\"");
            }

            // Example: weights 1 and 3 sum to 4; a draw of 2.5 passes the running total 1, then
            // reaches 4, which exceeds 2.5, and returns index 1.
            float sum = mannequinTypes.Sum(values => values.Weight);

            float currentWeight = 0f;
            float random = UnityEngine.Random.Range(0, sum);

            for (int i = 0; i < mannequinTypes.Length; i++)
            {
                WanderWithinBounds.WeightedWanderValues mannequin = mannequinTypes[i];
                currentWeight += mannequin.Weight;

                if (currentWeight > random)
                {
                    return i;
                }
            }

            // Unity's float Random.Range can return exactly sum, which no running total exceeds,
            // so the last index serves as the fallback.
            return mannequinTypes.Length - 1;
        }
    }
}
