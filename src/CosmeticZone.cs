using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// A region that changes how the player appears while inside, such as missing an arm.
	/// </summary>
	[AddComponentMenu("ENA/ Regions/Cosmetic Zone")]
	public class CosmeticZone : PlayerRegion
	{
		[SerializeField]
		private bool noLeftArm;
		[SerializeField]
		private bool noRightArm;

		public bool HasNoLeftArm => noLeftArm;
		public bool HasNoRightArm => noRightArm;
		public bool IsMissingAnyArm => noLeftArm || noRightArm;

		protected override void EnterRegion(IRegionUnit unit)
		{
			unit.OnRegionEnter(this, RegionType.Cosmetic);
		}

		protected override void LeaveRegion(IRegionUnit unit)
		{
			unit.OnRegionExit(this, RegionType.Cosmetic);
		}
	}
}
