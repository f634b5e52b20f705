/*
 * Links two trigger volumes so the player is moved from one hall to its exit while keeping their
 * position relative to the hall, optionally turned about Y together with their velocity and view.
 * Teleport marks the exit hall as already teleported so arriving inside it does not send the
 * player straight back, and leaving a hall's trigger clears that flag. On leaving through the side
 * opposite exitDirection, UTurn moves the player across with no rotation. The public overloads act
 * on the PlayerCore singleton so events can call them.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Rendering
{
    public class EuclidHall : MonoBehaviour
    {
        [BoxGroup("Components")]
        [SerializeField, Required, Tooltip("The teleport destination for this EuclidHall.")]
        private EuclidHall exit;
        
        [BoxGroup("Mechanics")]
        [SerializeField, Tooltip("When true teleport the player when their collider is found within \"OnTriggerEnter\"")]
        private bool useTrigger;
        [BoxGroup("Mechanics")]
        [SerializeField, Tooltip("The direction the player is expected to face when teleporting to the exit.")]
        private Vector3 exitDirection;
        [BoxGroup("Mechanics")]
        [SerializeField, Tooltip("How much to rotate the player about the Y axis when the teleport occurs."), Range(-180f, 180f)]
        private float exitRotationOffset;

        [Foldout("Events"), SerializeField]
        private UnityEvent onTeleport;
        
        private Vector3 offset;
        private bool hasTeleported;

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawRay(transform.position, exitDirection);
        }

        private void Start()
        {
            // Only reports a missing exit; the component stays active.
            if (exit == null)
            {
                Debug.LogError("Euclid Hall component on \"" + gameObject.name + "\" has no exit!", gameObject);
                return;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (useTrigger && other.TryGetPlayer(out PlayerCore player))
            {
                Teleport(player);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.TryGetPlayer(out PlayerCore player))
            {
                return;
            }

            // Clears the guard set by the other hall's Teleport, so the player can use this hall
            // again after walking out of it.
            hasTeleported = false;
            
            PlayerMover playerMover = player.Mover;
            offset = playerMover.transform.position - transform.position;

            // A negative dot product means the player left on the side facing away from
            // exitDirection.
            if (useTrigger && Vector3.Dot(offset, exitDirection) < 0)
            {
                UTurn(playerMover);
            }
        }

        public void Teleport()
        {
            if (PlayerCore.Instance)
                Teleport(PlayerCore.Instance);
        }

        public void UTurn()
        {
            if (PlayerCore.Instance)
                UTurn(PlayerCore.Instance.Mover);
        }

        private void Teleport(PlayerCore player)
        {
            if (hasTeleported) return;
            
            PlayerMover playerMover = player.Mover;
            PlayerViewer playerViewer = player.Viewer;
            
            offset = playerMover.transform.position - transform.position;
            // Set on the exit before moving, so the exit's own Teleport returns early if the move
            // triggers it.
            exit.hasTeleported = true;
            
            Quaternion rot = Quaternion.Euler(0, exitRotationOffset, 0);
            // The offset is turned by the same yaw as the exit rotation; 90 degrees turns (1, 0,
            // 0) into (0, 0, -1).
            offset = rot * offset;
            
            playerMover.Teleport(exit.transform.position + offset, true, true);

            // Rotations under 0.1 degrees skip turning the velocity and view.
            if (Mathf.Abs(exitRotationOffset) >= 0.1f)
            {
                Vector3 currentVelocity = playerMover.Velocity;
                Vector3 newVelocity = Quaternion.AngleAxis(exitRotationOffset, Vector3.up) * currentVelocity;
                
                playerMover.SetImmediateVelocity(newVelocity);
                RotationValue rotValue = RotationValue.GetRotationValueFromForward(CameraController.MainBrain.transform.forward);
                playerViewer.ImmediatelySetRotation(rotValue.cameraAngle, rotValue.playerRotation + exitRotationOffset);
            }
            
            onTeleport.Invoke();
        }
        
        private void UTurn(PlayerMover mover)
        {
            offset = mover.transform.position - transform.position;
            mover.Teleport(exit.transform.position + offset, true, true);
        }
    }
}
