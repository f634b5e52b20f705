// Stand-in for GameObject (UnityEngine): components, activation down the tree, tags, messages and find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Unity's Plane and Quad members are not declared in this stub.
	/// </summary>
	public enum PrimitiveType
	{
		Sphere = 0,
		Capsule = 1,
		Cylinder = 2,
		Cube = 3
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal SceneData m_Scene;
		internal bool m_IsTemplate;
		private string m_Tag = "Untagged";

		/// <summary>
		/// Any int is stored as the layer here; Unity accepts only 0 to 31 and reports an error
		/// otherwise.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type type in components)
			{
				if (type != null && GetComponent(type) == null)
				{
					AddComponent(type);
				}
			}
		}

		internal GameObject(string name, bool template)
		{
			this.name = name;
			m_IsTemplate = template;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!template)
			{
				EngineHost.RegisterGameObject(this);
			}
		}

		public GameObject gameObject => this;

		public Transform transform => m_Transform;

		public bool activeSelf => m_ActiveSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (m_IsTemplate || m_Destroyed || !m_ActiveSelf)
				{
					return false;
				}
				Transform parent = m_Transform.m_Parent;
				return (object)parent == null || parent.m_GameObject.activeInHierarchy;
			}
		}

		/// <summary>
		/// Any string is accepted as a tag here, and null or empty becomes "Untagged"; Unity
		/// rejects a tag that is not defined in its tag list.
		/// </summary>
		public string tag
		{
			get => m_Tag;
			set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
		}

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		public void SetActive(bool value)
		{
			if (m_Destroyed || m_ActiveSelf == value)
			{
				return;
			}
			m_ActiveSelf = value;
			EngineHost.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError($"AddComponent: cannot add '{componentType}' to {name}");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				return ReplaceTransform(componentType);
			}
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in require.Types)
				{
					if (required != componentType && GetComponent(required) == null)
					{
						if (required.IsAbstract)
						{
							continue;
						}
						AddComponent(required);
					}
				}
			}
			Component component = AddComponentInternal(componentType);
			EngineHost.RefreshComponent(component);
			return component;
		}

		internal Component AddComponentInternal(Type componentType)
		{
			Component component = (Component)Activator.CreateInstance(componentType, true);
			SerializedFields.FillDefaults(component);
			component.m_GameObject = this;
			m_Components.Add(component);
			return component;
		}

		private Component ReplaceTransform(Type transformType)
		{
			if (m_Transform.GetType() == transformType || transformType.IsAssignableFrom(m_Transform.GetType()))
			{
				return m_Transform;
			}
			Transform old = m_Transform;
			Transform replacement = (Transform)Activator.CreateInstance(transformType, true);
			replacement.m_GameObject = this;
			replacement.TakeOver(old);
			m_Components[m_Components.IndexOf(old)] = replacement;
			m_Transform = replacement;
			old.m_Destroyed = true;
			return replacement;
		}

		/// <summary>
		/// Any type argument is accepted here, and default comes back when nothing matches; Unity
		/// throws ArgumentException when T is neither a Component type nor an interface.
		/// </summary>
		public T GetComponent<T>()
		{
			foreach (Component component in m_Components)
			{
				if (component is T result)
				{
					return result;
				}
			}
			return default;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in m_Components)
			{
				if (type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public T[] GetComponents<T>()
		{
			List<T> results = new List<T>();
			GetComponents(results);
			return results.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component component in m_Components)
			{
				if (component is T result)
				{
					results.Add(result);
				}
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !m_IsTemplate)
			{
				return default;
			}
			T self = GetComponent<T>();
			if (self != null)
			{
				return self;
			}
			foreach (Transform child in m_Transform.m_Children)
			{
				GameObject go = child.m_GameObject;
				if (includeInactive || go.m_ActiveSelf)
				{
					T found = go.GetComponentInChildren<T>(includeInactive);
					if (found != null)
					{
						return found;
					}
				}
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> results = new List<T>();
			GetComponentsInChildren(includeInactive, results);
			return results.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, found);
			foreach (Component component in found)
			{
				if (component is T result)
				{
					results.Add(result);
				}
			}
		}

		private void CollectInChildren(Type type, bool includeInactive, List<Component> results)
		{
			if (!includeInactive && !m_ActiveSelf)
			{
				return;
			}
			if (!includeInactive && !m_IsTemplate && !activeInHierarchy)
			{
				return;
			}
			foreach (Component component in m_Components)
			{
				if (type.IsInstanceOfType(component))
				{
					results.Add(component);
				}
			}
			foreach (Transform child in m_Transform.m_Children)
			{
				child.m_GameObject.CollectInChildren(type, includeInactive, results);
			}
		}

		public T GetComponentInParent<T>(bool includeInactive)
		{
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				GameObject go = t.m_GameObject;
				if (includeInactive || go.activeInHierarchy || go.m_IsTemplate)
				{
					T found = go.GetComponent<T>();
					if (found != null)
					{
						return found;
					}
				}
			}
			return default;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = EngineHost.SendMessageTo(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError($"SendMessage {methodName} has no receiver!");
			}
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			// The mesh is a new Mesh that is named after the primitive, not Unity's built-in
			// primitive mesh.
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
			go.AddComponent<MeshRenderer>();
			switch (type)
			{
				case PrimitiveType.Sphere:
					go.AddComponent<SphereCollider>();
					break;
				case PrimitiveType.Capsule:
				case PrimitiveType.Cylinder:
					go.AddComponent<CapsuleCollider>();
					break;
				case PrimitiveType.Cube:
					go.AddComponent<BoxCollider>();
					break;
				default:
					go.AddComponent<MeshCollider>();
					break;
			}
			return go;
		}

		public static GameObject Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in EngineHost.LiveGameObjects())
				{
					if ((object)go.m_Transform.m_Parent == null && go.name == rootName && go.activeInHierarchy)
					{
						if (slash < 0)
						{
							return go;
						}
						Transform found = go.m_Transform.Find(path.Substring(slash + 1));
						if (found != null && found.gameObject.activeInHierarchy)
						{
							return found.gameObject;
						}
					}
				}
				return null;
			}
			foreach (GameObject go in EngineHost.LiveGameObjects())
			{
				if (go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> results = new List<GameObject>();
			foreach (GameObject go in EngineHost.LiveGameObjects())
			{
				if (go.m_Tag == tag && go.activeInHierarchy)
				{
					results.Add(go);
				}
			}
			return results.ToArray();
		}
	}
}
