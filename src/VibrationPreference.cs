/*
 * Three vibration choices with explicit values 0, 1 and 2.
 */
namespace ObraNex.ENA4 {
	public enum VibrationPreference {
		Никогда = 0,
		КогдаКонтроллерЯвляетсяОсновным = 1,
		Всегда = 2,
	}
}
