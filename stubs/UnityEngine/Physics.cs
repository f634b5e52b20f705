// Stand-in for UnityEngine.Physics (UnityEngine): queries against the enabled colliders' world bounds; trigger and contact messages from bounds overlap.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers { get; set; } = true;

		private static readonly Dictionary<(Collider, Collider), bool> Touching = new Dictionary<(Collider, Collider), bool>();

		private static List<Collider> LiveColliders(int layerMask, QueryTriggerInteraction query)
		{
			bool hitTriggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			List<Collider> list = new List<Collider>();
			foreach (Collider collider in Object.FindObjectsOfType<Collider>())
			{
				if (!collider.IsLive || (collider.isTrigger && !hitTriggers))
				{
					continue;
				}
				if ((layerMask & (1 << collider.gameObject.layer)) == 0)
				{
					continue;
				}
				list.Add(collider);
			}
			return list;
		}

		private static bool RayBox(Collider collider, Bounds box, Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = default;
			Vector3 origin = ray.origin;
			Vector3 dir = ray.direction;
			// Hits are found against each collider's axis-aligned world bounds, not its shape as
			// in Unity, so a ray can hit the empty corners around a sphere, a capsule or a rotated
			// box.
			if (dir.sqrMagnitude < 1e-12f || box.Contains(origin))
			{
				return false;
			}
			Vector3 lo = box.min;
			Vector3 hi = box.max;
			float tMin = float.NegativeInfinity;
			float tMax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dir[i]) < 1e-9f)
				{
					if (origin[i] < lo[i] || origin[i] > hi[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (lo[i] - origin[i]) / dir[i];
				float t2 = (hi[i] - origin[i]) / dir[i];
				float enterSign = -1f;
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
					enterSign = 1f;
				}
				if (t1 > tMin)
				{
					tMin = t1;
					axis = i;
					sign = enterSign;
				}
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax)
				{
					return false;
				}
			}
			if (tMin < 0f || tMin > maxDistance || axis < 0)
			{
				return false;
			}
			Vector3 normal = Vector3.zero;
			normal[axis] = sign;
			hit.m_Collider = collider;
			hit.m_Distance = tMin;
			hit.m_Point = ray.GetPoint(tMin);
			hit.m_Normal = normal;
			return true;
		}

		private static List<RaycastHit> CastAll(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction query)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider collider in LiveColliders(layerMask, query))
			{
				Bounds box = collider.WorldBounds();
				if (radius > 0f)
				{
					box.Expand(radius * 2f);
				}
				if (RayBox(collider, box, ray, maxDistance, out RaycastHit hit))
				{
					if (radius > 0f)
					{
						hit.m_Point -= hit.m_Normal * radius;
					}
					hits.Add(hit);
				}
			}
			// Hits are sorted nearest first here, while Unity's RaycastAll and RaycastNonAlloc
			// give no order, so code that relies on this order behaves differently in Unity.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		private static bool CastFirst(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction query, out RaycastHit hitInfo)
		{
			List<RaycastHit> hits = CastAll(ray, radius, maxDistance, layerMask, query);
			hitInfo = hits.Count > 0 ? hits[0] : default;
			return hits.Count > 0;
		}

		private static int Fill<T>(List<T> found, T[] results)
		{
			int count = Math.Min(found.Count, results.Length);
			for (int i = 0; i < count; i++)
			{
				results[i] = found[i];
			}
			return count;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return CastFirst(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction, out RaycastHit _);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return CastFirst(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return CastFirst(ray, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
		}

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Fill(CastAll(ray, 0f, maxDistance, layerMask, queryTriggerInteraction), results);
		}

		private static List<Collider> SphereOverlap(Vector3 position, float radius, int layerMask, QueryTriggerInteraction query)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider collider in LiveColliders(layerMask, query))
			{
				// Tests the sphere against the collider's bounding box, so it can report colliders
				// whose actual shape the sphere misses, unlike Unity.
				if (collider.WorldBounds().SqrDistance(position) <= radius * radius)
				{
					found.Add(collider);
				}
			}
			return found;
		}

		private static List<Collider> BoxOverlap(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction query)
		{
			Vector3 ax = orientation * new Vector3(halfExtents.x, 0f, 0f);
			Vector3 ay = orientation * new Vector3(0f, halfExtents.y, 0f);
			Vector3 az = orientation * new Vector3(0f, 0f, halfExtents.z);
			// The oriented box is widened to its axis-aligned enclosing box, so rotated CheckBox
			// queries find more than Unity's oriented test. Example: half extents (1, 1, 1)
			// rotated 45 degrees about y give x and z extents of about 1.41.
			Vector3 extent = new Vector3(
				Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
				Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
				Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			Bounds box = new Bounds(center, extent * 2f);
			List<Collider> found = new List<Collider>();
			foreach (Collider collider in LiveColliders(layerMask, query))
			{
				if (collider.WorldBounds().Intersects(box))
				{
					found.Add(collider);
				}
			}
			return found;
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Fill(SphereOverlap(position, radius, layerMask, queryTriggerInteraction), results);
		}

		public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return BoxOverlap(center, halfExtents, Normalized(orientation), layerMask, queryTriggerInteraction).Count > 0;
		}

		private static Quaternion Normalized(Quaternion q)
		{
			return q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f ? Quaternion.identity : q;
		}

		// Host hook: one fixed step. Non-kinematic bodies move by their velocity (and gravity), then
		// overlap pairs are compared with the previous step's to send the trigger and collision messages.
		internal static void HostFixedStep(float dt)
		{
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
			{
				if (body.IsLive)
				{
					body.FixedStep(dt);
				}
			}

			List<Collider> colliders = new List<Collider>();
			foreach (Collider collider in Object.FindObjectsOfType<Collider>())
			{
				if (collider.IsLive)
				{
					colliders.Add(collider);
				}
			}
			Bounds[] bounds = new Bounds[colliders.Count];
			Rigidbody[] bodies = new Rigidbody[colliders.Count];
			for (int i = 0; i < colliders.Count; i++)
			{
				bounds[i] = colliders[i].WorldBounds();
				bodies[i] = colliders[i].attachedRigidbody;
			}

			Dictionary<(Collider, Collider), bool> current = new Dictionary<(Collider, Collider), bool>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i];
					Collider b = colliders[j];
					Rigidbody ra = bodies[i];
					Rigidbody rb = bodies[j];
					if ((ra == null && rb == null) || (ra != null && ra == rb))
					{
						continue;
					}
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !IsDynamic(ra) && !IsDynamic(rb))
					{
						continue;
					}
					// Only bounds overlap is tested, and nothing separates the bodies afterwards,
					// unlike Unity, which resolves contacts. Dynamic bodies pass through colliders
					// and get Stay messages for as long as they overlap.
					if (bounds[i].Intersects(bounds[j]))
					{
						current[Key(a, b)] = trigger;
					}
				}
			}

			List<(Collider, Collider)> exited = new List<(Collider, Collider)>();
			foreach (KeyValuePair<(Collider, Collider), bool> pair in Touching)
			{
				if (!current.ContainsKey(pair.Key))
				{
					exited.Add(pair.Key);
				}
			}
			List<KeyValuePair<(Collider, Collider), bool>> previous = new List<KeyValuePair<(Collider, Collider), bool>>(Touching);
			Touching.Clear();
			foreach (KeyValuePair<(Collider, Collider), bool> pair in current)
			{
				Touching[pair.Key] = pair.Value;
			}

			foreach (KeyValuePair<(Collider, Collider), bool> pair in previous)
			{
				if (exited.Contains(pair.Key))
				{
					Send(pair.Key.Item1, pair.Key.Item2, pair.Value, "Exit");
				}
			}
			foreach (KeyValuePair<(Collider, Collider), bool> pair in current)
			{
				bool stay = false;
				foreach (KeyValuePair<(Collider, Collider), bool> old in previous)
				{
					if (old.Key.Equals(pair.Key))
					{
						stay = true;
						break;
					}
				}
				Send(pair.Key.Item1, pair.Key.Item2, pair.Value, stay ? "Stay" : "Enter");
			}
		}

		private static bool IsDynamic(Rigidbody body) => body != null && !body.isKinematic;

		private static (Collider, Collider) Key(Collider a, Collider b)
		{
			return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
		}

		private static void Send(Collider a, Collider b, bool trigger, string phase)
		{
			if (trigger)
			{
				Deliver(a, "OnTrigger" + phase, b);
				Deliver(b, "OnTrigger" + phase, a);
			}
			else
			{
				if (IsAlive(a))
				{
					Deliver(a, "OnCollision" + phase, MakeCollision(a, b));
				}
				if (IsAlive(b))
				{
					Deliver(b, "OnCollision" + phase, MakeCollision(b, a));
				}
			}
		}

		private static Collision MakeCollision(Collider self, Collider other)
		{
			Bounds mine = self.IsLive ? self.WorldBounds() : new Bounds(self.transform.position, Vector3.zero);
			Bounds theirs = other.IsLive ? other.WorldBounds() : mine;
			Vector3 point = theirs.ClosestPoint(mine.center);
			Vector3 normal = mine.center - theirs.center;
			// Unity computes contacts from the shapes and may report several. Here there is one,
			// with its point on the other box nearest this box's center and its normal along the
			// line between the centers.
			ContactPoint contact = new ContactPoint
			{
				m_Point = point,
				m_Normal = normal.sqrMagnitude > 0f ? normal.normalized : Vector3.up,
				m_ThisCollider = self,
				m_OtherCollider = other
			};
			Rigidbody selfBody = self.attachedRigidbody;
			Rigidbody otherBody = other.attachedRigidbody;
			Vector3 selfVelocity = selfBody != null ? selfBody.velocity : Vector3.zero;
			Vector3 otherVelocity = otherBody != null ? otherBody.velocity : Vector3.zero;
			return new Collision
			{
				m_Collider = other,
				m_Contacts = new[] { contact },
				m_RelativeVelocity = otherVelocity - selfVelocity,
				// What stops the approach along the normal, pushed into the other body (up for a body landing on this one).
				m_Impulse = -contact.m_Normal * (Mathf.Max(0f, Vector3.Dot(otherVelocity - selfVelocity, contact.m_Normal)) * (otherBody != null ? otherBody.mass : selfBody != null ? selfBody.mass : 1f))
			};
		}

		private static bool IsAlive(Collider collider)
		{
			return collider != null && (object)collider.gameObject != null && !collider.gameObject.m_Destroyed;
		}

		private static void Deliver(Collider receiver, string message, object argument)
		{
			if (!IsAlive(receiver))
			{
				return;
			}
			receiver.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = receiver.attachedRigidbody;
			if (body != null && body.gameObject != receiver.gameObject)
			{
				body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
