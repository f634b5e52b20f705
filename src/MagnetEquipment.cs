/*
 * Pulls the player toward a magnet point while the secondary equipment button is held. Each
 * physics step it ramps an acceleration between its bounds, picks the nearest MagnetTarget in
 * front of the view, and applies an impulse toward that target through the player's mover. A
 * target is chosen even while the button is up, so the targeted state of the targets is refreshed
 * every step.
 */
using ObraNex.ENA4.Rendering;
using Rewired;
using UnityEngine;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4
{
    public class MagnetEquipment : MonoBehaviour
    {
        [Header("Force Config")]
        [SerializeField]
        [Tooltip("The max speed of the magnet impulse.")]
        [Range(0, 100)]
        private float speed = 10f;

        [SerializeField]
        [Tooltip("The minimum and maximum rate at which the impulse moves the player towards the magnet.")]
        private Vector2 accelerationBounds = new Vector2(0f, 40f);

        [SerializeField]
        [Tooltip("The rate at which the acceleration changes between bounds while active.")]
        [Range(0, 100)]
        private float jerk = 20f;

        [Header("Targeting")]
        [SerializeField]
        [Range(0, 180)]
        private float angleTolerance = 60;

        [SerializeField]
        [Range(0, 100)]
        private float distanceTolerance = 25;

        private float acceleration;

        private Rewired.Player player;

        private PlayerCore playerCore;

        private void Start()
        {
            // The player is found on the root object this equipment sits under.
            playerCore = transform.root.GetComponent<PlayerCore>();
            player = ReInput.players.GetPlayer(0);
        }

        private void FixedUpdate()
        {
            bool isMagnetEnabled = player.GetButton(ActionID.EquipmentUseSecondary);

            // Changes by jerk per second: with the defaults, going from 0 to 40 takes 2 seconds of
            // holding, and releasing drains it at the same rate.
            acceleration = Mathf.MoveTowards(acceleration,
                                             isMagnetEnabled ? accelerationBounds.y : accelerationBounds.x,
                                             Time.deltaTime * jerk);

            MagnetTarget target = GetTarget();

            if (isMagnetEnabled && target != null)
            {
                // The direction is a unit vector from the view point to the magnet, so
                // acceleration alone sets the impulse size; speed is passed to ApplyImpulse as a
                // separate argument.
                var impulseVelocity = (target.MagnetPosition - playerCore.ViewPoint.position).normalized;

                playerCore.Mover.ApplyImpulse(impulseVelocity * Time.deltaTime * acceleration, speed);
            }
        }

        private MagnetTarget GetTarget()
        {
            Vector3 sourcePosition = playerCore.ViewPoint.position;
            Vector3 dir = playerCore.ViewPoint.forward;

            // Shrinks to each accepted target's distance, so a later target must be strictly
            // closer to replace it.
            float targetRange = distanceTolerance;
            MagnetTarget rTarget = null;
            foreach (var target in MagnetTarget.Targets)
            {
                // Every registered target is cleared first, so at most one ends up marked.
                target.SetTargetedState(false);

                var targetPosition = target.MagnetPosition;
                var targetDistance = Vector3.Distance(sourcePosition, targetPosition);
                if (targetDistance >= targetRange)
                {
                    continue;
                }

                // Angle in degrees between view forward and the direction to the target; with 60,
                // a target up to 60 degrees off-centre qualifies.
                float angle = Vector3.Angle(dir, targetPosition - sourcePosition);
                if (angle > angleTolerance)
                {
                    continue;
                }

                rTarget = target;
                targetRange = targetDistance;
            }

            if (rTarget != null)
            {
                rTarget.SetTargetedState(true);
            }

            return rTarget;
        }
    }
}
