// Stand-in for Component, Behaviour, MonoBehaviour and ScriptableObject (UnityEngine): lifecycle and coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_Awoken;
		internal bool m_EnableState;
		internal bool m_Started;

		public GameObject gameObject => m_GameObject;

		public Transform transform => (object)m_GameObject == null ? null : m_GameObject.m_Transform;

		/// <summary>
		/// Delegates to GameObject.CompareTag, which here only compares strings; Unity also reports
		/// an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string tag)
		{
			return m_GameObject.CompareTag(tag);
		}

		internal virtual bool HostEnabled => true;

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public bool TryGetComponent<T>(out T component)
		{
			return m_GameObject.TryGetComponent(out component);
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>(false);
		}

		public T GetComponentInParent<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentInParent<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				if (!m_Destroyed && (object)m_GameObject != null)
				{
					EngineHost.RefreshComponent(this);
				}
			}
		}

		public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && (object)m_GameObject != null && m_GameObject.activeInHierarchy;

		internal override bool HostEnabled => m_Enabled;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (m_Destroyed || (object)m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}
			return EngineHost.StartCoroutine(this, routine, null);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				EngineHost.StopCoroutine(routine);
			}
		}

		public void StopAllCoroutines()
		{
			EngineHost.StopCoroutines(this, null, null);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineHost.AddInvoke(this, methodName, time, repeatRate);
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = CreateUninitialized(type);
			EngineHost.AwakeScriptable(instance);
			return instance;
		}

		internal static ScriptableObject CreateUninitialized(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			SerializedFields.FillDefaults(instance);
			instance.name = string.Empty;
			return instance;
		}
	}
}
