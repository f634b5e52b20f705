// Stand-in for the confirmation window (LMirman.Utilities.UI): shows a request, runs its confirm or cancel action once.
using System;
using UnityEngine;

namespace LMirman.Utilities.UI
{
	/// <summary>
	/// Opened by UIFunctions.CreateConfirmationWindow. It holds UI focus while open; Confirm or
	/// Cancel closes it (destroying its object) and then runs the request's action.
	/// </summary>
	public class ConfirmationWindow : MonoBehaviour
	{
		public class Request
		{
			public Request(Action onConfirm, Action onCancel, string title, string body, string confirmText, string cancelText)
			{
				OnConfirm = onConfirm;
				OnCancel = onCancel;
				Title = title;
				Body = body;
				ConfirmText = confirmText;
				CancelText = cancelText;
			}

			public Action OnConfirm { get; }
			public Action OnCancel { get; }
			public string Title { get; }
			public string Body { get; }
			public string ConfirmText { get; }
			public string CancelText { get; }
		}

		public Request CurrentRequest { get; private set; }
		public bool IsOpen { get; private set; }

		public void Open(Request request)
		{
			CurrentRequest = request;
			IsOpen = true;
			UIFunctions.AddFocus(this);
			ShowRequest(request);
		}

		/// <summary>Puts the request's texts on the window.</summary>
		protected virtual void ShowRequest(Request request)
		{
		}

		public virtual void Confirm()
		{
			if (Close())
			{
				CurrentRequest.OnConfirm?.Invoke();
			}
		}

		public virtual void Cancel()
		{
			if (Close())
			{
				CurrentRequest.OnCancel?.Invoke();
			}
		}

		/// <summary>False when it was not open.</summary>
		protected virtual bool Close()
		{
			if (!IsOpen)
			{
				return false;
			}

			IsOpen = false;
			UIFunctions.RemoveFocus(this);
			Destroy(gameObject);
			return true;
		}

		protected virtual void OnDestroy()
		{
			UIFunctions.RemoveFocus(this);
		}
	}
}
