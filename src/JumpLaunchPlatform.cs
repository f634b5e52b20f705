/*
 * Launches a player upward on trigger entry, either to a fixed jump height or by bouncing back its
 * current vertical speed, and passes the resulting height to PlaySound.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
	[AddComponentMenu("ENA/ Platforming/Jump Launch Platform")]
	public class JumpLaunchPlatform : MonoBehaviour
	{
		[SerializeField, Range(0, 10)]
		private float jumpHeight = 2;

		[Tooltip("When true will take the player's current velocity on contact. Otherwise will launch the player at full speed on any collision.")]
		[SerializeField]
		private bool inheritSpeed = false;

		[ShowIf(nameof(inheritSpeed))]
		[Tooltip("Limit bounce velocity to the jump height defined.")]
		[SerializeField]
		private bool clampBounce = true;

		[ShowIf(nameof(inheritSpeed))]
		[Tooltip("How much of the player speed to scale by on contact.")]
		[SerializeField, Range(0, 2)]
		private float bounciness = 1;

		/// <summary>
		/// This is the launch speed that reaches jumpHeight under 9.81 gravity, from v = sqrt(2gh);
		/// a height of 2 gives about 6.26.
		/// </summary>
		private float InitialVelocity => Mathf.Sqrt(2f * 9.81f * jumpHeight);

		private void OnTriggerEnter(Collider other)
		{
			if (!other.TryGetPlayer(out PlayerCore player)) return;

			if (inheritSpeed)
			{
				// The incoming vertical speed is scaled by bounciness and capped at
				// InitialVelocity when clampBounce is set. Falling at 8 with bounciness 1 and
				// height 2 gives about 6.26.
				float clampedSpeed = Mathf.Clamp(Mathf.Abs(player.Rigidbody.velocity.y) * bounciness, 0, clampBounce ? InitialVelocity : float.MaxValue);
				player.Mover.LaunchByVelocity(clampedSpeed);

				// Turns the launch speed back into a height, h = v² / 2g, so both branches hand
				// PlaySound a height.
				float newHeight = Mathf.Pow(clampedSpeed, 2) / (2f * 9.81f);
				PlaySound(newHeight);
			}
			else
			{
				player.Mover.LaunchByHeight(jumpHeight);
				PlaySound(jumpHeight);
			}
		}

		private void PlaySound(float height)
		{
		}

		private void OnDrawGizmosSelected()
		{
			Gizmos.DrawLine(transform.position, transform.position + Vector3.up * jumpHeight);
			Gizmos.DrawCube(transform.position + Vector3.up * jumpHeight, Vector3.one * 0.2f);
		}
	}
}
