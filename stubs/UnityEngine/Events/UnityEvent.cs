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
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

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

		public Object GetPersistentTarget(int index) => m_PersistentCalls[index].m_Target;

		public string GetPersistentMethodName(int index) => m_PersistentCalls[index].m_MethodName;

		public void RemoveAllListeners()
		{
			Calls.Clear();
		}

		internal void AddPersistentCall(PersistentCall call)
		{
			if (m_PersistentCalls == null)
			{
				m_PersistentCalls = new List<PersistentCall>();
			}
			m_PersistentCalls.Add(call);
		}

		private List<Delegate> Calls => m_Calls ??= new List<Delegate>();

		protected void AddCall(Delegate call)
		{
			if (call != null)
			{
				Calls.Add(call);
			}
		}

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

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => AddCall(call);

		public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

		public void Invoke(T0 arg0)
		{
			foreach (Delegate call in Prepare(new object[] { arg0 }, new[] { typeof(T0) }))
			{
				((UnityAction<T0>)call)(arg0);
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => AddCall(call);

		public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (Delegate call in Prepare(new object[] { arg0, arg1 }, new[] { typeof(T0), typeof(T1) }))
			{
				((UnityAction<T0, T1>)call)(arg0, arg1);
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);

		public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);

		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			foreach (Delegate call in Prepare(new object[] { arg0, arg1, arg2 }, new[] { typeof(T0), typeof(T1), typeof(T2) }))
			{
				((UnityAction<T0, T1, T2>)call)(arg0, arg1, arg2);
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddCall(call);

		public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveCall(call);

		public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
		{
			foreach (Delegate call in Prepare(new object[] { arg0, arg1, arg2, arg3 }, new[] { typeof(T0), typeof(T1), typeof(T2), typeof(T3) }))
			{
				((UnityAction<T0, T1, T2, T3>)call)(arg0, arg1, arg2, arg3);
			}
		}
	}
}

namespace UnityEditor.Events
{
	using UnityEngine.Events;
	using Object = UnityEngine.Object;

	/// <summary>The editor's way to wire a persistent listener (tests play the editor's part).</summary>
	public static class UnityEventTools
	{
		public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => Add(unityEvent, call, PersistentListenerMode.EventDefined);

		public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => Add(unityEvent, call, PersistentListenerMode.EventDefined);

		public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) => Add(unityEvent, call, PersistentListenerMode.Void);

		public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument) => Add(unityEvent, call, PersistentListenerMode.Int).m_IntArgument = argument;

		public static void AddFloatPersistentListener(UnityEventBase unityEvent, UnityAction<float> call, float argument) => Add(unityEvent, call, PersistentListenerMode.Float).m_FloatArgument = argument;

		public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument) => Add(unityEvent, call, PersistentListenerMode.String).m_StringArgument = argument;

		public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument) => Add(unityEvent, call, PersistentListenerMode.Bool).m_BoolArgument = argument;

		public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object => Add(unityEvent, call, PersistentListenerMode.Object).m_ObjectArgument = argument;

		private static PersistentCall Add(UnityEventBase unityEvent, System.Delegate call, PersistentListenerMode mode)
		{
			if (!(call.Target is Object target))
			{
				throw new System.ArgumentException("A persistent listener must be a method of a UnityEngine.Object", nameof(call));
			}
			var persistent = new PersistentCall { m_Target = target, m_MethodName = call.Method.Name, m_Mode = mode };
			unityEvent.AddPersistentCall(persistent);
			return persistent;
		}
	}
}
