/*
 * Throws the player back to their last safe ground position when they touch this object's trigger
 * or collider. Contact sets a look target at the impact point and starts the Relocator coroutine,
 * and isRelocating lets only one run at a time. The coroutine restricts the game context and
 * steers the player mover along an arc by moving a hidden move target each frame. It can also
 * place and fire a launcher prefab, then teleports the player to the safe spot. With no safe
 * position it hands over to a fallback PlayerRelocator; the finally block clears the flag and the
 * restriction however the coroutine ends.
 */
using System;
using System.Collections;
using FMODUnity;
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Relocator/Launch Relocator")]
    public class LaunchRelocator : MonoBehaviour
    {
        [SerializeField] private bool relocateOnTriggerEnter = true;
        [SerializeField] private bool relocateOnCollisionEnter = true;
        [SerializeField] private bool lookAtImpact = true;
        [SerializeField, Tooltip("If the player has no safe position, use this player relocator instead.")] 
        private PlayerRelocator fallbackRelocator;
        [SerializeField] [Min(0.01f)] private float launchHeight = 5.5f;
        [SerializeField] private AnimationCurve horizontalCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField, Tooltip("Prefab to spawn at launch location.")]
        private GameObject launcherPrefab;
        
        /// <summary>
        /// Spawned from launcherPrefab on the first launch and reused afterwards.
        /// </summary>
        private LaunchRelocatorLauncher launcherObject = null;

        private bool isRelocating = false;
        
        /// <summary>
        /// Helper transforms created in Awake; the mover and viewer follow them, so the player is
        /// not moved directly during the arc.
        /// </summary>
        private Transform moveTarget, lookTarget;

        private void Awake()
        {
            moveTarget = new GameObject($"{name} - Move Target").transform;
            lookTarget = new GameObject($"{name} - View Target").transform;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (relocateOnTriggerEnter && !isRelocating && other.TryGetComponent(out PlayerCore player))
            {
                // Samples a quarter unit ahead of the player, so the closest point on the collider
                // lies toward the way they were facing.
                Vector3 fwdOffset = Vector3.Normalize(PlayerCore.Instance.HorizontalPoint.forward) * 0.25f;
                lookTarget.position = GetComponent<Collider>().ClosestPoint(player.gameObject.transform.position + fwdOffset);
                RelocatePlayer(player);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (relocateOnCollisionEnter && !isRelocating && collision.rigidbody.TryGetComponent(out PlayerCore player))
            {
                Vector3 fwdOffset = Vector3.Normalize(PlayerCore.Instance.HorizontalPoint.forward) * 0.25f;
                // Uses the first contact point, shifted a quarter unit along the player's
                // horizontal facing.
                lookTarget.position = collision.GetContact(0).point + fwdOffset;
                RelocatePlayer(player);
            }
        }

        private void RelocatePlayer(PlayerCore player)
        {
            if (!isRelocating)
            {
                StartCoroutine(Relocator(player));
            }
        }

        private IEnumerator Relocator(PlayerCore player)
        {
            try
            {
                isRelocating = true;
                PlayerMover mover = player.Mover;
                PlayerViewer viewer = player.Viewer;
                if (mover.TryGetLastSafePosition(out PlayerMover.SafeLocation lastOnGroundPosition, true))
                {
                    Vector3 playerPosition = mover.Position;
                    moveTarget.position = playerPosition;
                    // The restriction is keyed by this component and removed in the finally block.
                    GameContext.SetRestriction(this, GameContext.RestrictContext.Generic);
                    mover.SetMoveTarget(moveTarget, groundingChecks: false);
                    if (lookAtImpact)
                    {
                        viewer.SetLookTarget(lookTarget);
                    }


                    if (launcherPrefab != null)
                    {
                        if(launcherObject == null)
                            launcherObject = Instantiate(launcherPrefab, lookTarget.position, Quaternion.identity).GetComponent<LaunchRelocatorLauncher>();
                        
                        launcherObject.transform.position = lookTarget.position;
                        // Yaw only: the launcher faces horizontally along the direction from the
                        // safe position to the impact point.
                        launcherObject.transform.rotation = Quaternion.Euler(new Vector3(0,
                            Quaternion.LookRotation(lookTarget.position - lastOnGroundPosition.position, Vector3.up)
                                .eulerAngles.y, 0));
                        launcherObject.TriggerLaunch();
                    }
                    
                    // Vertical speed needed to cover the height difference between the player and
                    // the safe point. launchHeight is added on top, so a computed 3 plus the
                    // default 5.5 gives a peak target of 8.5.
                    float verticalVelocity = MathExtensions.GetVerticalVelocityToHeight(playerPosition.y, lastOnGroundPosition.position.y, Physics.gravity.y);

                    float peakTarget = verticalVelocity + launchHeight;

                    // Gives the launch velocity and flight time. Only the vertical part and the
                    // time are used below; the horizontal path comes from the curve.
                    Vector3 velocity = MathExtensions.GetVelocityToPointByVertical(playerPosition, lastOnGroundPosition.position, peakTarget, Physics.gravity.y, out float timeToTarget);
                    Vector3 horizontalA = new Vector3(playerPosition.x, 0, playerPosition.z);
                    Vector3 horizontalB = new Vector3(lastOnGroundPosition.position.x, 0, lastOnGroundPosition.position.z);

                    float yPosition = playerPosition.y;
                    float timer = 0f;

                    // Each frame, the horizontal position lerps from start to safe point along
                    // horizontalCurve by the elapsed fraction, while height integrates vertical
                    // velocity under gravity. MoveTowards stops the timer at exactly timeToTarget
                    // on the last frame.
                    while (timer < timeToTarget)
                    {
                        timer = Mathf.MoveTowards(timer, timeToTarget, Time.deltaTime);
                        float lerpFactor = Mathf.Clamp01(timer / timeToTarget);
                        Vector3 finalPosition = Vector3.Lerp(horizontalA, horizontalB, horizontalCurve.Evaluate(lerpFactor));
                        yPosition += velocity.y * Time.deltaTime;
                        velocity += Physics.gravity * Time.deltaTime;
                        finalPosition.y = yPosition;
                        moveTarget.position = finalPosition;
                        yield return null;
                    }
                    
                    // Control is released before the teleport, so the mover and viewer are no
                    // longer tied to the helper targets.
                    mover.ClearMoveTarget();
                    viewer.ClearLookTarget();
                    mover.Teleport(lastOnGroundPosition.position, true, false);
                }
                else if(fallbackRelocator != null)
                {
                    fallbackRelocator.RelocatePlayer();
                    // Waits until the fallback finishes, so isRelocating stays true for the whole
                    // relocation.
                    yield return new WaitWhile(() => fallbackRelocator.IsRelocating);
                }
            }
            finally
            {
                isRelocating = false;
                GameContext.RemoveRestriction(this);
            }
        }
    }
}
