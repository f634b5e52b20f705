/*
 * Keeps the object's forward axis turned toward its rigidbody's direction of travel, easing each
 * late update with a 0.1 second smoothing time.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public class PointTowardsVelocity : MonoBehaviour
    {
        [SerializeField] private Rigidbody rb;
        
        private Vector3 targetVector;
        private Vector3 smoothedVector;
        private Vector3 vectorVelocity;

        private void Start()
        {
            smoothedVector = transform.up;
            targetVector = transform.up;
        }

        private void LateUpdate()
        {
            // Below this speed the last target is kept, so a nearly stopped body holds its
            // heading.
            if (rb.velocity.magnitude > 0.001f)
            {
                targetVector = rb.velocity;
            }

            smoothedVector = Vector3.SmoothDamp(smoothedVector, targetVector, ref vectorVelocity, 0.1f);
            
            transform.rotation = Quaternion.LookRotation(smoothedVector);
        }
    }
}
