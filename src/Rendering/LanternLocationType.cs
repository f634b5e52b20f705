/*
 * Lists lantern location kinds: Inactive is -1 and the other three run from 0.
 */
namespace ObraNex.ENA4.Rendering {
	public enum LanternLocationType {
		Inactive = -1,
		Equipment = 0,
		Interactable = 1,
		Explicit = 2,
	}
}
