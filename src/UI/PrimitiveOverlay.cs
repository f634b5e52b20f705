/*
 * Generic overlay whose closing is set by two inspector flags. Interact closes it from its own
 * Update while open, and outside close requests succeed only when acceptCloseRequests is set.
 */
using LMirman.Utilities.UI;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
	public class PrimitiveOverlay : OverlayInterface
	{
		[SerializeField, Tooltip("When true will close the overlay when players input \"UICancel\" such as ESC on keyboard or B on gamepad")]
		private bool acceptCloseRequests = default;
		[SerializeField, Tooltip("When true will close the overlay when the player inputs \"Interact\"")]
		private bool closeOnInteractInput = default;

		private Player player;

		protected override void Awake()
		{
			base.Awake();

			player = ReInput.players.GetPlayer(0);
		}
		private void Update()
		{
			if (!IsOpen)
				return;

			// Interact close conditions
			if (closeOnInteractInput && player.GetButtonDown(AL.Interact))
			{
				Close();
				return;
			}
		}
		public override bool RequestClose()
		{
			// With the flag off, RequestClose returns false and the overlay stays open.
			if (!acceptCloseRequests)
				return false;

			Close();
			return true;
		}
	}
}
