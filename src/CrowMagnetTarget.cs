/*
 * Keeps a static registry of grapple magnet anchors that are currently enabled, so other code can
 * scan them. Starting a grapple fires an animator trigger and switches the solid colliders off.
 * Ending it marks the target inactive. Update keeps checking the player's distance and restores
 * the target and its colliders once the player is farther than hideRadius from the magnet point.
 * MagnetPosition places the latch point in the object's scaled and rotated frame, and
 * GetPositionOnRing projects a point onto a horizontal circle of latchRadius around it. Update
 * reads PlayerCore.Instance every frame while inactive, so that singleton must exist then.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class CrowMagnetTarget : MonoBehaviour
	{
		/// <summary>
		/// Decides whether colliders are on. Only Standing enables them; Grappling and Inactive
		/// both disable them.
		/// </summary>
		private enum ColliderContext
		{
			Standing,
			Grappling,
			Inactive,
		}

		/// <summary>
		/// Filled by OnEnable and emptied by OnDisable, so it only ever holds enabled targets,
		/// shared across all instances.
		/// </summary>
		public static readonly List<CrowMagnetTarget> Targets = new List<CrowMagnetTarget>();

		[Header("Mechanics")]
		[SerializeField]
		[Tooltip("Offset the point at which the player magnetizes towards")]
		private Vector3 latchPointOffset;

		[SerializeField]
		[Tooltip("How close to this target should the player magnetize to")]
		private float latchRadius = .5f;
		
		[SerializeField]
		[Tooltip("When the player grips to this it will be disabled. It will be re-enabled when the player leaves this radius")]
		private float hideRadius = 2.5f;

		[Header("Components")]
		[SerializeField]
		[Tooltip("Any Solid colliders to disable when grappling")]
		private Collider[] colliders;

		[SerializeField]
		private Animator animator;
		
		private ColliderContext colliderContext;
		
		/// <summary>
		/// The offset is scaled per axis by lossyScale, then rotated. Example: offset (0,1,0),
		/// uniform scale 2 and no rotation gives a point 2 units above the pivot.
		/// </summary>
		public Vector3 MagnetPosition => transform.position + transform.rotation * Vector3.Scale(latchPointOffset, transform.lossyScale);
		public float PositionRadius => latchRadius;
		
		private static readonly int IsActiveBoolAnimParam = Animator.StringToHash("Is Active");
		private static readonly int IsTargetBoolAnimParam = Animator.StringToHash("Is Target");
		private static readonly int OnGrappleTriggerAnimParam = Animator.StringToHash("On Grapple Start");
		private static readonly int OnInactiveTriggerAnimParam = Animator.StringToHash("On Grapple End");

		public bool IsActive { get; private set; }

		private void Awake()
		{
			// Prepare references
			if (animator == null)
				animator = GetComponent<Animator>();

			// If no Animator was assigned or found, this SetBool throws.
			IsActive = true;
			animator.SetBool(IsActiveBoolAnimParam, true);
		}
		
		private void OnEnable() => Targets.Add(this);
		private void OnDisable() => Targets.Remove(this);

		private void Update()
		{
			// Determine if active
			if (!IsActive && Vector3.Distance(MagnetPosition, PlayerCore.Instance.Mover.Position) > hideRadius)
			{
				IsActive = true;
				animator.SetBool(IsActiveBoolAnimParam, true);
				colliderContext = ColliderContext.Standing;
				UpdateColliderState();
			}
		}

		public Vector3 GetPositionOnRing(Vector3 source)
		{
			// Flattening the source to the magnet's height keeps the ring horizontal. A source
			// straight above or below gives a zero direction, so the result is MagnetPosition
			// itself. Example: magnet at origin, source (3,5,4), radius .5 gives (.3,0,.4).
			source.y = MagnetPosition.y;
			var directionToSource = source - MagnetPosition;
			return MagnetPosition + (directionToSource.normalized * latchRadius);
		}

		private void OnDrawGizmos()
		{
			Gizmos.DrawIcon(MagnetPosition, "MagnetGizmo.bmp", false);
		}
		private void OnDrawGizmosSelected()
		{
			Gizmos.color = new Color(.7f, .3f, .3f);
			Gizmos.DrawWireSphere(MagnetPosition, hideRadius);

			Gizmos.color = new Color(.3f, .5f, .7f);
			// This sphere's radius is fixed here and is not tied to any field.
			Gizmos.DrawWireSphere(MagnetPosition, 20f);
		}

		public void SetTargetState(bool value)
		{
			animator.SetBool(IsTargetBoolAnimParam, value);
		}

		/// <summary>
		/// IsActive stays true during the grapple; only OnEndGrapple clears it.
		/// </summary>
		public void OnStartGrapple()
		{
			animator.SetTrigger(OnGrappleTriggerAnimParam);
			colliderContext = ColliderContext.Grappling;
			UpdateColliderState();
		}
		public void OnEndGrapple()
		{
			// The target stays hidden until Update sees the player leave hideRadius.
			IsActive = false;
			colliderContext = ColliderContext.Inactive;
			UpdateColliderState();
			
			animator.SetBool(IsActiveBoolAnimParam, false);
			animator.SetTrigger(OnInactiveTriggerAnimParam);
		}
		
		/// <summary>
		/// The colliders array must be assigned. Each collider is on only in the Standing context.
		/// </summary>
		private void UpdateColliderState()
		{
			foreach (var collider in colliders)
				collider.enabled = colliderContext == ColliderContext.Standing;
		}
	}
}
