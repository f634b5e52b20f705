/*
 * Gives the item slot and equipment cycling actions equipment-facing names; each is a const, so it
 * takes its ActionID value at compile time and code using it needs a rebuild when ActionID
 * changes.
 */
using RewiredConsts;

namespace ObraNex.ENA4
{
	/// <summary>
	/// Action IDs of the equipment inputs, from <see cref="ActionID"/>.
	/// </summary>
	public static class RInput
	{
		/// <summary>
		/// Numbering starts at 1, so Equip1 through Equip10 match Item1 through Item10 one for one.
		/// </summary>
		public const int Equip1 = ActionID.Item1;
		public const int Equip2 = ActionID.Item2;
		public const int Equip3 = ActionID.Item3;
		public const int Equip4 = ActionID.Item4;
		public const int Equip5 = ActionID.Item5;
		public const int Equip6 = ActionID.Item6;
		public const int Equip7 = ActionID.Item7;
		public const int Equip8 = ActionID.Item8;
		public const int Equip9 = ActionID.Item9;
		public const int Equip10 = ActionID.Item10;
		public const int NextEquipment = ActionID.EquipNext;
		public const int PreviousEquipment = ActionID.EquipPrev;
	}
}
