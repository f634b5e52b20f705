/*
 * Lists surface materials, numbered from Concrete at 0 to Mannequin at 33 in declaration order, so
 * inserting a member shifts every later number. PublicAPI and UsedImplicitly only keep JetBrains
 * analysis from flagging the enum as unused.
 */
using JetBrains.Annotations;

namespace ObraNex.ENA4 {
	[PublicAPI]
	[UsedImplicitly]
	public enum SurfaceType {
		Concrete,
		ConcreteDirty,
		ConcreteGritty,
		Carpet,

		Dirt,

		Forest,
		Glass,

		Grass,
		GrassHeavy,
		Gravel,
		GravelKick,
		GravelScatter,
		Hay,
		Leaves,

		Linoleum,
		LinoleumLight,

		Membrane,

		Metal,
		MetalHeavy,
		MetalHollow,
		MetalHollowHeavy,
		Sand,
		Terracotta,
		TerracottaHeavy,
		Tile,
		TileLight,

		WaterShallow,
		WaterDeep,

		Wood,
		WoodDeck,
		WoodFloor,

		Humanboard,
		Nothing,
		Mannequin
	}
}
