// Stand-in for UnityEngine.Rigidbody (UnityEngine): keeps its state; the host's fixed step moves it by its velocity.
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotation = 112
	}

	public class Rigidbody : Component
	{
		private const float SleepVelocity = 0.1f;

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool freezeRotation { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public Vector3 centerOfMass { get; set; }

		public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

		public Vector3 position
		{
			get => transform.position;
			set => transform.position = value;
		}

		public Quaternion rotation
		{
			get => transform.rotation;
			set => transform.rotation = value;
		}

		internal bool IsLive => !m_Destroyed && (object)gameObject != null && !gameObject.m_Destroyed && gameObject.activeInHierarchy;

		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}

		public void MoveRotation(Quaternion rot)
		{
			transform.rotation = rot;
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic)
			{
				return;
			}
			switch (mode)
			{
				case ForceMode.Force:
					// Velocity changes at once here. Unity collects added forces and applies them
					// during the next physics step, so velocity read right after AddForce differs.
					velocity += force / mass * Time.fixedDeltaTime;
					break;
				case ForceMode.Acceleration:
					velocity += force * Time.fixedDeltaTime;
					break;
				case ForceMode.Impulse:
					velocity += force / mass;
					break;
				default:
					velocity += force;
					break;
			}
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 center = worldCenterOfMass;
			Vector3 origin = explosionPosition - new Vector3(0f, upwardsModifier, 0f);
			Vector3 offset = center - origin;
			float distance = (center - explosionPosition).magnitude;
			if (explosionRadius > 0f && distance > explosionRadius)
			{
				return;
			}
			float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
			Vector3 direction = offset.sqrMagnitude > 0f ? offset.normalized : Vector3.up;
			AddForce(direction * (explosionForce * falloff), mode);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			// The position is ignored, so no torque or spin results, unlike Unity, which also
			// turns the body by the force's offset from its center of mass.
			AddForce(force, mode);
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			bool any = false;
			Bounds total = new Bounds(transform.position, Vector3.zero);
			foreach (Collider collider in GetComponentsInChildren<Collider>())
			{
				if (!collider.IsLive || collider.attachedRigidbody != this)
				{
					continue;
				}
				if (any)
				{
					total.Encapsulate(collider.WorldBounds());
				}
				else
				{
					total = collider.WorldBounds();
					any = true;
				}
			}
			return total.ClosestPoint(position);
		}

		public bool IsSleeping()
		{
			return isKinematic || (velocity.sqrMagnitude < SleepVelocity * SleepVelocity && angularVelocity.sqrMagnitude < SleepVelocity * SleepVelocity);
		}

		internal void FixedStep(float dt)
		{
			if (isKinematic)
			{
				return;
			}
			Vector3 v = velocity;
			if (useGravity)
			{
				v += Physics.gravity * dt;
			}
			if (drag > 0f)
			{
				v *= Mathf.Clamp01(1f - drag * dt);
			}
			RigidbodyConstraints c = constraints;
			if ((c & RigidbodyConstraints.FreezePositionX) != 0)
			{
				v.x = 0f;
			}
			if ((c & RigidbodyConstraints.FreezePositionY) != 0)
			{
				v.y = 0f;
			}
			if ((c & RigidbodyConstraints.FreezePositionZ) != 0)
			{
				v.z = 0f;
			}
			velocity = v;
			if (v != Vector3.zero)
			{
				transform.position += v * dt;
			}
			Vector3 w = angularVelocity;
			if (angularDrag > 0f)
			{
				w *= Mathf.Clamp01(1f - angularDrag * dt);
				angularVelocity = w;
			}
			if (!freezeRotation && (c & RigidbodyConstraints.FreezeRotation) == 0 && w.sqrMagnitude > 1e-12f)
			{
				transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
			}
		}
	}
}
