using System;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// The game's confirmation window (the prefab "UI/Confirmation Window"). A CustomRequest can
	/// hold the confirm button back for some seconds after opening, and an empty cancel text leaves
	/// only the confirm button.
	/// </summary>
	public class ENAConfirmationWindow : ConfirmationWindow
	{
		/// <summary>
		/// A request whose confirm becomes usable holdSeconds (unscaled) after the window opens.
		/// </summary>
		public class CustomRequest : Request
		{
			public CustomRequest(Action onConfirm, Action onCancel, string title, string body, string confirmText, string cancelText, float holdSeconds = 0f)
				: base(onConfirm, onCancel, title, body, confirmText, cancelText)
			{
				HoldSeconds = Mathf.Max(holdSeconds, 0f);
			}

			public float HoldSeconds { get; }
		}

		[Header("Text")]
		[SerializeField, Required] private TMP_Text titleText;
		[SerializeField, Required] private TMP_Text bodyText;
		[SerializeField, Required] private TMP_Text confirmText;
		[SerializeField, Required] private TMP_Text cancelText;

		[Header("Buttons")]
		[SerializeField, Required] private Button confirmButton;
		[SerializeField, Required] private Button cancelButton;
		[SerializeField] private Image holdProgressImage;

		private float holdSeconds;
		private float timeOpen;

		private bool CanConfirm => timeOpen >= holdSeconds;

		private void Awake()
		{
			confirmButton.onClick.AddListener(Confirm);
			cancelButton.onClick.AddListener(Cancel);
		}

		private void Update()
		{
			if (!IsOpen)
			{
				return;
			}

			// Unscaled, so the hold runs out in paused menus too.
			timeOpen += Time.unscaledDeltaTime;
			confirmButton.interactable = CanConfirm;
			if (holdProgressImage != null)
			{
				holdProgressImage.fillAmount = holdSeconds > 0f ? Mathf.Clamp01(timeOpen / holdSeconds) : 1f;
			}
		}

		protected override void ShowRequest(Request request)
		{
			holdSeconds = request is CustomRequest customRequest ? customRequest.HoldSeconds : 0f;
			timeOpen = 0f;

			titleText.text = request.Title;
			bodyText.text = request.Body;
			confirmText.text = request.ConfirmText;
			cancelText.text = request.CancelText;

			bool hasCancel = !string.IsNullOrEmpty(request.CancelText);
			cancelButton.gameObject.SetActive(hasCancel);
			confirmButton.interactable = CanConfirm;

			// Cancel is selected first where there is one, so a stray submit does not confirm.
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(hasCancel ? cancelButton.gameObject : confirmButton.gameObject);
			}
		}

		/// <summary>
		/// Ignored until the hold has run out.
		/// </summary>
		public override void Confirm()
		{
			if (!CanConfirm)
			{
				return;
			}
			base.Confirm();
		}
	}
}
