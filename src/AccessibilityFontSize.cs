/*
 * Lists three font size choices, numbered 0, 1 and 2 in order.
 */
namespace ObraNex.ENA4 {
	public enum AccessibilityFontSize {
		Авто,
		Стандарт,
		Большой,
	}
}
