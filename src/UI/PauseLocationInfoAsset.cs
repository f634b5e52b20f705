/*
 * A ScriptableObject holding pause-menu location texts, each keyed by a set of scene names. A
 * lookup returns the first entry whose names match the given scene name regardless of case, or
 * null when none match. When entries overlap, list order decides which one wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
[CreateAssetMenu(menuName = "ENA Dream BBQ/Pause Location Info Asset")]
public class PauseLocationInfoAsset : ScriptableObject
{
	[SerializeField] private List<Information> locationInformation = new List<Information>();

	/// <summary>
	/// Gets a Information object within this asset that correlates to <paramref name="currentSceneName"/>.
	/// </summary>
	[CanBeNull]
	public Information GetInformationForScene(string currentSceneName)
	{
		return locationInformation.FirstOrDefault(information => information.TargetsScene(currentSceneName));
	}

	[Serializable]
	public class Information
	{
		[SerializeField, Tooltip("A set of case insensitive scene names to match for. If the current scene is found in this array use this information.")]
		private string[] sceneNames = {"Hub"};
		[SerializeField, Tooltip("The exact text to set to the PauseLocationText's TextMesh component if the scene name was found in `sceneNames`."), ResizableTextArea]
		private string pauseLocationText = "This is ENA and you are playing Dream BBQ!";

		[SerializeField] private string name;

		public string LocationText => pauseLocationText;

		public bool TargetsScene(string currentSceneName)
		{
			// Ordinal comparison ignoring case, so "hub" matches "Hub"; an empty name array
			// matches no scene.
			return sceneNames.Any(sceneName => sceneName.Equals(currentSceneName, StringComparison.OrdinalIgnoreCase));
		}
	}
}
}
