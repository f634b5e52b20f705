using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4
{
	/// <summary>
	/// The first-person body of the player. Each physics step it finds the ground under the feet,
	/// then drives the rigidbody's velocity from player 0's move axes at the config's speeds (capped
	/// by slow zones), or carries it to a move target, and applies gravity while airborne.
	/// Recent places where the player stood on safe ground are kept to return them to.
	/// </summary>
	[RequireComponent(typeof(Rigidbody))]
	public class PlayerMover : MonoBehaviour
	{
		/// <summary>
		/// A place where the player recently stood on safe ground.
		/// </summary>
		public struct SafeLocation
		{
			public Vector3 position;
		}

		/// <summary>
		/// The ground probe starts this far above the feet, so steps up to this height are climbed.
		/// </summary>
		private const float ProbeHeight = 0.5f;
		private const float GroundTolerance = 0.05f;
		/// <summary>
		/// After a jump or a launch the ground is ignored for this long, so it can't pull the player
		/// back down.
		/// </summary>
		private const float LaunchGraceTime = 0.2f;
		private const float JumpBufferTime = 0.15f;
		private const int SafeHistoryLength = 16;
		private const float SafeMinimumSpacing = 0.25f;

		private static readonly RaycastHit[] ProbeHits = new RaycastHit[16];

		[SerializeField, Tooltip("The layers the player can stand on.")]
		private LayerMask groundMask = 1;
		[SerializeField, Range(0.1f, 25f), Tooltip("How quickly the player is brought to a move target when no speed is given. 4 arrives in a quarter of a second.")]
		private float defaultMoveTargetSpeed = 4f;
		[SerializeField, Range(0.1f, 5f), Tooltip("How often, in seconds, a safe position is recorded while on safe ground.")]
		private float safePositionInterval = 0.5f;
		[SerializeField, Range(0.1f, 20f), Tooltip("How fast, in units per second, the view moves between standing and crouching height.")]
		private float crouchCameraSpeed = 6f;

		private PlayerCore playerCore;
		private Rigidbody body;
		private Player player;

		private bool crouching;
		private float cameraHeight;
		private float jumpBuffer;
		private int airJumpsUsed;
		private float launchTimer;
		private bool onSteep;
		private Vector3 groundNormal = Vector3.up;
		private Vector3 groundVelocity;

		private Transform lerpTarget;
		private Vector3 lerpStart;
		private float lerpProgress;
		private float lerpSpeed;
		private bool lerpGrounded;

		private readonly List<SafeLocation> safeLocations = new List<SafeLocation>();
		private float safeTimer;

		public event Action Jumped;
		public event Action Teleported;
		public event Action StartSprint;

		public bool OnGround { get; private set; }
		public bool Sprinting { get; private set; }

		/// <summary>
		/// The position of the player's feet.
		/// </summary>
		public Vector3 Position => body.position;
		public Vector3 ViewPosition => playerCore.ViewPoint.position;
		public Vector3 CenterPoint => Position + Vector3.up * ((crouching ? Config.CrouchHeight : Config.StandHeight) * 0.5f);
		public Vector3 Velocity => body.velocity;
		/// <summary>
		/// The velocity the last physics step moved the player with, before this step changed it.
		/// </summary>
		public Vector3 PreviousVelocity { get; private set; }
		/// <summary>
		/// The velocity relative to the moving ground the player stands on.
		/// </summary>
		public Vector3 PersonalVelocity => Velocity - groundVelocity;

		/// <summary>
		/// The horizontal personal velocity as the move input sees it: x to the right, y forward.
		/// </summary>
		public Vector2 VelocityInputSpace
		{
			get
			{
				Vector3 planar = PersonalVelocity;
				planar.y = 0f;
				Vector3 local = playerCore.HorizontalPoint.InverseTransformDirection(planar);
				return new Vector2(local.x, local.z);
			}
		}

		public Transform LerpTarget => lerpTarget;
		public bool HasLerpTarget => lerpTarget != null;

		private PlayerConfig Config => playerCore.Config;
		private PlayerRegionObserver Regions => playerCore.BodyRegionObserver;
		private bool HasControl => playerCore.ControlEnabled && !HasLerpTarget;
		private bool InWater => Regions != null && Regions.InWaterZone;
		private float WalkSpeed => Regions != null ? Regions.GetWalkSpeed(Config) : Config.WalkSpeed;
		private float SprintSpeed => Regions != null ? Regions.GetSprintSpeed(Config) : Config.SprintSpeed;

		private void Awake()
		{
			playerCore = GetComponent<PlayerCore>();
			body = GetComponent<Rigidbody>();
			// Gravity comes from the config and is applied here, only while off the ground.
			body.useGravity = false;
			player = ReInput.players.GetPlayer(0);
		}

		private void Start()
		{
			cameraHeight = Config.CamStandHeight;
		}

		private void Update()
		{
			bool control = HasControl;
			jumpBuffer = Mathf.Max(jumpBuffer - Time.deltaTime, 0f);
			// The press is kept for a moment, so a jump pressed between physics steps is not lost.
			if (control && player.GetButtonDown(ActionID.Jump))
			{
				jumpBuffer = JumpBufferTime;
			}

			UpdateCrouch(control);
			UpdateSprint(control);

			// The view point is held at the config's eye height over the feet, lowered while crouching.
			cameraHeight = Mathf.MoveTowards(cameraHeight, crouching ? Config.CamCrouchHeight : Config.CamStandHeight, crouchCameraSpeed * Time.deltaTime);
			Transform viewPoint = playerCore.ViewPoint;
			if (viewPoint != transform)
			{
				Vector3 viewPosition = viewPoint.position;
				viewPosition.y = Position.y + cameraHeight;
				viewPoint.position = viewPosition;
			}
		}

		private void FixedUpdate()
		{
			float deltaTime = Time.fixedDeltaTime;
			if (deltaTime <= 0f)
			{
				return;
			}

			PreviousVelocity = body.velocity;
			launchTimer = Mathf.Max(launchTimer - deltaTime, 0f);
			if (!HasLerpTarget)
			{
				// A destroyed target is dropped.
				lerpTarget = null;
			}

			Vector3 velocity = body.velocity;
			bool carried = HasLerpTarget && !lerpGrounded;
			if (carried)
			{
				OnGround = false;
				onSteep = false;
			}
			else
			{
				UpdateGround(ref velocity, deltaTime);
			}

			if (HasLerpTarget)
			{
				MoveToLerpTarget(ref velocity, deltaTime);
			}
			else if (InWater)
			{
				Swim(ref velocity, deltaTime);
			}
			else
			{
				Walk(ref velocity, deltaTime);
				Jump(ref velocity);
			}

			if (!OnGround && !carried && !InWater)
			{
				velocity.y += Config.GravityStrength * deltaTime;
			}

			body.velocity = velocity;
			RecordSafePosition(deltaTime);
		}

		private void UpdateCrouch(bool control)
		{
			bool restricted = Regions != null && Regions.GetIsCrouchRestricted();
			bool wantCrouch;
			if (!control || restricted || InWater)
			{
				wantCrouch = false;
			}
			else if (Preferences.Current.player.toggleCrouch)
			{
				wantCrouch = player.GetButtonDown(ActionID.Crouch) ? !crouching : crouching;
			}
			else
			{
				wantCrouch = player.GetButton(ActionID.Crouch);
			}

			// Standing up needs room overhead; until then the player stays crouched.
			if (crouching && !wantCrouch && !InWater && Probe(Position + Vector3.up * Config.CrouchHeight, Vector3.up, Config.StandHeight - Config.CrouchHeight, Config.CrouchMask, out _))
			{
				wantCrouch = true;
			}

			crouching = wantCrouch;
		}

		private void UpdateSprint(bool control)
		{
			bool restricted = Regions != null && Regions.GetIsSprintRestricted();
			bool moving = control && player.GetAxis2D(ActionID.MoveH, ActionID.MoveV).sqrMagnitude > 0.01f;
			bool sprint;
			if (!control || restricted || crouching)
			{
				sprint = false;
			}
			else if (Preferences.Current.player.toggleSprint)
			{
				sprint = player.GetButtonDown(ActionID.Sprint) ? !Sprinting : Sprinting;
				if (Preferences.Current.player.disableSprintOnStop && !moving)
				{
					sprint = false;
				}
			}
			else
			{
				sprint = player.GetButton(ActionID.Sprint);
			}

			bool started = sprint && !Sprinting;
			Sprinting = sprint;
			if (started)
			{
				StartSprint?.Invoke();
			}
		}

		/// <summary>
		/// Looks for ground between a little above the feet and where this step would take them (or
		/// the snap distance, while walking along the ground). Found ground stops the fall and the
		/// feet are put on it.
		/// </summary>
		private void UpdateGround(ref Vector3 velocity, float deltaTime)
		{
			bool wasGrounded = OnGround;
			OnGround = false;
			onSteep = false;
			groundNormal = Vector3.up;
			groundVelocity = Vector3.zero;

			if (launchTimer > 0f || velocity.y > 0.01f)
			{
				return;
			}

			float planarSpeed = new Vector3(velocity.x, 0f, velocity.z).magnitude;
			bool canSnap = wasGrounded && planarSpeed < Config.SnapSpeedLimit;
			float reach = Mathf.Max(GroundTolerance, -velocity.y * deltaTime) + (canSnap ? Config.SnapDistance : 0f);
			if (!Probe(Position + Vector3.up * ProbeHeight, Vector3.down, ProbeHeight + reach, groundMask, out RaycastHit hit))
			{
				return;
			}

			Vector3 position = body.position;
			position.y = hit.point.y;
			body.position = position;
			velocity.y = 0f;

			if (Vector3.Angle(hit.normal, Vector3.up) > Config.SlopeLimit)
			{
				onSteep = true;
				if (Config.RefundAirJumpOnSteep)
				{
					airJumpsUsed = 0;
				}
				return;
			}

			OnGround = true;
			airJumpsUsed = 0;
			groundNormal = hit.normal;
			groundVelocity = hit.rigidbody != null ? hit.rigidbody.velocity : Vector3.zero;
		}

		private void Walk(ref Vector3 velocity, float deltaTime)
		{
			Vector2 input = HasControl ? Vector2.ClampMagnitude(player.GetAxis2D(ActionID.MoveH, ActionID.MoveV), 1f) : Vector2.zero;
			float speed = crouching ? Mathf.Min(Config.CrouchSpeed, WalkSpeed) : Sprinting ? SprintSpeed : WalkSpeed;
			Vector3 desired = GetInputDirection(input) * speed + new Vector3(groundVelocity.x, 0f, groundVelocity.z);

			Vector3 planar = new Vector3(velocity.x, 0f, velocity.z);
			// A launched player keeps their speed in the air unless they steer against it.
			bool keepAirVelocity = !OnGround && Config.MaintainSignificantAirVelocity &&
			                       planar.magnitude > Config.SprintSpeed && Vector3.Dot(desired, planar) >= 0f;
			if (!keepAirVelocity)
			{
				float acceleration = OnGround ? Config.GroundAcceleration : Config.AirAcceleration;
				planar = Vector3.MoveTowards(planar, desired, acceleration * deltaTime);
			}

			velocity.x = planar.x;
			velocity.z = planar.z;
		}

		private void Jump(ref Vector3 velocity)
		{
			if (jumpBuffer <= 0f || !HasControl || (Regions != null && Regions.GetIsJumpRestricted()))
			{
				return;
			}

			bool fromGround = OnGround || (onSteep && Config.CanJumpOnSteep);
			if (!fromGround)
			{
				if (airJumpsUsed >= Config.AirJumps)
				{
					return;
				}
				airJumpsUsed++;
			}

			Vector3 direction = OnGround && Config.UseContactNormalJump ? groundNormal : Vector3.up;
			velocity.y = 0f;
			velocity += direction * GetLaunchSpeed(Config.JumpHeight);
			jumpBuffer = 0f;
			OnGround = false;
			launchTimer = LaunchGraceTime;
			Jumped?.Invoke();
		}

		/// <summary>
		/// Jump swims up and crouch swims down; with neither the player slowly sinks.
		/// </summary>
		private void Swim(ref Vector3 velocity, float deltaTime)
		{
			bool control = HasControl;
			Vector2 input = control ? Vector2.ClampMagnitude(player.GetAxis2D(ActionID.MoveH, ActionID.MoveV), 1f) : Vector2.zero;
			Vector3 desired = GetInputDirection(input) * Config.HorizontalSwimSpeed;
			Vector3 planar = new Vector3(velocity.x, 0f, velocity.z);
			float rate = input.sqrMagnitude > 0f ? Config.SwimAcceleration : Config.SwimDeceleration;
			planar = Vector3.MoveTowards(planar, desired, rate * deltaTime);

			float vertical = 0f;
			if (control && player.GetButton(ActionID.Jump))
			{
				vertical += 1f;
			}
			if (control && player.GetButton(ActionID.Crouch))
			{
				vertical -= 1f;
			}

			float verticalSpeed = velocity.y;
			if (vertical != 0f)
			{
				verticalSpeed = Mathf.MoveTowards(verticalSpeed, vertical * Config.VerticalSwimSpeed, Config.SwimAcceleration * deltaTime);
			}
			else
			{
				if (verticalSpeed > 0f)
				{
					verticalSpeed = Mathf.MoveTowards(verticalSpeed, 0f, Config.SwimDeceleration * deltaTime);
				}
				verticalSpeed = Mathf.Max(verticalSpeed + Config.SwimPassiveGravity * deltaTime, -Config.VerticalSwimSpeed);
			}

			if (OnGround && verticalSpeed < 0f)
			{
				verticalSpeed = 0f;
			}

			velocity = new Vector3(planar.x, verticalSpeed, planar.z);
		}

		/// <summary>
		/// The player is carried from where the target was set to the target, reaching it after
		/// 1 / speed seconds, and then follows it while it moves. With grounding checks only the
		/// horizontal position is carried and the player stays on the ground.
		/// </summary>
		private void MoveToLerpTarget(ref Vector3 velocity, float deltaTime)
		{
			lerpProgress = Mathf.MoveTowards(lerpProgress, 1f, lerpSpeed * deltaTime);
			Vector3 goal = Vector3.Lerp(lerpStart, lerpTarget.position, lerpProgress);
			Vector3 step = (goal - Position) / deltaTime;
			if (lerpGrounded)
			{
				velocity.x = step.x;
				velocity.z = step.z;
			}
			else
			{
				velocity = step;
			}
		}

		private Vector3 GetInputDirection(Vector2 input)
		{
			Transform facing = playerCore.HorizontalPoint;
			Vector3 forward = facing.forward;
			forward.y = 0f;
			Vector3 right = facing.right;
			right.y = 0f;
			return right.normalized * input.x + forward.normalized * input.y;
		}

		private float GetLaunchSpeed(float height)
		{
			return Mathf.Sqrt(2f * Mathf.Abs(Config.GravityStrength) * Mathf.Max(height, 0f));
		}

		private void RecordSafePosition(float deltaTime)
		{
			safeTimer += deltaTime;
			// Moving ground, water, poison and unsafe regions are never recorded.
			bool unsafeRegion = Regions != null && (Regions.InUnsafeZone || Regions.InWaterZone || Regions.InPoisonZone);
			if (!OnGround || HasLerpTarget || unsafeRegion || groundVelocity != Vector3.zero || safeTimer < safePositionInterval)
			{
				return;
			}

			safeTimer = 0f;
			Vector3 position = Position;
			if (safeLocations.Count > 0 && Vector3.Distance(safeLocations[safeLocations.Count - 1].position, position) < SafeMinimumSpacing)
			{
				return;
			}

			safeLocations.Add(new SafeLocation { position = position });
			if (safeLocations.Count > SafeHistoryLength)
			{
				safeLocations.RemoveAt(0);
			}
		}

		/// <summary>
		/// The nearest hit along the ray that is not part of the player.
		/// </summary>
		private bool Probe(Vector3 origin, Vector3 direction, float distance, int layerMask, out RaycastHit nearest)
		{
			nearest = default;
			if (distance <= 0f)
			{
				return false;
			}

			int count = Physics.RaycastNonAlloc(new Ray(origin, direction), ProbeHits, distance, layerMask, QueryTriggerInteraction.Ignore);
			bool found = false;
			for (int i = 0; i < count; i++)
			{
				RaycastHit hit = ProbeHits[i];
				if (hit.collider == null || hit.collider.transform.IsChildOf(transform))
				{
					continue;
				}

				if (!found || hit.distance < nearest.distance)
				{
					nearest = hit;
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// The player is brought to the target and follows it until it is cleared. The speed is the
		/// reciprocal of the travel time (2 arrives in half a second); zero or less uses the default.
		/// With grounding checks the player stays on the ground and only their horizontal position is
		/// carried; without them gravity is off and they follow the target in the air. Player
		/// movement input is ignored while a target is set.
		/// </summary>
		public void SetMoveTarget(Transform target, float movespeedOverride = -1f, bool groundingChecks = true)
		{
			if (target == null)
			{
				ClearMoveTarget();
				return;
			}

			lerpTarget = target;
			lerpStart = Position;
			lerpProgress = 0f;
			lerpSpeed = movespeedOverride > 0f ? movespeedOverride : defaultMoveTargetSpeed;
			lerpGrounded = groundingChecks;
		}

		/// <summary>
		/// A player carried through the air is let go at rest where the target left them; one walked
		/// along the ground keeps their step and slows down as usual.
		/// </summary>
		public void ClearMoveTarget()
		{
			if (HasLerpTarget && !lerpGrounded)
			{
				body.velocity = Vector3.zero;
			}
			lerpTarget = null;
		}

		/// <summary>
		/// Clears the move target only if it is this one, so another's target is left in place.
		/// </summary>
		public void ClearMoveTarget(Transform only)
		{
			if (only != null && lerpTarget == only)
			{
				ClearMoveTarget();
			}
		}

		/// <summary>
		/// True when there is no move target or the player is within this distance of it
		/// (horizontally, for a target with grounding checks).
		/// </summary>
		public bool GetAtLerpTarget(float distance)
		{
			if (!HasLerpTarget)
			{
				return true;
			}

			Vector3 difference = lerpTarget.position - Position;
			if (lerpGrounded)
			{
				difference.y = 0f;
			}
			return difference.magnitude <= distance;
		}

		/// <summary>
		/// Puts the feet at the target's position. The view is turned separately.
		/// </summary>
		public void Teleport(Transform target)
		{
			if (target == null)
			{
				Debug.LogWarning("Attempt to teleport the player to a missing transform.");
				return;
			}

			Teleport(target.position);
		}

		/// <param name="position">Where the feet go.</param>
		/// <param name="notify">Raise <see cref="Teleported"/>, so effects tied to movement start over.</param>
		/// <param name="maintainVelocity">When false the player arrives at rest.</param>
		public void Teleport(Vector3 position, bool notify = true, bool maintainVelocity = true)
		{
			body.position = position;
			if (!maintainVelocity)
			{
				body.velocity = Vector3.zero;
			}

			lerpStart = position;
			jumpBuffer = 0f;
			if (notify)
			{
				Teleported?.Invoke();
			}
		}

		/// <summary>
		/// Moves the player by this offset at once. An upward push lifts them off the ground.
		/// </summary>
		public void TranslateImmediately(Vector3 offset)
		{
			body.position += offset;
			if (offset.y > 0f)
			{
				LaunchNotify(false);
			}
		}

		/// <summary>
		/// Sets the velocity at once. An upward velocity lifts the player off the ground.
		/// </summary>
		public void SetImmediateVelocity(Vector3 velocity)
		{
			body.velocity = velocity;
			if (velocity.y > 0.01f)
			{
				LaunchNotify(true);
			}
		}

		public void ResetVelocity()
		{
			body.velocity = Vector3.zero;
		}

		/// <summary>
		/// Adds to the velocity without raising the speed past maxSpeed; a player already faster
		/// keeps their speed.
		/// </summary>
		public void ApplyImpulse(Vector3 impulse, float maxSpeed)
		{
			Vector3 current = body.velocity;
			float limit = Mathf.Max(maxSpeed, current.magnitude);
			Vector3 next = Vector3.ClampMagnitude(current + impulse, limit);
			body.velocity = next;
			if (impulse.y > 0f && next.y > 0.01f)
			{
				LaunchNotify(false);
			}
		}

		/// <summary>
		/// Tells the body that something is launching it, so the ground doesn't hold it for a moment.
		/// An immediate launch also leaves the ground at once.
		/// </summary>
		public void LaunchNotify(bool immediate)
		{
			launchTimer = LaunchGraceTime;
			if (immediate)
			{
				OnGround = false;
			}
		}

		/// <summary>
		/// Launches the player upward fast enough to rise this high under the config's gravity.
		/// </summary>
		public void LaunchByHeight(float height)
		{
			LaunchByVelocity(GetLaunchSpeed(height));
		}

		/// <summary>
		/// Sets the upward speed, keeping the horizontal one. A launch gives the air jumps back.
		/// </summary>
		public void LaunchByVelocity(float verticalSpeed)
		{
			Vector3 velocity = body.velocity;
			velocity.y = verticalSpeed;
			body.velocity = velocity;
			airJumpsUsed = 0;
			LaunchNotify(true);
		}

		/// <summary>
		/// The most recent safe location; with requireGround, only one that still has ground under it.
		/// </summary>
		public bool TryGetLastSafePosition(out SafeLocation location, bool requireGround)
		{
			for (int i = safeLocations.Count - 1; i >= 0; i--)
			{
				SafeLocation candidate = safeLocations[i];
				if (!requireGround || Probe(candidate.position + Vector3.up * ProbeHeight, Vector3.down, ProbeHeight + GroundTolerance * 2f, groundMask, out _))
				{
					location = candidate;
					return true;
				}
			}

			location = default;
			return false;
		}

		/// <summary>
		/// Puts the player at the last safe location that still has ground, or at the fallback when
		/// there is none. As with any teleport the velocity is kept; callers reset it as they need.
		/// </summary>
		public void ResetToLastSafePosition(Transform fallback)
		{
			if (TryGetLastSafePosition(out SafeLocation location, true))
			{
				Teleport(location.position);
			}
			else if (fallback != null)
			{
				Teleport(fallback.position);
			}
			else
			{
				Debug.LogWarning("The player has no safe position and no fallback to return to.");
			}
		}
	}
}
