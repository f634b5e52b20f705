/*
 * Supplies the seed values that save-randomized components draw from, each stable over a different
 * span: the hardware hash comes once from the device identifier, the play-session hash is drawn
 * once per run, the scene hash is redrawn on every active-scene change, and the save-file hash
 * follows the current save. The static constructor fills the first three and subscribes to scene
 * changes on first use of the class, and GetHashByType is the single lookup the randomizer
 * components call.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace ObraNex.ENA4 {
    public static class SaveRandomizerHashes {
        public enum HashType {
            Hardware,
            PlaySession,
            Scene,
            SaveFile
        }
        
        public static readonly int HardwareHash;
        public static readonly int PlaySessionHash;
        public static int SceneHash { get; set; }
        
        /// <summary>
        /// Read on every call so it follows save switches; with no current save it yields 0.
        /// </summary>
        private static int SaveFileHash => SaveFile.CurrentSave?.SaveHash ?? 0;

        static SaveRandomizerHashes() {
            HardwareHash = SaveRandomizer.GetStableHashCode(GetHardwareID());
            PlaySessionHash = SaveRandomizer.GetAbsolutelyRandomValue();

            RegenerateSceneHash();
            SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
        }
        
        // Utility

        private static string GetHardwareID() {
            // Falls back to the device name when Unity reports the identifier as "n/a".
            return SystemInfo.deviceUniqueIdentifier != "n/a" ? SystemInfo.deviceUniqueIdentifier : SystemInfo.deviceName;
        }
        
        // Hash Values

        private static void RegenerateSceneHash() {
            SceneHash = SaveRandomizer.GetAbsolutelyRandomValue();
        }
        
        // Events
        
        private static void SceneManager_activeSceneChanged(Scene arg0, Scene arg1) {
            RegenerateSceneHash();
        }
        
        // Public Accessors
        
        public static int GetHashByType(HashType hashType) {
            return hashType switch {
                HashType.Hardware => HardwareHash,
                HashType.PlaySession => PlaySessionHash,
                HashType.Scene => SceneHash,
                HashType.SaveFile => SaveFileHash,
                _ => throw new ArgumentException()
            };
        }
    }
}
