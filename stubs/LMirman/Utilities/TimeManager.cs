// Stand-in for TimeManager (LMirman.Utilities): pause flag and time scalar driving Time.timeScale.
using System;
using UnityEngine;

namespace LMirman.Utilities
{
	public static class TimeManager
	{
		/// <summary>Raised with the new paused state when it changes.</summary>
		public static event Action<bool> OnPauseChanged = _ => { };

		public static bool IsPaused { get; private set; }
		public static float TimeScalar { get; private set; } = 1f;

		public static void Pause() => SetPaused(true);

		public static void Unpause() => SetPaused(false);

		public static void SetScalar(float value)
		{
			TimeScalar = Mathf.Max(value, 0f);
			Apply();
		}

		private static void SetPaused(bool value)
		{
			if (IsPaused == value)
			{
				return;
			}

			IsPaused = value;
			Apply();
			OnPauseChanged(value);
		}

		private static void Apply()
		{
			Time.timeScale = IsPaused ? 0f : TimeScalar;
		}
	}
}
