// Stand-in for coroutines and yield instructions (UnityEngine): run by EngineHost's loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
		internal object m_Wait;
		internal int m_WaitFrame;
		internal int m_WaitFixedStep;
		internal double m_WaitUntil;
		internal bool m_Done;

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current => null;

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting => !m_Predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> m_Predicate;

		public WaitWhile(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting => m_Predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Unity exposes a completed event for adding handlers; nothing here can add one, so
		/// SetDone calls none.
		/// </summary>
		private Action<AsyncOperation> m_Completed;

		public bool isDone { get; private set; }

		public bool allowSceneActivation { get; set; } = true;

		internal void SetDone()
		{
			if (isDone)
			{
				return;
			}
			isDone = true;
			Action<AsyncOperation> handlers = m_Completed;
			m_Completed = null;
			handlers?.Invoke(this);
		}
	}
}
