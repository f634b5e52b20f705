// Stand-in for Unity's colliders (UnityEngine): shapes with world bounds by real math; no simulation.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set => m_Enabled = value;
		}

		internal override bool HostEnabled => m_Enabled;

		public bool isTrigger { get; set; }

		internal bool IsLive => !m_Destroyed && m_Enabled && (object)gameObject != null && !gameObject.m_Destroyed && gameObject.activeInHierarchy;

		public Rigidbody attachedRigidbody
		{
			get
			{
				if ((object)gameObject == null)
				{
					return null;
				}
				Rigidbody body = GetComponentInParent<Rigidbody>(true);
				return body == null ? null : body;
			}
		}

		public Bounds bounds => IsLive ? WorldBounds() : new Bounds(Vector3.zero, Vector3.zero);

		internal virtual Bounds WorldBounds()
		{
			return TransformBox(new Bounds(Vector3.zero, Vector3.one));
		}

		internal Bounds TransformBox(Bounds local)
		{
			Vector3 min = local.min;
			Vector3 max = local.max;
			Bounds result = new Bounds(transform.TransformPoint(min), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
				result.Encapsulate(transform.TransformPoint(corner));
			}
			return result;
		}

		internal float MaxScale()
		{
			Vector3 s = transform.lossyScale;
			return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
		}

		/// <summary>
		/// This gives the closest point on the world bounding box, so for a rotated box, a capsule
		/// or a mesh it can lie off the surface, where Unity returns the point on the collider's
		/// own shape.
		/// </summary>
		public virtual Vector3 ClosestPoint(Vector3 position)
		{
			return bounds.ClosestPoint(position);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds WorldBounds() => TransformBox(new Bounds(center, size));
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;

		internal override Bounds WorldBounds()
		{
			float r = radius * MaxScale();
			return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			if (!IsLive)
			{
				return position;
			}
			Vector3 c = transform.TransformPoint(center);
			float r = radius * MaxScale();
			Vector3 offset = position - c;
			return offset.magnitude <= r ? position : c + offset.normalized * r;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override Bounds WorldBounds()
		{
			Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			float half = Math.Max(0f, height / 2f - radius);
			Vector3 a = transform.TransformPoint(center + axis * half);
			Vector3 b = transform.TransformPoint(center - axis * half);
			Vector3 s = transform.lossyScale;
			float r = radius * (direction == 0 ? Math.Max(Math.Abs(s.y), Math.Abs(s.z)) : direction == 2 ? Math.Max(Math.Abs(s.x), Math.Abs(s.y)) : Math.Max(Math.Abs(s.x), Math.Abs(s.z)));
			Vector3 extent = new Vector3(r, r, r);
			Bounds result = new Bounds(a, extent * 2f);
			result.Encapsulate(new Bounds(b, extent * 2f));
			return result;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		internal override Bounds WorldBounds()
		{
			Mesh mesh = sharedMesh;
			if (mesh == null)
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				mesh = filter != null ? filter.sharedMesh : null;
			}
			// With no mesh found this stub uses a unit box, where a Unity MeshCollider without a
			// mesh has nothing to hit.
			return TransformBox(mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one));
		}
	}

	public struct ContactPoint
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal Collider m_ThisCollider;
		internal Collider m_OtherCollider;

		public Vector3 point => m_Point;
		public Vector3 normal => m_Normal;
	}

	public class Collision
	{
		internal Collider m_Collider;
		internal ContactPoint[] m_Contacts;
		internal Vector3 m_RelativeVelocity;
		internal Vector3 m_Impulse;

		public Collider collider => m_Collider;
		public Rigidbody rigidbody => m_Collider == null ? null : m_Collider.attachedRigidbody;
		public GameObject gameObject => m_Collider == null ? null : m_Collider.gameObject;
		public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
		public Vector3 impulse => m_Impulse;

		public ContactPoint GetContact(int index) => m_Contacts[index];
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;

		public Collider collider => m_Collider;
		public Vector3 point
		{
			get => m_Point;
			set => m_Point = value;
		}
		public Vector3 normal
		{
			get => m_Normal;
			set => m_Normal = value;
		}
		public float distance
		{
			get => m_Distance;
			set => m_Distance = value;
		}
		public Transform transform => m_Collider == null ? null : m_Collider.transform;
		public Rigidbody rigidbody => m_Collider == null ? null : m_Collider.attachedRigidbody;
	}
}
