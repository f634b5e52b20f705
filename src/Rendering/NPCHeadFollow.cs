/*
 * Turns an NPC's head bone toward the player's view point each late frame, capped at a maximum
 * angle and smoothed. When requireTrigger is set, it tracks only while the player is inside this
 * object's trigger. The target is looked up from PlayerCore until a player exists.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    public class NPCHeadFollow : MonoBehaviour
    {
        [SerializeField] private bool followActive = true;
        [SerializeField] private bool requireTrigger = true;
        [SerializeField] private Transform neckBone;
        [SerializeField] private Transform headBone;
        [SerializeField] private float headMaxTurnAngle;
        [SerializeField] private float headTrackingSpeed;
        [Tooltip("Offset for look rotation.")]
        [SerializeField] private Vector3 lookOffset = Vector3.zero;
        [Tooltip("Offset for what point the NPC is looking at.")]
        [SerializeField] private Vector3 lookTargetOffset = Vector3.zero;

        private Transform target;
        private Quaternion currentLookRotation;
        private bool inRange;

        void Start()
        {
            if (target == null && PlayerCore.Instance != null)
            {
                target = PlayerCore.Instance.ViewPoint;
                currentLookRotation = headBone.localRotation;
            }
        }

        private void LateUpdate()
        {
            if (!followActive) return;
            // Start is retried here because the player may not exist yet when this component
            // starts.
            if (target == null)
            {
                Start();
                if (target == null) return;
            }

            Vector3 direction = target.position - headBone.position + lookTargetOffset;
            Vector3 inputLookDirection = headBone.InverseTransformDirection(direction);
            // Caps the turn at headMaxTurnAngle degrees from the bone's forward axis; a cap of
            // zero keeps the head looking straight ahead.
            Vector3 angleLimitedLookDirection = Vector3.RotateTowards(Vector3.forward, inputLookDirection, Mathf.Deg2Rad * headMaxTurnAngle, 0f);
            
            Quaternion look = Quaternion.LookRotation(angleLimitedLookDirection, Vector3.up);
            look *= Quaternion.Euler(lookOffset);

            if (requireTrigger && !inRange)
            {
                // Out of range, the target becomes the bone's local rotation as it stands this
                // frame, so the head eases back toward it.
                look = headBone.localRotation;
            }   

            // Frame-rate independent smoothing: speed 5 at 60 fps covers 1 - e^(-0.083) ≈ 0.08 of
            // the remaining turn each frame.
            currentLookRotation = Quaternion.Slerp(currentLookRotation, look, 1f - Mathf.Exp(-headTrackingSpeed * Time.deltaTime));
            headBone.localRotation = currentLookRotation;
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                inRange = true;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                inRange = false;
            }
        }
    }
}
