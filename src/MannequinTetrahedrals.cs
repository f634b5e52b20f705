/*
 * Scatters the tetrahedral transforms once on Awake, parenting each to a randomly chosen
 * attachment transform and placing it at a random local offset.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace ObraNex.ENA4
{
    public class MannequinTetrahedrals : MonoBehaviour
    {
        [SerializeField]
        private Transform[] attachmentTransforms;

        [SerializeField]
        private Transform[] tetrahedrals;

        [SerializeField]
        private Vector3 maxPlacementExtents;

        [SerializeField]
        private Vector3 minPlacementExtents;

        [SerializeField]
        private Vector3 placementOffset;

        private void Awake()
        {
            foreach (Transform tetra in tetrahedrals)
            {
                tetra.SetParent(attachmentTransforms[Random.Range(0, attachmentTransforms.Length)]);
                float x = Random.Range(minPlacementExtents.x, maxPlacementExtents.x);
                float y = Random.Range(minPlacementExtents.y, maxPlacementExtents.y);
                float z = Random.Range(minPlacementExtents.z, maxPlacementExtents.z);

                // Each axis gets a random sign, so with minPlacementExtents.x 0.1 and
                // maxPlacementExtents.x 0.3 the x offset lands in -0.3..-0.1 or 0.1..0.3, never
                // nearer the parent's origin than the minimum.
                x *= Random.value > 0.5f ? 1f : -1f;
                y *= Random.value > 0.5f ? 1f : -1f;
                z *= Random.value > 0.5f ? 1f : -1f;
                tetra.localPosition = new Vector3(x, y, z);
            }
        }

    }
}
