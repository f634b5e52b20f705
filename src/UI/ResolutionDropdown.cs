/*
 * Fills a TMP dropdown with the distinct resolutions the display reports plus the saved
 * preference, largest first, and keeps the shown selection matched to Preferences. Choosing an
 * entry turns off native resolution, stores and applies that size, and broadcasts a VideoScreen
 * update; while this component is enabled, that update rebuilds the list. The reset prompt opens a
 * confirmation window whose confirm path turns native resolution back on.
 */
using System.Collections.Generic;
using System.Linq;
using LMirman.Utilities.UI;
using TMPro;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
[RequireComponent(typeof(TMP_Dropdown))]
public sealed class ResolutionDropdown : MonoBehaviour
{
	private readonly List<Vector2Int> resolutions = new List<Vector2Int>();

	private TMP_Dropdown dropdown;

	private void Awake()
	{
		dropdown = GetComponent<TMP_Dropdown>();
		// Added once; rebuilds select through SetValueWithoutNotify, so they never call this
		// handler back.
		dropdown.onValueChanged.AddListener(OnValueChanged);
	}

	private void OnEnable()
	{
		RebuildOptions();
		Preferences.PreferencesUpdated += PreferencesOnPreferencesUpdated;
	}

	private void OnDisable()
	{
		Preferences.PreferencesUpdated -= PreferencesOnPreferencesUpdated;
	}

	private void PreferencesOnPreferencesUpdated(PreferenceCategory category)
	{
		if (category.HasFlag(PreferenceCategory.VideoScreen))
		{
			RebuildOptions();
		}
	}

	public void PromptResetResolution()
	{
		UIFunctions.CreateConfirmationWindow(
			new ConfirmationWindow.Request(
				ResetResolution,
				() => { },
				"Сбросить разрешение?",
				"Вы уверены, что хотите сбросить разрешение?", "Сбросить", "Отменить"),
			Resources.Load<GameObject>("UI/Confirmation Window"),
			GetComponentInParent<Canvas>());
	}
	
	private void RebuildOptions()
	{
		HashSet<Vector2Int> resolutionSet = new HashSet<Vector2Int>();
		foreach (Resolution resolution in Screen.resolutions)
		{
			Vector2Int resolutionVector = new Vector2Int(resolution.width, resolution.height);
			resolutionSet.Add(resolutionVector);
		}
		// Added so the saved resolution always has an entry even when the display does not report
		// it; the set drops it if it is already there.
		resolutionSet.Add(Preferences.Current.video.Resolution);
		resolutions.Clear();
		// The key sorts by width, then height, e.g. 1920×1200 before 1920×1080, and both before
		// 1600×900.
		foreach (Vector2Int resolution in resolutionSet.OrderByDescending(resolution => resolution.x * 65536 + resolution.y))
		{
			resolutions.Add(resolution);
		}
		
		dropdown.ClearOptions();
		List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
		foreach (Vector2Int vector in resolutions)
		{
			options.Add(new TMP_Dropdown.OptionData($"{vector.x}x{vector.y}"));
		}
		dropdown.options = options;
		UpdateDisplayValue();
	}

	private void ResetResolution()
	{
		Preferences.Current.video.SetUseNativeResolution(true);
		Preferences.Current.video.EstablishResolution();
		Preferences.FireUpdate(PreferenceCategory.VideoScreen);
	}
	
	private void OnValueChanged(int value)
	{
		Preferences.Current.video.SetUseNativeResolution(false);
		// The index lines up with the options because both were built from this same ordered list.
		Vector2Int resolution = resolutions[value];
		Preferences.Current.video.SetResolution(resolution.x, resolution.y);
		Preferences.Current.video.EstablishResolution();
		Preferences.FireUpdate(PreferenceCategory.VideoScreen);
	}

	private void UpdateDisplayValue()
	{
		Vector2Int preferenceResolution = Preferences.Current.video.Resolution;
		for (int i = 0; i < resolutions.Count; i++)
		{
			// Duplicates were removed, so at most one entry matches; with no match, the dropdown
			// keeps its previous index.
			if (preferenceResolution == resolutions[i])
			{
				dropdown.SetValueWithoutNotify(i);
			}
		}
		if (dropdown.captionText)
		{
			// A gray caption shows that native resolution is in use rather than the chosen entry.
			dropdown.captionText.color = Preferences.Current.video.UseNativeResolution ? Color.gray : Color.white;
		}
	}
}
}
