using System.Collections.Generic;
using System.Linq;
using ObraNex.ENA4.Audio.Components;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObraNex.ENA4.Audio
{

    /// <summary>
    ///   Destroys non-persistent music controllers when a new scene is loaded.
    /// </summary>
    public static class MusicControllerPersistence
    {
        
        /// <summary>
        ///   Current persistent music controller keys that are safe to preserve on scene load.
        /// </summary>
        private static readonly HashSet<string> SafeKeys;

        static MusicControllerPersistence()
        {
            SafeKeys = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

            SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
        }

        /// <summary>
        /// Any controller whose key did not report through InformSafety since the last load is
        /// terminated. Keys are compared without regard to case.
        /// </summary>
        private static void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Copies collection as enumerated as we will be modifying it.
            var restrictedSnapshot = new List<MusicController>();
            // Lookup is a snapshot source only. Terminate leads to OnDestroy, which removes
            // entries, so it must not run while this loop enumerates.
            foreach (var musicController in MusicController.Lookup.Values)
            {
                if (!SafeKeys.Contains(musicController.Key))
                {
                    restrictedSnapshot.Add(musicController);
                }
            }

            // Destroy is deferred by Unity, so Lookup entries are removed at end of frame, not
            // inside this loop.
            foreach (var musicController in restrictedSnapshot)
            {
                // Calls OnDestroy which removes it from the Lookup.
                musicController.Terminate();
            }

            // Reset safe keys as all loaded MusicControllers will begin informing us again.
            SafeKeys.Clear();
        }

        /// <summary>
        /// Called from MusicController.Awake. Awake of objects in the new scene runs before
        /// sceneLoaded, so their keys are already in SafeKeys when the handler runs.
        /// </summary>
        public static void InformSafety(string key)
        {
            SafeKeys.Add(key);
        }
    }
}
