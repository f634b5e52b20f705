/*
 * Flat rectangular walk area centered on this transform and turned only by its yaw, with gizmos
 * drawing its outline.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public class WalkableBox : WalkableBounds
    {
        [SerializeField]
        private Vector2 size = Vector2.one;

        /// <summary>
        /// Drops pitch and roll so sampled points stay level.
        /// </summary>
        private Quaternion Rotation => Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);

        public override Vector3 GetRandomPosition()
        {
            // Each axis spans half of size, so a size of (4, 2) gives offsets within ±2 on x and
            // ±1 on z, matching the gizmo box.
            Vector3 offset = Rotation * new Vector3(
                Random.Range(-size.x, size.x) / 2,
                0,
                Random.Range(-size.y, size.y) / 2);

            return transform.position + offset;
        }

        private void OnDrawGizmos()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = new Color(1, 1, 1, 0.3f);
            Gizmos.DrawWireCube(Vector3.zero, new Vector3(size.x, 0, size.y));
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = new Color(1, 1, 1, 0.3f);
            Gizmos.DrawWireCube(Vector3.zero, new Vector3(size.x, 0, size.y));
        }
    }
}
