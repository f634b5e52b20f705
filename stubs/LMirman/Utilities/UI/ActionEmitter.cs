// Stand-in for ActionEmitter (LMirman.Utilities.UI): numbered, named actions that buttons and input invoke.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LMirman.Utilities.UI
{
	public class ActionEmitter : MonoBehaviour
	{
		[Serializable]
		public class ActionEvent
		{
			public string name;
			public UnityEvent onTrigger = new UnityEvent();
		}

		private readonly Dictionary<int, ActionEvent> actions = new Dictionary<int, ActionEvent>();

		/// <summary>Raised when an action is set or the actions are cleared.</summary>
		public event Action ActionsUpdated = () => { };

		/// <summary>The action at that index, or null.</summary>
		public ActionEvent GetAction(int index) => actions.TryGetValue(index, out ActionEvent action) ? action : null;

		public void SetAction(int index, ActionEvent action)
		{
			actions[index] = action;
			ActionsUpdated();
		}

		public void ClearActions()
		{
			actions.Clear();
			ActionsUpdated();
		}

		public void InvokeAction(int index)
		{
			GetAction(index)?.onTrigger?.Invoke();
		}
	}
}
