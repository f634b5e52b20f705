/*
 * Holds one scene-wide PurgeEventEntityRandomizer, seeded from the save file's hash under the
 * purge_entity key, with twelve types and a jail of six. The Instance getter creates a GameObject
 * carrying this component when none is registered. Awake then registers it and builds the
 * randomizer, and any later Awake replaces the registered instance and its randomizer.
 */
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class PurgeEventEntityRandomizerComponent : MonoBehaviour
    {
        private const int EntityTypeCount = 12;

        public PurgeEventEntityRandomizer Randomizer { get; private set; }

        private static PurgeEventEntityRandomizerComponent instance;
        public static PurgeEventEntityRandomizerComponent Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("Purge Event Entity Randomizer Instance",
                        typeof(PurgeEventEntityRandomizerComponent)).GetComponent<PurgeEventEntityRandomizerComponent>();
                }
                return instance;
            }
        }

        public void Awake()
        {
            instance = this;
            
            Randomizer = new PurgeEventEntityRandomizer(
                SaveRandomizer.GetRandomSeed(
                    SaveRandomizerHashes.GetHashByType(SaveRandomizerHashes.HashType.SaveFile), "purge_entity"),
                EntityTypeCount, 6);
        }
    }
}
