/*
 * Plays the player's footstep, jump and landing sounds, and sets the wind volume from movement.
 * Each FixedUpdate works out the ground surface from colliders gathered by OnCollisionStay and
 * from a short downward raycast. It then advances the wind, step and landing state. Mover events
 * play jumps and reset state on teleport, and surface triggers report entry and exit through the
 * public methods. DetermineSurface picks among triggers, contacts and the raycast each time a
 * sound is created.
 */
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class PlayerAudio : MonoBehaviour
	{
		[Header("Surface Raycast")]
		[SerializeField] private LayerMask surfaceMask;

		[Header("Audio")]
		[SerializeField] private StudioEventEmitter windEmitter = default;
		[Tooltip("The fmod event path for walk sound.")]
		[SerializeField] private EventReference stepEvent;
		[Tooltip("The fmod event path for jump sound.")]
		[SerializeField] private EventReference jumpEvent;
		[Tooltip("The fmod event path for land sound.")]
		[SerializeField] private EventReference landEvent;

		/// <summary>
		/// Holds the surface from the last real contact, so it keeps its value while airborne. It
		/// falls back to Default when the contacts had no surface.
		/// </summary>
		[NotNull]
		public SurfaceDefinition LastGroundedCollision { get; private set; } = SurfaceDefinition.Default;

		private PlayerCore player;
		private PlayerMover mover;

		/// <summary>
		/// Counts consecutive fixed steps off the ground.
		/// </summary>
		private int stepsUngrounded;
		/// <summary>
		/// Largest downward speed reached in the air, used as the landing strength.
		/// </summary>
		private float ungroundedVelocity;

		/// <summary>
		/// Planar distance travelled since the last step sound.
		/// </summary>
		private float stepProgress;
		private float windStrength;

		private readonly HashSet<Collider> collisions = new HashSet<Collider>(32);
		private readonly List<TriggerSurfaceDefinition> occupiedSurfaceTriggers = new List<TriggerSurfaceDefinition>();
		private TriggerSurfaceDefinition currentSurfaceTrigger = null;
		[CanBeNull] private SurfaceDefinition raycastSurface;
		[CanBeNull] private SurfaceDefinition collisionSurface;

		private void Awake()
		{
			player = GetComponent<PlayerCore>();
			mover = player.Mover;
			mover.Jumped += MoverOnJumped;
			mover.Teleported += MoverOnTeleported;

			windStrength = 0f;
		}

		private void OnDestroy()
		{
			mover.Jumped -= MoverOnJumped;
			mover.Teleported -= MoverOnTeleported;
		}

		private void FixedUpdate()
		{
			// Determine surface from collisions, which are always updated
			collisionSurface = null;
			// HashSet order is unspecified, so when several contacts have a surface, any one of
			// them may win.
			foreach (var col in collisions)
			{
				if (ColliderSurfaceDefinition.TryGetSurface(col, out var surface))
				{
					collisionSurface = surface;
					break;
				}
			}

			if (collisions.Count > 0)
			{
				LastGroundedCollision = collisionSurface ?? SurfaceDefinition.Default;
			}

			collisions.Clear();

			// Determine surface from raycast
			raycastSurface = null;
			// The ray starts 0.1 above the mover position and is 1 unit long, so it reaches 0.9
			// below that position.
			if (Physics.Raycast(new Ray(mover.Position + new Vector3(0f, 0.1f, 0f), Vector3.down), out var hit, 1f, surfaceMask, QueryTriggerInteraction.Ignore))
			{
				raycastSurface = ColliderSurfaceDefinition.GetSurface(hit.collider);
			}

			// Update sounds
			
			var playerVelocity = mover.PersonalVelocity;
			var planarVelocity = new Vector3(playerVelocity.x, 0f, playerVelocity.z);

			var playerMovement = mover.Velocity;

			// Wind
			
			var windTarget = Mathf.Sin(Mathf.PI / 2.0f * Mathf.Clamp01(-0.02f * (playerMovement.y + 3.0f))) * 0.7f;
            
			windStrength = Mathf.MoveTowards(windStrength, windTarget, Time.deltaTime * 4f);
			windEmitter.EventInstance.setVolume(windStrength);
            
            // Footsteps
            
			if (planarVelocity.magnitude == 0f)
			{
				stepProgress = 0f;
			}
			else
			{
				stepProgress += planarVelocity.magnitude * Time.deltaTime;
			}

			// Progress still builds up in the air, so a step can sound on the first grounded
			// frame.
			if (mover.OnGround &&
				stepProgress >= GetStepThreshold(planarVelocity.magnitude))
			{
				PlayStepSound();
				stepProgress = 0f;
			}

			// Track lands
			
			if (stepsUngrounded >= 10)
			{
				ungroundedVelocity = Mathf.Max(-mover.Velocity.y, ungroundedVelocity);
			}
			else
			{
				if (ungroundedVelocity > 1f)
				{
					PlayLandSound(ungroundedVelocity);
					ungroundedVelocity = 0f;
				}
			}

			stepsUngrounded = mover.OnGround ? 0 : stepsUngrounded + 1;
		}
		

		/// <summary>
		/// The speed is clamped to 1..6 and sets a pace of 80 + 23.5·speed beats per minute. The
		/// threshold is the distance covered in one beat. Example: 4 gives 174 per minute, 0.345 s
		/// per beat, and about 1.38 distance.
		/// </summary>
		private static float GetStepThreshold(float velocity)
		{
			velocity = Mathf.Clamp(velocity, 1f, 6f);
			
			float bpm = 80f + velocity * 23.5f;
			float bpsec = 1f / (bpm / 60f);

			return velocity * bpsec;
		}

		/// <summary>
		/// The result is the square of speed/5, ranging from 0.09 at 1.5 or slower to 1 at 5 or
		/// faster.
		/// </summary>
		private static float GetStepVolume(float velocity)
		{
			velocity = Mathf.Clamp(velocity, 1.5f, 5f);
			var lerp = velocity / 5.0f;
			
			return lerp * lerp;
		}

		private void OnCollisionStay(Collision other)
		{
			collisions.Add(other.collider);
		}

		private void MoverOnJumped()
		{
			PlayJumpSound();
		}

		/// <summary>
		/// Clearing these keeps a teleport from producing a step or landing out of the movement
		/// before it.
		/// </summary>
		private void MoverOnTeleported()
		{
			stepProgress = 0f;
			ungroundedVelocity = 0f;
		}
		

		public void EnterSurfaceTrigger(TriggerSurfaceDefinition triggerSurface)
		{
			if (!occupiedSurfaceTriggers.Contains(triggerSurface))
			{
				occupiedSurfaceTriggers.Add(triggerSurface);
			}
			
			UpdateTargetTrigger();
		}

		public void ExitSurfaceTrigger(TriggerSurfaceDefinition triggerSurface)
		{
			occupiedSurfaceTriggers.Remove(triggerSurface);
			
			UpdateTargetTrigger();
		}

		/// <summary>
		/// Picks the highest-priority occupied trigger, and ties go to the later entry. The Where
		/// predicate reads currentPriority lazily, so each candidate is compared against the best
		/// found so far.
		/// </summary>
		private void UpdateTargetTrigger()
		{
			sbyte currentPriority = sbyte.MinValue;
			TriggerSurfaceDefinition target = null;
			foreach (var surface in occupiedSurfaceTriggers.Where(surface => surface.Priority >= currentPriority))
			{
				currentPriority = surface.Priority;
				target = surface;
			}

			currentSurfaceTrigger = target;
		}

		private void PlayStepSound()
		{
			// Volume
			
			var playerMovement = mover.PersonalVelocity;
			playerMovement.y = 0f;
			var volume = GetStepVolume(playerMovement.magnitude);
			
			PlaySurfaceSound(stepEvent, volume);
		}

		private void PlayJumpSound()
		{
			PlaySurfaceSound(jumpEvent, 1f);
		}

		private void PlayLandSound(float velocity)
		{
			// Volume is linear up to full at speed 12, so 6 gives 0.5.
			PlaySurfaceSound(landEvent, Mathf.Clamp01(velocity / 12f));
		}
		
		/// <summary>
		/// The order is: a trigger with positive priority, then the contact surface, then the
		/// raycast surface, then any other trigger, then the global surface.
		/// </summary>
		[NotNull]
		private SurfaceDefinition DetermineSurface()
		{
			if (currentSurfaceTrigger != null &&
				currentSurfaceTrigger.Priority > 0)
			{
				return currentSurfaceTrigger.Surface;
			}

			if (collisionSurface != null)
			{
				return collisionSurface;
			}

			if (raycastSurface != null)
			{
				return raycastSurface;
			}

			if (currentSurfaceTrigger != null)
			{
				return currentSurfaceTrigger.Surface;
			}

			return GlobalSurfaceDefinition.GetGlobalSurface();
		}

		/// <summary>
		/// Apply the surface to play at the position of the mover. This takes what sound should be played and
		/// branches off based on the surface underneath them.
		/// </summary>
		/// <param name="eventReference">The fmod event that will be played. Since this is a struct it does not need to be cached. Take the struct
		/// from the FMODUnity.StudioEventEmitter api for example.</param>
		/// <param name="volume">The sound's volume.</param>
		private void PlaySurfaceSound(EventReference eventReference, float volume)
		{
			SurfaceDefinition surface = DetermineSurface();

			// Play sound
			EventInstance soundInstance = RuntimeManager.CreateInstance(eventReference);
			soundInstance.set3DAttributes(RuntimeUtils.To3DAttributes(mover.Position));
			soundInstance.setVolume(volume);
			soundInstance.setParameterByName("FS_Surface", (float)surface.Type, false);

			soundInstance.start();
			// Releasing right after start lets FMOD free the instance once it stops, with no
			// handle kept.
			soundInstance.release();
		}
	}
}
