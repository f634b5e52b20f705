/*
 * Drives a thrown lantern object through three states: flying out to a throw goal, flying back to
 * the player to be collected, and being pulled onto a magnet point. Enabling the object makes it
 * the static Current lantern and starts it in Thrown. SetThrowGoal or SetMagnetizeTarget then
 * steer it, while Update and FixedUpdate advance timers and kinematic movement each frame and
 * physics step. SetState is where motion, interaction and collider state are reset on each state
 * change. The object is destroyed either when it is collected near the player or when an
 * interaction re-equips it.
 */
using ObraNex.ENA4.Rendering;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ObraNex.ENA4
{
    public class LanternInteractable : Interactable
    {
        /// <summary>
        /// Speed gained per second while travelling; with the initial 8 units/s, speed after one
        /// second is 16 and about 12 units have been covered.
        /// </summary>
        private const float TravelAcceleration = 8f;

        private const float TravelInitialVelocity = 8f;

        private const float SpinRotationStrength = 1800f;

        /// <summary>
        /// Seconds the lantern stays out before it recalls itself. The count starts at enable when
        /// there is no throw goal, or on arrival at the goal when there is one.
        /// </summary>
        private const float AutoRecallDelay = 7.5f;

        /// <summary>
        /// Recall ends, and the object is destroyed, once it is closer than this to the collection
        /// point.
        /// </summary>
        private const float RecallCollectRange = .7f;

        private const float ThrowApexRadius = .25f;

        private bool hasThrowGoal;

        private Vector3 throwGoalPosition;

        private Vector3 throwSourcePosition;

        private float autoRecallTimer;

        private float travelVelocity;

        private float spinRotation;
        private Vector3 magnetizeTarget;
        private Quaternion magnetizeRotation;
        private float magnetizeVelocity;
        private float magnetizeInitialDistance;
        private bool magnetizeAtDestination;
        /// <summary>
        /// Gathered with inactive children included, so SetState also switches colliders on
        /// disabled children.
        /// </summary>
        private Collider[] childrenColliders;
        /// <summary>
        /// Cleared by DisableColliders so that later state changes keep every collider off;
        /// OnEnable sets it back.
        /// </summary>
        private bool enableColliders = true;
        public static LanternInteractable Current { get; private set; }

        /// <summary>
        /// Turned on by SetState, at the throw apex and while magnetized, and turned off in
        /// OnDisable.
        /// </summary>
        public static bool LanternActive { get; private set; }

        public State CurrentState { get; private set; }

        /// <summary>
        /// False outside the Magnetized state, even if the flag is still set from an earlier
        /// magnetize.
        /// </summary>
        public bool AtMagnetizeDestination
        {
            get => CurrentState == State.Magnetized && magnetizeAtDestination;
        }

        protected override void Awake()
        {
            base.Awake();
            childrenColliders = GetComponentsInChildren<Collider>(true);
        }

        private void OnEnable()
        {
            // Whichever lantern was enabled last becomes Current; OnDisable clears it only if it
            // is still this one.
            Current = this;
            enableColliders = true;
            autoRecallTimer = 0f;
            // Starts in Thrown with no goal, so the auto-recall timer in Update runs until
            // SetThrowGoal is called.
            SetState(State.Thrown);

            LanternProperties.SetLocationActive(LanternLocationType.Interactable, true);

            InputGuide.SetSaveKey("lantern_guide_is_thrown", true);
            InputGuide.SetSaveKey("lantern_guide_is_recalling", false);
        }

        private void OnDisable()
        {
            if (Current == this)
            {
                LanternProperties.SetLocationActive(LanternLocationType.Interactable, false);
                Current = null;
            }

            LanternActive = false;

            InputGuide.SetSaveKey("lantern_guide_is_thrown", false);
            InputGuide.SetSaveKey("lantern_guide_is_recalling", false);
        }

        protected override void OnTrigger()
        {
            // Interaction is only enabled in Thrown, and it returns the lantern straight to the
            // player's equipment.
            ReturnImmediate();
        }

        public void ReturnImmediate()
        {
            PlayerCore.Instance.Equipment.SetActiveEquipmentByKey("equip_lantern");
            Destroy(gameObject);
        }

        public void SetState(State value)
        {
            CurrentState = value;

            // Movement uses MovePosition and MoveRotation, so the body is kept kinematic and
            // without gravity in every state.
            rigidbodyComponent.isKinematic = true;
            rigidbodyComponent.useGravity = false;
            // Replaces any velocity given to SetThrowGoal, so recall and magnetize both start
            // again at 8 units/s.
            travelVelocity = TravelInitialVelocity;
            spinRotation = 0f;

            SetInteractEnabled(value == State.Thrown);
            foreach (Collider childCollider in childrenColliders)
            {
                // Colliders stay off while magnetized, and in every state after DisableColliders.
                childCollider.enabled = value != State.Magnetized && enableColliders;
            }

            // Outside Magnetized, the light depends on whether the lantern equipment is toggled.
            LanternActive = value == State.Magnetized || LanternEquipment.EquipmentToggled;

            InputGuide.SetSaveKey("lantern_guide_is_recalling", value == State.Recalling);
        }

        protected override void Update()
        {
            base.Update();

            LanternProperties.SetLocationPosition(LanternLocationType.Interactable, transform.position);

            // Frame-time timer for a lantern thrown without a goal; a lantern with a goal counts
            // in FixedUpdate, and only after reaching it.
            if (CurrentState == State.Thrown && !hasThrowGoal)
            {
                autoRecallTimer += Time.deltaTime;
                if (autoRecallTimer >= AutoRecallDelay)
                {
                    autoRecallTimer = 0f;

                    SetState(State.Recalling);
                }
            }
        }

        private void FixedUpdate()
        {
            // MoveTowards never overshoots the goal. Each call adds acceleration to the shared
            // travelVelocity, so speed keeps rising until arrival.
            void MoveToGoal(Vector3 goal)
            {
                rigidbodyComponent.MovePosition(Vector3.MoveTowards(rigidbodyComponent.position,
                                                                    goal,
                                                                    travelVelocity *
                                                                    Time.deltaTime));
                travelVelocity += TravelAcceleration * Time.deltaTime;
            }

            if (CurrentState == State.Thrown && hasThrowGoal)
            {
                SpinOnPath(throwSourcePosition);
                MoveToGoal(throwGoalPosition);

                // Within ThrowApexRadius of the goal the lantern hovers, lights up and counts
                // toward auto-recall, while MoveToGoal keeps pulling it onto the exact point.
                if (Vector3.Distance(rigidbodyComponent.position,
                    throwGoalPosition) < ThrowApexRadius)
                {
                    LanternActive = true;

                    autoRecallTimer += Time.deltaTime;
                    if (autoRecallTimer >= AutoRecallDelay)
                    {
                        autoRecallTimer = 0f;

                        SetState(State.Recalling);
                        // Returning skips the rest of this step; the Recalling branch takes over
                        // from the next step.
                        return;
                    }
                }
            }
            else if (CurrentState == State.Recalling && PlayerCore.Instance)
            {
                // The lantern faces the player's view point while spinning, and aims for a point
                // 0.3 units below the view position.
                SpinOnPath(PlayerCore.Instance.ViewPoint.position);
                var goal = PlayerCore.Instance.Mover.ViewPosition -
                           new Vector3(0f, .3f, 0f);
                MoveToGoal(goal);

                if (Vector3.Distance(rigidbodyComponent.position,
                    goal) < RecallCollectRange)
                {
                    // Destroying the object runs OnDisable, which clears Current and
                    // LanternActive.
                    Destroy(gameObject);
                    return;
                }
            }
            else if (CurrentState == State.Magnetized)
            {
                // Each step the target is jittered by up to 0.025 units on each axis, so the
                // lantern trembles around the magnet point instead of resting on it.
                float range = .025f;
                var target = magnetizeTarget + new Vector3(
                                 Random.Range(-range, range),
                                 Random.Range(-range, range),
                                 Random.Range(-range, range));
                rigidbodyComponent.MovePosition(Vector3.MoveTowards(rigidbodyComponent.position,
                                                    target,
                                                    magnetizeVelocity *
                                                    Time.deltaTime));

                var remainingPath = Vector3.Distance(rigidbodyComponent.position, target);

                // The blend weight is remaining distance over initial distance. At 4 of 4 units
                // the lantern keeps its current rotation, at 1 of 4 the result is 75% of the way
                // to the magnet rotation, and at the point it matches it. Quaternion.Lerp clamps
                // the weight to the 0 to 1 range.
                rigidbodyComponent.MoveRotation(Quaternion.Lerp(
                                                    magnetizeRotation,
                                                    rigidbodyComponent.rotation,
                                                    remainingPath /
                                                    magnetizeInitialDistance));

                if (remainingPath < ThrowApexRadius)
                {
                    // Not reset here, so jitter carrying the lantern back out does not clear
                    // arrival.
                    magnetizeAtDestination = true;
                }
            }
        }

        public void DisableColliders()
        {
            enableColliders = false;
            foreach (Collider childCollider in childrenColliders)
            {
                childCollider.enabled = false;
            }
        }

        public void SetThrowGoal(Vector3 source, Vector3 goal, float velocity)
        {
            // The state is left unchanged; the goal is only followed while the lantern is Thrown.
            hasThrowGoal = true;
            throwSourcePosition = source;
            throwGoalPosition = goal;
            travelVelocity = velocity;
        }

        public void SetMagnetizeTarget(Vector3 target, Quaternion rotation, float velocity)
        {
            // A lantern already flying back cannot be captured by a magnet.
            if (CurrentState == State.Recalling)
            {
                return;
            }

            SetState(State.Magnetized);

            magnetizeTarget = target;
            magnetizeVelocity = velocity;
            magnetizeRotation = rotation;
            // Measured from the current position to the unjittered target, and used as the
            // denominator of the rotation blend.
            magnetizeInitialDistance = Vector3.Distance(target, rigidbodyComponent.position);
            magnetizeAtDestination = false;
        }

        /// <summary>
        /// Makes the lantern face towards the player or intended target while maintaining a
        /// slight spin on its trajectory for visual appeal.
        /// </summary>
        /// <param name="sourcePos">The position of whatever object the Lantern should face towards.</param>
        private void SpinOnPath(Vector3 sourcePos)
        {
            Vector3 pathDirection =
                Quaternion.LookRotation(sourcePos - transform.position).eulerAngles;
            Quaternion newRotation = Quaternion.Euler(pathDirection.x - 90f,
                                                      pathDirection.y,
                                                      pathDirection.z +
                                                      spinRotation); // Spin around while going away and recalling
            // Advances 1800 degrees per second of physics time, which is five full turns per
            // second regardless of travel speed.
            spinRotation += SpinRotationStrength * Time.fixedDeltaTime;
            rigidbodyComponent.MoveRotation(newRotation);
        }

        public enum State
        {
            Thrown,
            Recalling,
            Magnetized
        }
    }
}
