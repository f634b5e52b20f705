/*
 * Ring-shaped walk area around this transform: picks a random yaw and a distance between MinRadius
 * and radius.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public class WalkableCircle : WalkableBounds
    {
        [SerializeField]
        private float radius = 0.5f;

        [SerializeField]
        [Range(0f, 1f)]
        private float thickness = 1f;

        /// <summary>
        /// A thickness of 1 gives a full disc with MinRadius 0; radius 0.5 with thickness 0.4 gives
        /// MinRadius 0.3.
        /// </summary>
        private float MinRadius => Mathf.Lerp(radius, 0f, thickness);

        public override Vector3 GetRandomPosition()
        {
            Vector3 offset = Quaternion.Euler(0f, Random.Range(-180f, 180f), 0f) * new Vector3(Random.Range(MinRadius, radius), 0f, 0f);
            return transform.position + offset;
        }

        private void OnDrawGizmosSelected()
        {
        }
    }
}
