/*
 * An asset holding the default scene metadata and the per-scene entries. SceneMetadataLookup loads
 * it from Resources and indexes the list by name and alias.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4
{
    [CreateAssetMenu(fileName = "New Scene Metadata Database", menuName = "ENA Dream BBQ/Game/Scene Metadata DB")]
    public class SceneMetadataDatabase : ScriptableObject
    {
        #region Properties
        public IEnumerable<SceneMetadata> Metadata => metadata;
        public SceneMetadata DefaultData => defaultData;
        #endregion

        #region Fields
        [SerializeField] private SceneMetadata defaultData = new SceneMetadata();
        [SerializeField] private List<SceneMetadata> metadata = new List<SceneMetadata>();
        #endregion
    }
}
