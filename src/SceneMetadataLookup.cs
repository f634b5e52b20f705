/*
 * A static index from scene names and aliases to metadata. It is filled once from the database
 * asset in Resources the first time the class is used, and unknown names return the database's
 * default entry.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    [PublicAPI]
    public static class SceneMetadataLookup
    {
        public static readonly SceneMetadata DefaultData;
        
        /// <summary>
        /// Keys ignore case. A duplicate name or alias makes Add throw inside the static
        /// constructor, which leaves the type unusable for the rest of the session.
        /// </summary>
        private static readonly Dictionary<string, SceneMetadata> Lookup = new Dictionary<string, SceneMetadata>(System.StringComparer.OrdinalIgnoreCase);

        static SceneMetadataLookup()
        {
            var metadataDatabase = Resources.Load<SceneMetadataDatabase>("Collections/Scene Metadata");

            DefaultData = metadataDatabase.DefaultData;
            
            foreach (var metadataEntry in metadataDatabase.Metadata)
            {
                Lookup.Add(metadataEntry.SceneName, metadataEntry);
                foreach (var alias in metadataEntry.SceneAliases)
                {
                    Lookup.Add(alias, metadataEntry);
                }
            }
        }

        [NotNull]
        public static SceneMetadata GetMetadataOrDefault(string sceneName)
        {
            return Lookup.GetValueOrDefault(sceneName, DefaultData);
        }
    }
}
