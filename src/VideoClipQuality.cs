/*
 * Two video clip quality choices, with explicit values 0 and 1.
 */
namespace ObraNex.ENA4 {
	public enum VideoClipQuality {
		Стандартное = 0,
		Низкое = 1,
	}
}
