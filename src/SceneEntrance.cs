using System;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Component do denote the position and direction a scene should take on load and a flag for
    /// how this component is selected by the scene gate it transfers from. 
    /// </summary>
    [AddComponentMenu("ENA/Scene Entrance")]
    public class SceneEntrance : MonoBehaviour
    {
        #region Properties and Fields
        #region General Properties
        /// <summary>
        /// When <see cref="true"/>: consider this component when selecting the node to use when
        /// selecting a start node in the scene.
        /// </summary>
        private bool IsDefaultCandidate => defaultCandidate;
        #endregion
        #region General Fields
        [Header("Identity")]
        [Tooltip("When true: use this scene entrance if no other entrance is found with an entrance flag. Do not set more than one entrance as default.")]
        [SerializeField] private bool defaultCandidate;
        [Tooltip("When the scene is entered with this flag: prioritize this entrance over others. Ensure this flag is unique from other scene entrances.")]
        [SerializeField, HideIf(nameof(defaultCandidate))] private string entranceFlag = string.Empty;
        #endregion
        #region Gameplay Properties
        /// <summary>
        /// The flag that the player must pass a gate with to start at this scene entrance.
        /// </summary>
        public string EntranceFlag => IsDefaultCandidate ? String.Empty : entranceFlag;
        #endregion
        #region Gameplay Fields
        [Header("Mechanics")]
        [Tooltip("The initial speed of the player when the scene is entered via this scene entrance.")]
        [SerializeField] private Vector3 initialVelocity;
        [Tooltip("Fired when the player enters the scene through this specific scene entrance.")]
        [SerializeField] private UnityEvent onEntranceUsed = new UnityEvent();
        /// <summary>
        /// The initial speed of the player when the scene is entered via this scene entrance.
        /// </summary>
        public Vector3 InitialVelocity => initialVelocity;
        /// <summary>
        /// Fires when the player enters the scene through this specific scene entrance.
        /// </summary>
        public UnityEvent OnEntranceUsed => onEntranceUsed;
        #endregion
        #endregion
        #region Methods
        #region General Static Methods
        /// <summary>
        /// Finds a scene entrance with the specified <paramref name="entranceFlag"/>.
        /// </summary>
        /// <param name="entranceFlag">The target flag to match a scene entrance in the scene with.</param>
        /// <returns>A scene entrance with a match.</returns>
        /// <remarks>
        /// Also logs an error when no exact flag match is found or when there is more than one
        /// default candidate; this means the scene entrances could have conflicts in the scene
        /// so our level designers need to know about this.
        /// </remarks>
        [CanBeNull]
        public static SceneEntrance FindEntranceWithFlag(string entranceFlag)
        {
            // The first flag match wins over any default; later matches only log and replace it,
            // so the last matching entrance found is returned.
            SceneEntrance matchingEntrance = null;
            SceneEntrance defaultCandidate = null;

            // Inactive entrances are included so a disabled entrance can still be chosen as the
            // start point.
            var entrances = FindObjectsOfType<SceneEntrance>(includeInactive: true);
            foreach (var entrance in entrances)
            {
                // Default candidates always report an empty flag, so they can never also be the
                // flag match.
                if (entrance.IsDefaultCandidate)
                {
                    if (defaultCandidate)
                        Debug.LogError(
                            $"{SceneManager.GetActiveScene().name} has multiple scene entrances that are considered the default entrance.\n" +
                            $"Please unset this value from one of these entrances.");
                    defaultCandidate = entrance;
                }

                // Both sides must be non-blank; a null or whitespace request falls straight
                // through to the default candidate.
                if (!String.IsNullOrWhiteSpace(entrance.EntranceFlag) &&
                    !String.IsNullOrWhiteSpace(entranceFlag) &&
                    entrance.FlagEquals(entranceFlag))
                {
                    if (matchingEntrance)
                        Debug.LogError(
                            $"'{SceneManager.GetActiveScene().name}' has multiple scene entrances with the flag \"{entrance.EntranceFlag}\".\n" +
                            $"Please change the flag for one of these entrances.");

                    matchingEntrance = entrance;
                }
            }

            // Returns null when the scene has neither a matching flag nor a default candidate.
            return matchingEntrance != null ? matchingEntrance : defaultCandidate;
        }
        #endregion
        #region General Public Methods
        /// <summary>
        /// A case-insensitive simple string equals of the <see cref="EntranceFlag"/> to the
        /// target <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The target to match to the <see cref="EntranceFlag"/>.</param>
        /// <returns>True when there is a match.</returns>
        public bool FlagEquals(string value)
        {
            // Ordinal and case-insensitive, so "North" and "north" match but no culture rules
            // apply.
            return EntranceFlag.Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Setting isDefault makes the stored flag ignored by EntranceFlag, though the flag value
        /// is still kept.
        /// </summary>
        public void SetValues(bool isDefault, string flag)
        {
            this.defaultCandidate = isDefault;
            this.entranceFlag = flag;
        }
        #endregion
        #endregion
    }
}
