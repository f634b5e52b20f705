using RewiredConsts;

namespace ObraNex.ENA4
{
	/// <summary>
	/// Player actions named by what they do with the equipment in hand, valued by their action ID.
	/// </summary>
	public enum PlayerKeyAction
	{
		/// <summary>
		/// The crow magnet pulls the player with the use equipment button.
		/// </summary>
		CrowMagnet = ActionID.EquipmentUse
	}
}
