/*
 * Loads FMOD banks stored as Addressable text assets, grouped by label: either the master label or
 * the four chapter labels in order. Every load blocks the calling thread until it completes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace ObraNex.ENA4.Audio
{
    public static class AudioBankManager
    {
        private static void LoadBanksWithLabel(string label)
        {
            IList<IResourceLocation> locations = Addressables.LoadResourceLocationsAsync(label).WaitForCompletion();
            // The callback runs once per loaded asset and hands each bank to FMOD with loadSamples
            // false. WaitForCompletion returns only after all of them have loaded.
            Addressables.LoadAssetsAsync(locations, (TextAsset bank) => {
                FMODUnity.RuntimeManager.LoadBank(bank, false);
            }).WaitForCompletion();
        }
        
        public static void LoadDefaultBanks()
        {
            LoadBanksWithLabel("fmod_master");
        }
        
        public static void LoadAllChapterBanks()
        {
            LoadBanksWithLabel("fmod_c0");
            LoadBanksWithLabel("fmod_c1");
            LoadBanksWithLabel("fmod_c2");
            LoadBanksWithLabel("fmod_c3");
        }
    }
}
