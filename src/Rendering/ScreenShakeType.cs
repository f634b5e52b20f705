/*
 * Lists two shake kinds: Sin is numbered 0 and Random is numbered 1.
 */
namespace ObraNex.ENA4.Rendering {
	public enum ScreenShakeType {
		Sin,
		Random
	}
}
