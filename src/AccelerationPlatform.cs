/*
 * Pushes a player's rigidbody along this object's local up axis toward a target speed while the
 * player is inside the trigger, telling the player's mover about the launch on entry and on each
 * stay.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
	[AddComponentMenu("ENA/ Platforming/Legacy/Acceleration Platform")]
	[System.Obsolete("This component is kind of buggy, use WindTrigger instead.")]
	public class AccelerationPlatform : MonoBehaviour
	{
		[SerializeField, Range(-50, 50)]
		private float speed = 10;

		[SerializeField, Range(0, 100)]
		private float acceleration = 20;

		private bool IsImmediate => acceleration <= 0;

		private void OnTriggerEnter(Collider other)
		{
			if (!other.TryGetPlayer(out PlayerCore player)) return;
			player.Mover.LaunchNotify(IsImmediate);
			Accelerate(other.attachedRigidbody);
		}

		private void OnTriggerStay(Collider other)
		{
			if (!other.TryGetPlayer(out PlayerCore player)) return;
			player.Mover.LaunchNotify(false);
			Accelerate(other.attachedRigidbody);
		}

		private void Accelerate(Rigidbody target)
		{
			Vector3 velocity = transform.InverseTransformDirection(target.velocity);
			// Only pushes while the local up speed falls short of the target in the target's
			// direction: with speed 10, an up speed of 12 is left alone. An acceleration of 0 sets
			// the speed outright.
			if ((speed >= 0 && velocity.y < speed) || (speed <= 0 && velocity.y > speed))
			{
				velocity.y = IsImmediate ? speed : Mathf.MoveTowards(velocity.y, speed, acceleration * Time.deltaTime);
				target.velocity = transform.TransformDirection(velocity);
			}
		}
	}
}
