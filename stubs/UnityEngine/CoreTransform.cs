// Stand-in for Transform (UnityEngine): the hierarchy and local/world position, rotation and scale by real math.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		internal void TakeOver(Transform old)
		{
			m_LocalPosition = old.m_LocalPosition;
			m_LocalRotation = old.m_LocalRotation;
			m_LocalScale = old.m_LocalScale;
			m_Parent = old.m_Parent;
			if ((object)m_Parent != null)
			{
				m_Parent.m_Children[m_Parent.m_Children.IndexOf(old)] = this;
			}
			m_Children.AddRange(old.m_Children);
			foreach (Transform child in m_Children)
			{
				child.m_Parent = this;
			}
			old.m_Children.Clear();
			old.m_Parent = null;
		}

		private void Changed()
		{
			OnTransformChanged();
		}

		internal virtual void OnTransformChanged()
		{
		}

		public Vector3 localPosition
		{
			get => m_LocalPosition;
			set
			{
				m_LocalPosition = value;
				Changed();
			}
		}

		public Quaternion localRotation
		{
			get => m_LocalRotation;
			set
			{
				m_LocalRotation = value;
				Changed();
			}
		}

		public Vector3 localScale
		{
			get => m_LocalScale;
			set
			{
				m_LocalScale = value;
				Changed();
			}
		}

		public Vector3 localEulerAngles
		{
			get => m_LocalRotation.eulerAngles;
			set => localRotation = Quaternion.Euler(value);
		}

		public Vector3 position
		{
			get => (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
			set => localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => localRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		/// <summary>
		/// Multiplies the local scales component by component up the chain and ignores rotation.
		/// Unity derives lossyScale from the full world matrix, so the two differ once a rotation
		/// sits between non-uniform scales.
		/// </summary>
		public Vector3 lossyScale
		{
			get
			{
				if ((object)m_Parent == null)
				{
					return m_LocalScale;
				}
				return Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
			}
		}

		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 right => rotation * Vector3.right;

		public Vector3 up => rotation * Vector3.up;

		/// <summary>
		/// Built from the world position, the rotation and the product scale above, so it never has
		/// skew. Unity's matrix is the product of the parents' matrices, which does skew when a
		/// rotated child sits under a non-uniformly scaled parent.
		/// </summary>
		public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

		public Transform parent
		{
			get => m_Parent;
			set => SetParent(value, true);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.m_Parent != null)
				{
					t = t.m_Parent;
				}
				return t;
			}
		}

		public int childCount => m_Children.Count;

		public Transform GetChild(int index)
		{
			return m_Children[index];
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (IsNull(newParent))
			{
				newParent = null;
			}
			if ((object)newParent == m_Parent)
			{
				return;
			}
			if (newParent != null && newParent.IsChildOf(this))
			{
				Debug.LogError("SetParent: a transform cannot be parented to its own child.");
				return;
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = m_GameObject.activeInHierarchy;
			if ((object)m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
			}
			else
			{
				EngineHost.RemoveRoot(m_GameObject);
			}
			m_Parent = newParent;
			if (newParent != null)
			{
				newParent.m_Children.Add(this);
				EngineHost.SetSceneOfTree(m_GameObject, newParent.m_GameObject.m_Scene, newParent.m_GameObject.m_IsTemplate);
			}
			else
			{
				EngineHost.AddRoot(m_GameObject);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = newParent != null ? newParent.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
			}
			Changed();
			OnParentChanged();
			if (wasActive != m_GameObject.activeInHierarchy)
			{
				EngineHost.RefreshTree(m_GameObject);
			}
		}

		internal virtual void OnParentChanged()
		{
		}

		private static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 result = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
			return (object)m_Parent == null ? result : m_Parent.TransformPoint(result);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = (object)m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
			Vector3 unrotated = Quaternion.Inverse(m_LocalRotation) * (local - m_LocalPosition);
			return new Vector3(Div(unrotated.x, m_LocalScale.x), Div(unrotated.y, m_LocalScale.y), Div(unrotated.z, m_LocalScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 result = m_LocalRotation * Vector3.Scale(m_LocalScale, vector);
			return (object)m_Parent == null ? result : m_Parent.TransformVector(result);
		}

		public void Rotate(Vector3 eulers)
		{
			Rotate(eulers, Space.Self);
		}

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion delta = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				localRotation = m_LocalRotation * delta;
			}
			else
			{
				rotation = delta * rotation;
			}
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
			rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 1e-10f)
			{
				rotation = Quaternion.LookRotation(direction, worldUp);
			}
		}

		public Transform Find(string n)
		{
			if (n == null)
			{
				return null;
			}
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.m_Children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; (object)t != null; t = t.m_Parent)
			{
				if ((object)t == parent)
				{
					return true;
				}
			}
			return false;
		}

		public void SetAsLastSibling()
		{
			if ((object)m_Parent == null)
			{
				EngineHost.SetRootIndex(m_GameObject, int.MaxValue);
				return;
			}
			m_Parent.m_Children.Remove(this);
			m_Parent.m_Children.Add(this);
			OnParentChanged();
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(m_Children).GetEnumerator();
		}
	}
}
