// Stand-in for UnityEvent (UnityEngine.Events): runtime listeners and serialized persistent calls, really invoked.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public enum PersistentListenerMode
	{
		EventDefined,
		Void,
		Object,
		Int,
		Float,
		String,
		Bool
	}

	/// <summary>A listener the editor wires: a public method of an object, with the event's arguments or one fixed argument.</summary>
	[Serializable]
	public class PersistentCall
	{
		[SerializeField] internal Object m_Target;
		[SerializeField] internal string m_MethodName;
		[SerializeField] internal PersistentListenerMode m_Mode;
		[SerializeField] internal Object m_ObjectArgument;
		[SerializeField] internal int m_IntArgument;
		[SerializeField] internal float m_FloatArgument;
		[SerializeField] internal string m_StringArgument;
		[SerializeField] internal bool m_BoolArgument;

		internal void Invoke(object[] eventArgs, Type[] eventTypes)
		{
			if (m_Target == null || string.IsNullOrEmpty(m_MethodName))
			{
				return;
			}
			Type[] types;
			object[] args;
			switch (m_Mode)
			{
				case PersistentListenerMode.Void: types = Type.EmptyTypes; args = Array.Empty<object>(); break;
				case PersistentListenerMode.Object: types = new[] { typeof(Object) }; args = new object[] { m_ObjectArgument }; break;
				case PersistentListenerMode.Int: types = new[] { typeof(int) }; args = new object[] { m_IntArgument }; break;
				case PersistentListenerMode.Float: types = new[] { typeof(float) }; args = new object[] { m_FloatArgument }; break;
				case PersistentListenerMode.String: types = new[] { typeof(string) }; args = new object[] { m_StringArgument }; break;
				case PersistentListenerMode.Bool: types = new[] { typeof(bool) }; args = new object[] { m_BoolArgument }; break;
				default: types = eventTypes; args = eventArgs; break;
			}
			MethodInfo method = Find(types);
			if (method == null && m_Mode == PersistentListenerMode.EventDefined && eventTypes.Length > 0)
			{
				method = Find(Type.EmptyTypes);
				args = Array.Empty<object>();
			}
			if (method == null)
			{
				Debug.LogError($"UnityEvent: no method {m_MethodName} on {m_Target.GetType().Name}");
				return;
			}
			try
			{
				method.Invoke(m_Target, args);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		private MethodInfo Find(Type[] types)
		{
			foreach (MethodInfo method in m_Target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (method.Name != m_MethodName)
				{
					continue;
				}
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length != types.Length)
				{
					continue;
				}
				bool match = true;
				for (int i = 0; i < types.Length; i++)
				{
					match &= parameters[i].ParameterType.IsAssignableFrom(types[i]) || (types[i] == typeof(Object) && typeof(Object).IsAssignableFrom(parameters[i].ParameterType));
				}
				if (match)
				{
					return method;
				}
			}
			return null;
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		private List<Delegate> m_Calls = new List<Delegate>();

		public int GetPersistentEventCount() => m_PersistentCalls == null ? 0 : m_PersistentCalls.Count;

		private List<Delegate> Calls => m_Calls ??= new List<Delegate>();

		protected void AddCall(Delegate call)
		{
			if (call != null)
			{
				Calls.Add(call);
			}
		}

		/// <summary>
		/// Removes only the last matching delegate, where Unity's RemoveListener removes every
		/// match; a listener added twice is still called once after one removal here.
		/// </summary>
		protected void RemoveCall(Delegate call)
		{
			int index = Calls.LastIndexOf(call);
			if (index >= 0)
			{
				Calls.RemoveAt(index);
			}
		}

		/// <summary>Runs the persistent calls, then returns the runtime listeners to call (a copy, so listeners may change the list).</summary>
		protected Delegate[] Prepare(object[] args, Type[] types)
		{
			if (m_PersistentCalls != null)
			{
				foreach (PersistentCall call in m_PersistentCalls.ToArray())
				{
					call?.Invoke(args, types);
				}
			}
			return Calls.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => AddCall(call);

		public void RemoveListener(UnityAction call) => RemoveCall(call);

		public void Invoke()
		{
			foreach (Delegate call in Prepare(Array.Empty<object>(), Type.EmptyTypes))
			{
				((UnityAction)call)();
			}
		}
	}

	/// <summary>
	/// Offers no RemoveListener, unlike Unity's UnityEvent&lt;T0&gt;, so a listener added here
	/// cannot be taken off.
	/// </summary>
	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => AddCall(call);

		public void Invoke(T0 arg0)
		{
			foreach (Delegate call in Prepare(new object[] { arg0 }, new[] { typeof(T0) }))
			{
				((UnityAction<T0>)call)(arg0);
			}
		}
	}
}
