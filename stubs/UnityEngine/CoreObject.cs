// Stand-in for UnityEngine.Object (UnityEngine): identity, Unity's null rule, destroy, instantiate and find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		private static int s_NextId;
		internal readonly int m_InstanceId;
		internal bool m_Destroyed;
		internal bool m_Destroying;
		internal bool m_IsAsset;
		private string m_Name = string.Empty;

		public HideFlags hideFlags { get; set; }

		public Object()
		{
			m_InstanceId = ++s_NextId;
		}

		public string name
		{
			get
			{
				if (this is Component component && (object)component.m_GameObject != null)
				{
					return component.m_GameObject.name;
				}
				return m_Name;
			}
			set
			{
				if (this is Component component && (object)component.m_GameObject != null)
				{
					component.m_GameObject.name = value;
					return;
				}
				m_Name = value ?? string.Empty;
			}
		}

		public int GetInstanceID()
		{
			return m_InstanceId;
		}

		public override string ToString()
		{
			return $"{name} ({GetType().FullName})";
		}

		public override int GetHashCode()
		{
			return m_InstanceId;
		}

		public override bool Equals(object other)
		{
			if (other is Object obj)
			{
				return this == obj;
			}
			return other == null && m_Destroyed;
		}

		internal static bool IsNull(Object obj)
		{
			return (object)obj == null || obj.m_Destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object obj)
		{
			return !IsNull(obj);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}
			EngineHost.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj))
			{
				return;
			}
			EngineHost.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target))
			{
				return;
			}
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null)
			{
				return;
			}
			SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
		}

		public static Object Instantiate(Object original)
		{
			return ObjectCloner.Instantiate(original, null, false, false, default, default);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return ObjectCloner.Instantiate(original, parent, false, false, default, default);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return ObjectCloner.Instantiate(original, null, false, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return ObjectCloner.Instantiate(original, parent, false, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectOfType(type, false);
		}

		public static Object FindObjectOfType(Type type, bool includeInactive)
		{
			List<Object> found = EngineHost.FindObjects(type, includeInactive);
			return found.Count > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>(false);
		}

		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
		{
			List<Object> found = EngineHost.FindObjects(typeof(T), includeInactive);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
			{
				result[i] = (T)found[i];
			}
			return result;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T), false);
		}

		public static T FindAnyObjectByType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T), false);
		}
	}
}
