/*
 * Keeps the attached camera's field of view equal to the player's field-of-view preference. It
 * applies the value whenever the component is enabled, and again on each preferences update that
 * includes the Player category while it stays enabled.
 */
using DG.Tweening;
using UnityEngine;
using LMirman.Utilities;

namespace ObraNex.ENA4
{
	[RequireComponent(typeof(Camera))]
	public class CameraPlayerFieldOfView : MonoBehaviour
	{
		private Camera mainCamera;
		
		private void Awake()
		{
			mainCamera = GetComponent<Camera>();
		}
		
		private void OnEnable()
		{
			SetFieldOfView();
			Preferences.PreferencesUpdated += PreferencesOnPreferencesUpdated;
		}

		private void OnDisable()
		{
			// Removing the handler here stops a disabled or destroyed camera from being updated by
			// the static event.
			Preferences.PreferencesUpdated -= PreferencesOnPreferencesUpdated;
		}

		private void PreferencesOnPreferencesUpdated(PreferenceCategory category)
		{
			// The category can carry several flags at once; updates that do not include Player are
			// ignored.
			if (category.HasFlag(PreferenceCategory.Player))
			{
				SetFieldOfView();
			}
		}

		private void SetFieldOfView()
		{
			mainCamera.fieldOfView = Preferences.Current.player.fieldOfView.Value;
		}
	}
}
