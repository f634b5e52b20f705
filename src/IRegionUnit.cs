/*
 * Receives enter and exit calls for a PlayerRegion, together with that region's type.
 */
namespace ObraNex.ENA4 {
	public interface IRegionUnit {
		void OnRegionEnter(PlayerRegion region, PlayerRegion.RegionType type);
		void OnRegionExit(PlayerRegion region, PlayerRegion.RegionType type);
	}
}
