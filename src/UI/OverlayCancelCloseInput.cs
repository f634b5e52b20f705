/*
 * Lets player 0's UI Cancel press ask the sibling overlay to close while it is open, and the
 * overlay's RequestClose decides whether it actually closes.
 */
using LMirman.Utilities.UI;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
	[RequireComponent(typeof(OverlayInterface))]
	[DefaultExecutionOrder(-10)]
	public class OverlayCancelCloseInput : MonoBehaviour
	{
		private OverlayInterface overlayInterface;
		private Player player;

		private void Awake()
		{
			overlayInterface = GetComponent<OverlayInterface>();
			player = ReInput.players.GetPlayer(0);
		}
		private void Update()
		{
			// While open, UI Cancel should close the overlay
			if (overlayInterface.IsOpen && player.GetButtonDown(AL.UICancel))
				overlayInterface.RequestClose();
		}
	}
}
