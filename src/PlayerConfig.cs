/*
 * Holds the tunable values for the player's movement, collider and camera heights, jumping, ground
 * snapping and swimming as one reusable asset. Each value is a private field serialized for
 * editing in the Inspector and exposed through a read-only property, so other code can read
 * settings but never change them. PlayerCore hands out either its assigned asset or an override
 * set through SetConfigOverride, so swapping whole assets is how these settings change while the
 * game runs.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Configuration for the <see cref="PlayerCore"/>.
    /// </summary>
    [CreateAssetMenu(fileName = "New Player Config", menuName = "ENA Dream BBQ/Player/Player Config")]
    public class PlayerConfig : ScriptableObject
    {
        /// <summary>
        /// Each property returns its backing field unchanged, so whatever is stored on the asset is
        /// exactly what readers get.
        /// </summary>
        public float CrouchSpeed => crouchSpeed;
        public float WalkSpeed => walkSpeed;
        public float SprintSpeed => sprintSpeed;
        public float SlowSpeed => slowSpeed;
        public float SlowSprintSpeed => slowSprintSpeed;

        public float GroundAcceleration => groundAcceleration;
        public float AirAcceleration => airAcceleration;
        public bool MaintainSignificantAirVelocity => maintainSignificantAirVelocity;

        public float SlopeLimit => slopeLimit;
        public float GravityStrength => gravityStrength;

        public float StandHeight => standHeight;
        public float CrouchHeight => crouchHeight;
        public float CamStandHeight => camStandHeight;
        public float CamCrouchHeight => camCrouchHeight;
        public LayerMask CrouchMask => crouchMask;

        public bool UseContactNormalJump => useContactNormalJump;
        public bool CanJumpOnSteep => canJumpOnSteep;
        public float JumpHeight => jumpHeight;
        public int AirJumps => airJumps;
        public bool RefundAirJumpOnSteep => refundAirJumpOnSteep;

        public float SnapSpeedLimit => snapSpeedLimit;
        public float SnapDistance => snapDistance;
        public LayerMask SnapMask => snapMask;

        public float VerticalSwimSpeed => verticalSwimSpeed;
        public float HorizontalSwimSpeed => horizontalSwimSpeed;
        /// <summary>
        /// The property and its field are named differently: SwimPassiveGravity reads swimGravity,
        /// and the stored asset data is keyed by the field name, not the property name.
        /// </summary>
        public float SwimPassiveGravity => swimGravity;
        public float SwimAcceleration => swimAcceleration;
        public float SwimDeceleration => swimDeceleration;
        public bool UseSwimSustainTime => useSwimSustainTime;
        public float SwimSustainTime => swimSustainTime;
        public float SwimSustainRecoverDelay => swimSustainRecoverDelay;
        public float SwimSustainRecoverRate => swimSustainRecoverRate;

        #region Movement
        /// <summary>
        /// Range only limits the Inspector slider and is not enforced at runtime. With the
        /// defaults, crouch and slow speeds are both 2.5, slow sprint is 3.5, walk is 6 and sprint
        /// is 8.
        /// </summary>
        [Header("Movement"), SerializeField, Range(0, 10), Tooltip("The maximum non-vertical speed the player can reach from input while crouching.")]
        private float crouchSpeed = 2.5f;
        [SerializeField, Range(0, 10), Tooltip("The maximum non-vertical speed the player can reach from input.")]
        private float walkSpeed = 6f;
        [SerializeField, Range(0, 10), Tooltip("The maximum non-vertical speed the player can reach from input while sprinting.")]
        private float sprintSpeed = 8f;
        [SerializeField, Range(0, 10), Tooltip("The maximum non-vertical speed the player can reach from input while inside a slow zone")]
        private float slowSpeed = 2.5f;
        [SerializeField, Range(0, 10), Tooltip("The maximum non-vertical speed the player can reach from input while inside a slow zone and sprinting")]
        private float slowSprintSpeed = 3.5f;

        /// <summary>
        /// By default air acceleration is 8 against 32 on the ground, a quarter of the grounded
        /// rate.
        /// </summary>
        [SerializeField, Range(0, 50), Tooltip("How quickly the player reaches their desired velocity while grounded.")]
        private float groundAcceleration = 32f;
        [SerializeField, Range(0, 50), Tooltip("How quickly the player reaches their desired velocity while in the air.")]
        private float airAcceleration = 8f;
        [SerializeField, Tooltip("When true: Ignore player input in the air when the speed is greater than sprint speed (usually occurring when the player is being launched). \n" +
                                 "The player input will still only be accepted if they are actively trying to fight against the velocity.")]
        private bool maintainSignificantAirVelocity = true;

        // Used for checking if the player can walk on a certain ground bool. Surfaces rotated fully sideways are 90 degrees and ceilings are -90 degrees.
        [SerializeField, Range(0, 90), Tooltip("If the normal of the ground is of this angle or greater the player is unable to move along it.")]
        private float slopeLimit = 45f;
        /// <summary>
        /// The sign is part of the stored value: the default of -9.81 matches Earth gravity in
        /// metres per second squared pointing down. With no Range attribute, any number can be
        /// entered.
        /// </summary>
        [SerializeField]
        private float gravityStrength = -9.81f;
        #endregion

        #region Collider
        /// <summary>
        /// The Header shows "Height Levels" even though the region is called Collider. The default
        /// crouch height of 0.75 is half the standing height of 1.5.
        /// </summary>
        [Header("Height Levels"), SerializeField, Range(0, 3), Tooltip("The height of the player when standing")]
        private float standHeight = 1.5f;
        [SerializeField, Range(0, 3), Tooltip("The height of the player when crouching")]
        private float crouchHeight = 0.75f;
        [SerializeField, Range(0, 3), Tooltip("The height of the player when standing")]
        private float camStandHeight = 1.25f;
        [SerializeField, Range(0, 3), Tooltip("The height of the player when crouching")]
        private float camCrouchHeight = 0.75f;
        /// <summary>
        /// A LayerMask starts empty, so crouchMask matches no layers until it is set on the asset.
        /// </summary>
        [SerializeField]
        private LayerMask crouchMask;
        [SerializeField, Range(0, 5), Tooltip("The height, in meters, that the player reaches after jumping.")]
        private float jumpHeight = 1.72f;
        [SerializeField, Range(0, 5), Tooltip("How many times the player can jump in the air. This does not include the initial jump (e.g a value of 1 allows a double jump)")]
        private int airJumps = 1;
        /// <summary>
        /// Header is drawn above the field it is attached to, so jumpHeight and airJumps appear
        /// under "Height Levels" in the Inspector, and only the fields from here down appear under
        /// "Jumping".
        /// </summary>
        [Header("Jumping"), SerializeField, Tooltip("Use the slope normal to jump off platform instead of a constant upward direction. Only applied to non-steep jumps.")]
        private bool useContactNormalJump;
        [SerializeField, Tooltip("Determines if the player can jump on a steep surface or not.")]
        private bool canJumpOnSteep;
        [SerializeField, Tooltip("If air jumps should be refunded on walls")]
        private bool refundAirJumpOnSteep = true;
        #endregion

        #region Ground Snapping
        // If the player is traveling at this speed then do not snap towards the ground.
        [Header("Ground Snapping"), SerializeField, Range(0, 100), Tooltip("If the player is traveling at this speed ignore snapping towards ground")]
        private float snapSpeedLimit = 10f;
        [SerializeField, Range(0, 5), Tooltip("The maximum distance the player can snap downwards when leaving a surface")]
        private float snapDistance = 0.75f;
        /// <summary>
        /// Like crouchMask, snapMask starts with no layers selected unless it is assigned on the
        /// asset.
        /// </summary>
        [SerializeField]
        private LayerMask snapMask;
        #endregion

        #region Swimming
        /// <summary>
        /// The swim fields have no Range or Tooltip. The swimGravity default of -0.981 is one tenth
        /// of the gravityStrength default.
        /// </summary>
        [Header("Swimming")]
        [SerializeField]
        private float verticalSwimSpeed = 4f;
        [SerializeField]
        private float horizontalSwimSpeed = 6f;
        [SerializeField]
        private float swimGravity = -0.981f;
        [SerializeField]
        private float swimAcceleration = 4f;
        [SerializeField]
        private float swimDeceleration = 4f;
        /// <summary>
        /// useSwimSustainTime is a plain toggle. The three values below it keep their defaults of
        /// 20, 0.5 and 4 unless they are changed on the asset.
        /// </summary>
        [Header("Swim Sustain")]
        [SerializeField]
        private bool useSwimSustainTime = true;
        [SerializeField]
        private float swimSustainTime = 20f;
        [SerializeField]
        private float swimSustainRecoverDelay = 0.5f;
        [SerializeField]
        private float swimSustainRecoverRate = 4f;

        #endregion
    }
}
