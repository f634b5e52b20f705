/*
 * Treats the mouse as active after more than 25 units of accumulated screen movement while the
 * cursor is unlocked. It stays active for 7 seconds of unscaled time after that.
 * MouseActiveUpdated fires only when the flag flips, and CursorState listens to it to refresh
 * cursor visibility.
 */
using System;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary> Monitors whether the mouse is currently "active" (that is, the user is using the mouse actively) </summary>
	public class CursorStateObserver : MonoBehaviour
	{
		private const float mouseWakeMovementRequired = 25f;
		private const float mouseWakePeriod = 7f;

		public static bool IsMouseActive { get; private set; } = false;
		/// <summary>
		/// Starts with an empty handler, so invoking it with no subscribers does not throw.
		/// </summary>
		public static event Action<bool> MouseActiveUpdated = _ => { };

		private float mouseWakeTimer;
		private float mouseWakeDelta;

		private Player player = null!;

		private void Start()
		{
			player = ReInput.players.GetPlayer(0);
			CursorState.UpdateCursorProperties();
		}

		private void Update()
		{
			// Unscaled time keeps the countdown running while the game's time scale is zero.
			mouseWakeTimer -= Time.unscaledDeltaTime;

			bool hasMouse = player.controllers.hasMouse;
			// Movement is not accumulated while the cursor is locked, so mouse-look does not wake
			// the cursor.
			if (hasMouse && Cursor.lockState != CursorLockMode.Locked)
			{
				mouseWakeDelta += player.controllers.Mouse.screenPositionDelta.magnitude;
				if (mouseWakeDelta > mouseWakeMovementRequired)
				{
					// The accumulator resets on each wake, so every further 25 units of movement
					// renews the 7-second window.
					mouseWakeDelta = 0;
					mouseWakeTimer = mouseWakePeriod;
				}
			}

			bool nextMouseWakeState = mouseWakeTimer > 0;

			bool previousMouseWakeState = IsMouseActive;
			IsMouseActive = nextMouseWakeState;
			if (nextMouseWakeState != previousMouseWakeState)
			{
				MouseActiveUpdated(nextMouseWakeState);
			}
		}
	}
}
