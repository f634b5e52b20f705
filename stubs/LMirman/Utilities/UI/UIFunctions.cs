// Stand-in for UIFunctions (LMirman.Utilities.UI): UI focus holders and confirmation windows.
using System.Collections.Generic;
using UnityEngine;

namespace LMirman.Utilities.UI
{
	public static class UIFunctions
	{
		private static readonly HashSet<object> FocusHolders = new HashSet<object>();

		/// <summary>True while anything holds focus (a text field, an open list, a dialog...).</summary>
		public static bool IsFocused
		{
			get
			{
				FocusHolders.RemoveWhere(holder => holder is Object unityObject && unityObject == null);
				return FocusHolders.Count > 0;
			}
		}

		public static void AddFocus(object holder) => FocusHolders.Add(holder);

		public static void RemoveFocus(object holder) => FocusHolders.Remove(holder);

		/// <summary>
		/// Makes a copy of the prefab under the canvas (at the root when there is none) and opens its
		/// ConfirmationWindow with the request. Null, with an error logged, when the prefab has none.
		/// </summary>
		public static ConfirmationWindow CreateConfirmationWindow(ConfirmationWindow.Request request, GameObject prefab, Canvas canvas)
		{
			if (prefab == null)
			{
				Debug.LogError("No confirmation window prefab to create.");
				return null;
			}

			GameObject created = canvas != null ? Object.Instantiate(prefab, canvas.transform) : Object.Instantiate(prefab);
			ConfirmationWindow window = created.GetComponentInChildren<ConfirmationWindow>(true);
			if (window == null)
			{
				Debug.LogError($"{prefab.name} has no ConfirmationWindow.");
				Object.Destroy(created);
				return null;
			}

			window.Open(request);
			return window;
		}
	}
}
