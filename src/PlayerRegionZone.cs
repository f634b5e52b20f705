using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// A plain region of the type set on it, such as water, poison, a knife lock or unsafe ground.
	/// Slow and cosmetic regions made this way use the config's slow speeds and change no looks;
	/// <see cref="SlowZone"/> and <see cref="CosmeticZone"/> carry their own values.
	/// </summary>
	[AddComponentMenu("ENA/ Regions/Player Region Zone")]
	public class PlayerRegionZone : PlayerRegion
	{
		[SerializeField]
		private RegionType regionType = RegionType.Water;

		protected override void EnterRegion(IRegionUnit unit)
		{
			unit.OnRegionEnter(this, regionType);
		}

		protected override void LeaveRegion(IRegionUnit unit)
		{
			unit.OnRegionExit(this, regionType);
		}
	}
}
