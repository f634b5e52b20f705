using RewiredConsts;

namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// Action IDs the overlays read to confirm, cancel or interact, from <see cref="ActionID"/>.
	/// </summary>
	public static class AL
	{
		public const int Confirm = ActionID.UISubmit;
		/// <summary>
		/// The gameplay cancel (pause) button, for overlays shown while the player is in play.
		/// </summary>
		public const int Cancel = ActionID.Pause;
		public const int UICancel = ActionID.UICancel;
		public const int Interact = ActionID.Interact;
	}
}
