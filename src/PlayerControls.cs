using RewiredConsts;

namespace ObraNex.ENA4
{
	/// <summary>
	/// Action IDs of the player's controls by map, from <see cref="ActionID"/>.
	/// </summary>
	public static class PlayerControls
	{
		public static class Player
		{
			public const int Interact = ActionID.Interact;
		}
	}
}
