/*
 * Picks, each frame, the best CrowMagnetTarget in front of the player's view, highlights it, and
 * pulls the player to a point on its ring when the CrowMagnet button is pressed. Update calls
 * UpdateTarget, which scores the candidates in GetBestTarget and switches the highlight with
 * SetTargetState. It then starts MoveToTarget on PlayerCore, so the coroutine's lifetime follows
 * that object. The shared isGrappling flag makes GetBestTarget return null and blocks new pulls
 * until the move ends. The move drives the mover through a helper transform that is created in
 * Start and destroyed in OnDestroy.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4
{
    public class CrowMagnetEquipment : MonoBehaviour
    {
        [Header("Targeting")]
        [SerializeField, Range(0, 180f)]
        [Tooltip("The maximum acceptable angle from the player crosshair to the destination.")]
        private float angleTolerance = 60f;
        /// <summary>
        /// Targets at exactly this distance or farther are skipped, because the check uses &gt;=.
        /// </summary>
        public const float DistanceTolerance = 20f;
        [SerializeField, Min(0.02f)]
        [Tooltip("The time, in seconds, it takes for the player to get to the destination.")]
        private float timeToTarget = 0.5f;
        [SerializeField]
        private LayerMask layerMask;
        [SerializeField]
        private TravelMode travelMode;

        [Header("Visuals")]
        [SerializeField]
        private SpriteRenderer tempVisual;

        private Player player;
        private PlayerCore playerCore;
        private const string InputGuideIsTargetingKey = "crow_guide_targeting";
        private const string InputGuidePulledKey = "crow_guide_pulled";

        /// <summary>
        /// The mover follows this transform. Velocity mode slides it toward the destination each
        /// frame.
        /// </summary>
        private GameObject lerpGameObject;
        private bool isGrappling;
        private CrowMagnetTarget currentTarget;
        
        private void Start()
        {
            lerpGameObject = new GameObject("Crow Magnet Lerp Transform");
            playerCore = transform.root.GetComponent<PlayerCore>();
            player = ReInput.players.GetPlayer(0);
        }
        /// <summary>
        /// Clears the highlight and the targeting guide flag; isGrappling and any running pull are
        /// left alone.
        /// </summary>
        private void OnDisable()
        {
            if (currentTarget != null)
            {
                currentTarget.SetTargetState(false);
                currentTarget = null;
            }
            InputGuide.SetSaveKey(InputGuideIsTargetingKey, false);
        }
        private void OnDestroy()
        {
            if (lerpGameObject)
            {
                Destroy(lerpGameObject);
            }
        }

        private void Update()
        {
            UpdateTarget();

            // A pull needs control to be enabled, no pull already running, a current target, and a
            // fresh button press.
            if (playerCore.ControlEnabled && !isGrappling && currentTarget != null && player.GetButtonDown((int)PlayerKeyAction.CrowMagnet))
            {
                playerCore.StartCoroutine(MoveToTarget(currentTarget));
                InputGuide.SetSaveKey(InputGuidePulledKey, true);
            }

            InputGuide.SetSaveKey(InputGuideIsTargetingKey, currentTarget != null);
        }

        private IEnumerator MoveToTarget(CrowMagnetTarget target)
        {
            if (target == null)
            {
                yield break;
            }
            try
            {
                isGrappling = true;
                Vector3 start = playerCore.Mover.Position;
                // The destination is computed once from the start position, so the pull doesn't
                // track a target that moves during it.
                Vector3 destination = target.GetPositionOnRing(start);
                switch (travelMode)
                {
                    case TravelMode.LerpTarget:
                        lerpGameObject.transform.position = destination;
                        playerCore.Mover.SetMoveTarget(lerpGameObject.transform, 1f / timeToTarget, false);
                        target.OnStartGrapple();

                        // Ends the wait at 1.5 s, once within 0.1 m, or when something else
                        // replaces the mover's target.
                        float safetyTimer = 0f;
                        while (
                            playerCore.Mover.LerpTarget == lerpGameObject.transform &&
                            Vector3.Distance(playerCore.Mover.Position, playerCore.Mover.LerpTarget.position) > 0.1f &&
                            safetyTimer < 1.5f)
                        {
                            safetyTimer += Time.deltaTime;
                            yield return null;
                        }
                        playerCore.Mover.ClearMoveTarget();
                        break;
                    case TravelMode.Velocity:
                        float distance = Vector3.Distance(start, destination);
                        // Starting speed comes from the current velocity, clamped between 2 and
                        // twice the sprint speed. The speed then accelerates toward speedGoal by
                        // speedGoal per second. With distance 10 and timeToTarget 0.5, speedGoal
                        // is 40.
                        float speed = Mathf.Clamp(
                            playerCore.Mover.Velocity.magnitude,
                            2f,
                            playerCore.Config.SprintSpeed * 2f);
                        float speedGoal = distance / timeToTarget * 2f;
                        lerpGameObject.transform.position = start;
                        playerCore.Mover.SetMoveTarget(lerpGameObject.transform, 25f, false);
                        target.OnStartGrapple();
                        
                        safetyTimer = 0f;
                        // The arrival radius is min(speed × 0.045, 0.5): 0.5 at speed 40 and 0.225
                        // at speed 5.
                        while (
                            playerCore.Mover.LerpTarget == lerpGameObject.transform &&
                            Vector3.Distance(playerCore.Mover.Position, destination) >
                            Math.Min(speed * 0.045f, 0.5f) &&
                            safetyTimer < 1.5f)
                        {
                            speed = Mathf.MoveTowards(speed, speedGoal, speedGoal * Time.deltaTime);
                            lerpGameObject.transform.position = Vector3.MoveTowards(
                                lerpGameObject.transform.position,
                                destination,
                                speed * Time.deltaTime);

                            safetyTimer += Time.deltaTime;
                            yield return null;
                        }

                        playerCore.Mover.ClearMoveTarget();
                        // The exit velocity points from start to destination and is capped at four
                        // times the sprint speed. It is applied again after the next fixed update.
                        ApplyExitVelocity(destination, start, speed);
                        yield return new WaitForFixedUpdate();
                        ApplyExitVelocity(destination, start, speed);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                isGrappling = false;
                target.OnEndGrapple();
            }
        }

        private void ApplyExitVelocity(Vector3 destination, Vector3 start, float speed)
        {
            playerCore.Mover.SetImmediateVelocity(
                (destination - start).normalized *
                Mathf.Min(speed, playerCore.Config.SprintSpeed * 4f));
        }

        /// <summary>
        /// Calls SetTargetState only when the choice changes, so a target that stays selected isn't
        /// re-notified every frame.
        /// </summary>
        private void UpdateTarget()
        {
            CrowMagnetTarget newTarget = GetBestTarget();
            bool newTargetFlag = newTarget != currentTarget;

            if (newTargetFlag && currentTarget != null)
            {
                currentTarget.SetTargetState(false);
            }

            if (newTargetFlag && newTarget != null)
            {
                newTarget.SetTargetState(true);
            }

            currentTarget = newTarget;

            tempVisual.material.color = currentTarget == null ? Color.white : Color.green;
        }

        /// <summary>
        /// Score = angle in degrees + distance in metres, and the lowest score wins. At 10° and 8 m
        /// the score is 18, which loses to 3° and 12 m at 15. The raycast runs only for candidates
        /// that beat the current best, and because the comparison is strict, an unobstructed later
        /// candidate with an equal score replaces the earlier one.
        /// </summary>
        private CrowMagnetTarget GetBestTarget()
        {
            if (isGrappling)
            {
                return null;
            }
            Vector3 viewPoint = playerCore.ViewPoint.position;
            Vector3 viewForward = playerCore.ViewPoint.forward;
            float closestDifference = float.MaxValue;
            CrowMagnetTarget finalTarget = null;
            foreach (CrowMagnetTarget crowMagnetTarget in CrowMagnetTarget.Targets)
            {
                if (!crowMagnetTarget.IsActive) continue;

                Vector3 magnetPosition = crowMagnetTarget.MagnetPosition;
                Vector3 vectorToDestination = magnetPosition - viewPoint;

                float distanceToDestination = Vector3.Distance(viewPoint, magnetPosition);
                if (distanceToDestination >= DistanceTolerance) continue;

                float angleToDestination = Vector3.Angle(viewForward, vectorToDestination);
                if (angleToDestination > angleTolerance) continue;

                float angleWhole = angleToDestination + distanceToDestination;
                if (angleWhole > closestDifference) continue;

                // Once we know we have the best possible candidate, raycast for obstructions
                Vector3 ringPoint =
                    magnetPosition + crowMagnetTarget.transform.up * 0.7f -
                    playerCore.ViewPoint.position;
                
                if (Physics.Raycast(
                        playerCore.ViewPoint.position,
                        ringPoint.normalized,
                        ringPoint.magnitude - 0.5f,
                        layerMask,
                        QueryTriggerInteraction.Ignore)) continue;

                finalTarget = crowMagnetTarget;
                closestDifference = angleWhole;
            }
            return finalTarget;
        }

        private enum TravelMode
        {
            LerpTarget = 0,
            Velocity = 1,
        }
    }
}
