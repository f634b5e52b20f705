/*
 * A serializable record that pairs a scene name and its aliases with a chapter and display
 * information. GetInformation picks the information for an entrance flag. A blank flag returns the
 * default. Otherwise it returns the first entrance entry whose flags contain the flag, ignoring
 * case, or the default when none match.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    [System.Serializable]
    public class SceneMetadata
    {
        #region Properties and Fields
        #region General Properties
        public string SceneName => sceneName;
        public IEnumerable<string> SceneAliases => sceneAliases;
        public Chapter ChapterValue => chapter;
        /// <summary>
        /// List order decides ties. With entries A {"north"} and B {"North", "east"}, the flag
        /// "NORTH" returns A, "east" returns B, and "west" returns the default.
        /// </summary>
        public Information GetInformation([CanBeNull] string entranceFlag = null)
        {
            if (string.IsNullOrWhiteSpace(entranceFlag)) return defaultInformation;

            foreach (var information in entranceInformation.Where(information => information.ContainsEntranceFlag(entranceFlag)))
            {
                return information;
            }

            return defaultInformation;
        }
        #endregion
        #region General Fields
        [Header("Scene Identification")]
        [Tooltip("The exact name of the scene file this metadata represents. Case insensitive but try to match casing anyways for legibility.")]
        [SerializeField, Scene] private string sceneName;
        [Tooltip("The exact names of aliases of this scene that should also point to this scene. Useful if a scene ever gets renamed to maintain references to new name.")]
        [SerializeField] private List<string> sceneAliases = new List<string>();
        [SerializeField] private Chapter chapter;

        [Header("Information")]
        [SerializeField] private Information defaultInformation;
        [SerializeField] private List<EntranceInformation> entranceInformation = new List<EntranceInformation>();
        #endregion
        #endregion

        [System.Serializable]
        public class Information
        {
            #region Properties and Fields
            #region General Properties
            public string DisplayName => displayName;
            public Sprite ScenePreview => scenePreview;
            #endregion
            #region General Fields
            [Tooltip("The user-facing name of this location to show in some interfaces.")]
            [SerializeField] private string displayName;
            [SerializeField] private Sprite scenePreview;
            #endregion
            #endregion
        }

        [System.Serializable]
        public class EntranceInformation : Information
        {
            #region Methods
            #region General Public Methods
            public bool ContainsEntranceFlag(string entranceFlag)
            {
                // A blank or whitespace flag never matches, even if the list holds such an entry.
                return !string.IsNullOrWhiteSpace(entranceFlag) &&
                       entranceFlags.Contains(entranceFlag, System.StringComparer.OrdinalIgnoreCase);
            }
            #endregion
            #endregion

            #region Properties and Fields
            #region General Fields
            [Tooltip("The exact names of entrance flags of this scene that should point to this information.")]
            [SerializeField] private List<string> entranceFlags = new List<string>();
            #endregion
            #endregion
        }

        /// <summary>
        /// Unity serializes enum fields by their integer value, so inserting or reordering members
        /// changes what saved assets read back.
        /// </summary>
        public enum Chapter
        {
            Intro,
            LonelyDoor,
            CrowdDoor,
            HorseDoor,
            Other
        }
    }
}
