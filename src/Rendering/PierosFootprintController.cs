/*
 * Wakes a group of animated characters when the player enters this trigger and puts them back to
 * sleep on exit. While they are awake, each head bone turns toward the player's view point within
 * a capped angle. At start, each animator is desynced with a random Offset parameter and playback
 * speed.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    public class PierosFootprintController : MonoBehaviour
    {
        [SerializeField] private float headMaxTurnAngle;
        [SerializeField] private float lookSpeed = 2f;
        [SerializeField] private Animator[] anims;
        [SerializeField] private Transform[] headbones;
        
        private Quaternion[] headRotations;
        private bool awake;
        private static readonly int OffsetID = Animator.StringToHash("Offset");
        private static readonly int SleepID = Animator.StringToHash("Sleep");
        private static readonly int WakeupID = Animator.StringToHash("Wakeup");

        private Transform playerViewPoint;
        void Start()
        {
            headRotations = new Quaternion[headbones.Length];
            // Falls back to the main camera when there is no player.
            playerViewPoint = PlayerCore.Instance ? PlayerCore.Instance.ViewPoint : CameraController.MainCamera.transform;
            foreach (var a in anims)
            {
                a.SetFloat(OffsetID, Random.Range(0f, 1f));
                a.speed = Random.Range(0.8f, 1.3f);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            
            foreach (var a in anims)
            {
                // Clearing the opposite trigger stops a queued Sleep from firing after Wakeup; the
                // exit handler mirrors this.
                a.ResetTrigger(SleepID);
                a.SetTrigger(WakeupID);
            }

            awake = true;
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            
            foreach (var a in anims)
            {
                a.ResetTrigger(WakeupID);
                a.SetTrigger(SleepID);
            }
            
            awake = false;
        }

        private void LateUpdate()
        {
            for (int i = 0; i < headbones.Length; i++)
            {
                Transform headbone = headbones[i];
                
                if (awake)
                {
                    Quaternion currentLookRotation = headRotations[i];
                    // Resetting to identity makes the bone's axes match world axes, so the angle
                    // cap below is measured from world forward rather than from the animated pose.
                    headbone.rotation = Quaternion.identity;
                    Vector3 direction = playerViewPoint.position - headbone.position;
                    Vector3 inputLookDirection = headbone.InverseTransformDirection(direction);
                    Vector3 angleLimitedLookDirection = Vector3.RotateTowards(Vector3.forward, inputLookDirection, Mathf.Deg2Rad * headMaxTurnAngle, 0f);
                    
                    Quaternion look = Quaternion.LookRotation(headbone.TransformDirection(angleLimitedLookDirection));

                    // Blends from last frame's stored rotation, because the identity reset above
                    // discarded it.
                    headbone.rotation = Quaternion.Slerp(currentLookRotation, look, 1f - Mathf.Exp(-lookSpeed * Time.deltaTime));
                }

                // We have to update the rotation value so Pieros doesn't get his head wonkified.
                headRotations[i] = headbone.rotation;
            }
        }
    }
}
