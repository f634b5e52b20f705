using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary> This static class allows enabling or disabling the cursor's visibility on screen. </summary>
	public static class CursorState
	{
		private static bool playerHidingCursor = false;

		/// <summary>
		/// The static constructor runs on first use of the class, so cursor updates only follow
		/// mouse activity changes once something has touched CursorState.
		/// </summary>
		static CursorState()
		{
			CursorStateObserver.MouseActiveUpdated += MouseStateObserverOnMouseActiveUpdated;
		}

		private static void MouseStateObserverOnMouseActiveUpdated(bool isCursorActive)
		{
			UpdateCursorProperties();
		}

		/// <summary>
		/// Attempt to hide the cursor, or allow the cursor to be visible when it should be.
		/// Calling this multiple times will negate previously making the cursor visible (that is, previously hiding the cursor will be ignored).
		/// </summary>
		public static void SetPlayerCursorHideState(bool isPlayerHidingCursor)
		{
			playerHidingCursor = isPlayerHidingCursor;
			UpdateCursorProperties();
		}

		public static void UpdateCursorProperties()
		{
			// The cursor shows only while the mouse is active and the player is not hiding it.
			Cursor.visible = CursorStateObserver.IsMouseActive && !playerHidingCursor;
			// Hiding also locks the cursor, which stops the observer from counting mouse movement.
			Cursor.lockState = playerHidingCursor ? CursorLockMode.Locked : CursorLockMode.None;
		}
	}
}
