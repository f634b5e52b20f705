/*
 * Walks a character between random points inside a WalkableBounds area, following a chain of
 * ground-snapped waypoints and pausing between trips. A coroutine started in OnEnable picks a
 * destination, builds waypoints toward it, then moves the transform one frame at a time with
 * accelerating speed and optional turning. Update feeds the resulting speed and walking state to
 * the Animator. Disabling stops the coroutine and resets the motion state. SetValues lets another
 * component swap the speed and animator controller at runtime.
 */
using System.Collections;
using System.Collections.Generic;
using ObraNex.ENA4.Rendering;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [RequireComponent(typeof(Animator))]
    public class WanderWithinBounds : MonoBehaviour
    {
        /// <summary>
        /// One selectable mannequin variant: a relative weight for random picking, the animator
        /// controller to use and its walking speed.
        /// </summary>
        [System.Serializable]
        public class WeightedWanderValues
        {
            [SerializeField]
            [Min(0.001f)]
            private float weight;

            [SerializeField]
            [Required]
            [AllowNesting]
            [Space]
            private RuntimeAnimatorController mannequinAnimator;

            [SerializeField]
            [Range(0.25f, 10f)]
            private float walkingSpeed;

            public float Weight => weight;

            public RuntimeAnimatorController Animator => mannequinAnimator;

            public float WalkingSpeed => walkingSpeed;
        }

        [Header("Movement")]
        [SerializeField]
        private bool doesRotate = true;

        [SerializeField]
        [ShowIf(nameof(doesRotate))]
        [Tooltip("Degrees rotated per second towards movement direction")]
        private float rotateSpeed = 180;

        [SerializeField]
        private float speed = 2.5f;

        [SerializeField]
        private float acceleration = 5;

        [Header("Pathing")]
        [SerializeField]
        private LayerMask pathingLayerMask;

        [SerializeField]
        [Range(0.25f, 2.5f)]
        private float pathingWaypointFrequency = 1f;

        [SerializeField]
        [Tooltip("How high above the bounding box to raycast for grounding")]
        private float pathingGroundHeight = 1.5f;

        [Header("Wandering")]
        [SerializeField]
        private Vector2 wanderFrequency;

        [SerializeField]
        [Required]
        private WalkableBounds walkableBounds;

        /// <summary>
        /// Rebuilt for every trip; holds the intermediate points followed by the final destination.
        /// </summary>
        private readonly Queue<Vector3> waypoints = new Queue<Vector3>();

        private Animator animator;

        private static readonly int WalkingAnimID = Animator.StringToHash("Walking");

        private static readonly int SpeedAnimID = Animator.StringToHash("Speed");

        private bool isWandering;

        private Vector3 velocity;

        private float currentSpeed;

        /// <summary>
        /// Set by UpdateAnimatorMetadata so that Update writes only the parameters the current
        /// controller has.
        /// </summary>
        private bool animatorHasWalkingParameter;

        private bool animatorHasSpeedParameter;

        private const float WaypointDismissalDistance = 0.1f;

        private void Awake()
        {
            animator = GetComponent<Animator>();
            UpdateAnimatorMetadata();
        }

        public void OnEnable()
        {
            StartCoroutine(Wandering());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            // Clears speed and walking state so a later enable starts from rest rather than at the
            // speed the interrupted trip had.
            ResetState();
        }

        private void Update()
        {
            void UpdateAnimatorValues()
            {
                if (animator == null)
                {
                    return;
                }

                if (animatorHasSpeedParameter)
                {
                    // Speed is the world-space velocity magnitude, ramping from 0 up to speed as
                    // the character accelerates.
                    animator.SetFloat(SpeedAnimID, velocity.magnitude);
                }

                if (animatorHasWalkingParameter)
                {
                    animator.SetBool(WalkingAnimID, isWandering);
                }
            }

            UpdateAnimatorValues();
        }

        private IEnumerator Wandering()
        {
            IEnumerator FindWaypointsAndMoveCharacter()
            {
                isWandering = true;

                Vector3 finalDest = GetGroundedPosition(walkableBounds.GetRandomPosition());

                waypoints.Clear();

                Vector3 currentPos = transform.position;
                // Matches the start height to the destination so spacing is measured as if level
                // before each step is ground-snapped.
                currentPos.y = finalDest.y;
                // Adds a point every pathingWaypointFrequency units, at most 31, then the final
                // destination. For example, a 3.5 unit trip with a frequency of 1 yields points at
                // 1, 2 and 3 units plus the destination, four in all.
                while (waypoints.Count < 31 && Vector3.Distance(currentPos, finalDest) > pathingWaypointFrequency)
                {
                    currentPos = Vector3.MoveTowards(currentPos, finalDest, pathingWaypointFrequency);
                    currentPos = GetGroundedPosition(currentPos);
                    waypoints.Enqueue(currentPos);
                }

                waypoints.Enqueue(finalDest);

                // The queue always holds at least the destination here, so this first dequeue
                // cannot fail.
                Vector3 moveGoal = waypoints.Dequeue();
                while (
                    waypoints.Count > 0 ||
                    Vector3.Distance(transform.position, moveGoal) > WaypointDismissalDistance
                ) // until a) paths are done and b) close enough to final dest
                {
                    if (
                        waypoints.Count > 0 &&
                        Vector3.Distance(transform.position, moveGoal) < WaypointDismissalDistance
                    ) // only dequeue if: there are more waypoints and close enough to current one
                    {
                        moveGoal = waypoints.Dequeue();
                    }

                    // Speed rises by acceleration per second: speed 2.5 with acceleration 5
                    // reaches full speed after 0.5 seconds.
                    currentSpeed = Mathf.MoveTowards(currentSpeed, speed, acceleration * Time.deltaTime);
                    velocity = MathExtensions.GetVectorDifference(transform.position, moveGoal).normalized *
                               currentSpeed;

                    // MoveTowards never overshoots moveGoal, so the distance test can reach 0.
                    transform.position = Vector3.MoveTowards(transform.position, moveGoal, currentSpeed * Time.deltaTime);

                    if (doesRotate)
                    {
                        Quaternion desiredRotation =
                            Quaternion.LookRotation(
                                new Vector3(velocity.x, 0, velocity.z),
                                Vector3.up
                            );

                        // Turns at most rotateSpeed degrees per second, so 180 gives a half turn
                        // in one second; flattening velocity above keeps pitch out of the facing.
                        transform.rotation =
                            Quaternion.RotateTowards(
                                transform.rotation,
                                desiredRotation,
                                rotateSpeed * Time.deltaTime
                            );
                    }

                    yield return null;
                }

                // Zeroing the speed makes the next trip accelerate from rest.
                ResetState();
            }

            while (gameObject.activeInHierarchy)
            {
                // Yielding the nested enumerator runs the whole trip before the pause begins.
                yield return FindWaypointsAndMoveCharacter();

                yield return new WaitForSeconds(Random.Range(wanderFrequency.x, wanderFrequency.y));
            }
        }

        private Vector3 GetGroundedPosition(Vector3 origin)
        {
            return MathExtensions.GroundPosition(origin,
                new Vector2(pathingGroundHeight, 7.5f),
                pathingLayerMask,
                0f);
        }

        private void ResetState()
        {
            isWandering = false;
            velocity = Vector3.zero;
            currentSpeed = 0;
        }

        public void SetValues(WeightedWanderValues values)
        {
            speed = values.WalkingSpeed;
            // Metadata must be refreshed after the controller changes, because which parameters
            // exist depends on the controller.
            animator.runtimeAnimatorController = values.Animator;
            UpdateAnimatorMetadata();
        }

        private void UpdateAnimatorMetadata()
        {
            animatorHasWalkingParameter = animator.HasParameter(WalkingAnimID, AnimatorControllerParameterType.Bool);
            animatorHasSpeedParameter = animator.HasParameter(SpeedAnimID, AnimatorControllerParameterType.Float);
        }
    }
}
