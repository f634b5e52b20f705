using Rewired;

namespace ObraNex.ENA4
{
	public static partial class Vibration
	{
		/// <summary>
		/// Rewired is ready and the vibration preference allows it: never, always, or only while a
		/// joystick was the last controller used.
		/// </summary>
		private static bool GetShouldVibrate(out Player player)
		{
			if (!GetCanVibrate(out player))
			{
				return false;
			}

			switch (Preferences.Current.input.vibrationPreference)
			{
				case VibrationPreference.Всегда:
					return true;
				case VibrationPreference.КогдаКонтроллерЯвляетсяОсновным:
					Controller lastController = player.controllers.GetLastActiveController();
					return lastController != null && lastController.type == ControllerType.Joystick;
				default:
					return false;
			}
		}
	}
}
