/*
 * Holds the lookup tables one dialogue uses for sprite animations, video clips, screen shake
 * settings and animator controllers, keyed by case-insensitive names. The static constructor loads
 * a global asset from Resources once. Each LoadAsset call then rebuilds all four tables from that
 * global asset followed by the given asset. Entries in the given asset replace global entries that
 * have the same key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ObraNex.ENA4.Rendering;
using static ObraNex.ENA4.Rendering.SpriteAnimator;
using UnityEngine;
using UnityEngine.Video;
using Animation = ObraNex.ENA4.Rendering.SpriteAnimator.Animation;

namespace ObraNex.ENA4
{
    public static class NPCVariables
    {
        public static readonly Dictionary<string, Animation> SpriteAnimations = new Dictionary<string, Animation>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, VideoClip> Videos = new Dictionary<string, VideoClip>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, ScreenShakeParams> ScreenShakes = new Dictionary<string, ScreenShakeParams>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, RuntimeAnimatorController> AnimatorControllers = new Dictionary<string, RuntimeAnimatorController>(StringComparer.OrdinalIgnoreCase);
        
        /// <summary>
        /// Loaded on first use of the class; if the resource is missing it stays null with an error
        /// logged, and ProcessAsset then skips it.
        /// </summary>
        private static readonly NPCVariablesAsset GlobalAsset;

        static NPCVariables()
        {
            GlobalAsset = Resources.Load<NPCVariablesAsset>("NPC Variables/npcVar_Global");
            if (GlobalAsset == null)
            {
                Debug.LogError("Unable to load Global NPC Variables asset at " +
                               "\"NPC Variables/npcVar_Global\". Has the asset been moved, renamed, or deleted?");
            }
        }

        public static void LoadAsset(NPCVariablesAsset asset)
        {
            // Clearing first means entries from a previously loaded asset never carry over into
            // the next load.
            SpriteAnimations.Clear();
            Videos.Clear();
            ScreenShakes.Clear();
            AnimatorControllers.Clear();
            
            ProcessAsset(GlobalAsset);
            // Passing the global asset itself only logs a warning; this comparison keeps it from
            // being processed a second time, which would log a duplicate warning for every one of
            // its keys.
            var isGlobalAsset = asset == GlobalAsset;
            if (asset != null && isGlobalAsset)
            {
                Debug.LogWarning("There was an attempt to load the global NPC variables asset explicitly! " +
                                 "This is redundant since the global asset is always loaded into dialogue variables. " +
                                 "\n\nPlease remove the \"Global\" NPC variables asset from the source that tried loading it. " +
                                 "The source is likely the NPC that started dialogue, a dialogue track in a timeline, or other custom script.");
            }
            if (!isGlobalAsset) ProcessAsset(asset); // Avoids loading the asset twice
        }

        private static void ProcessAsset(NPCVariablesAsset asset)
        {
            if (asset == null)
                return;
            
            // Each loop fills its own table, so the loop order does not matter; within one loop a
            // repeated key keeps the last entry.
            foreach (var spriteAnimation in asset.SpriteAnimations)
            {
                SpriteAnimations.AddOrOverwrite(spriteAnimation.key, spriteAnimation.animation, "Sprite Animation");
            }
            
            foreach (var video in asset.Videos)
            {
                Videos.AddOrOverwrite(video.Key, video.Clip, "Video Event");
            }
            
            foreach (var screenShakes in asset.ScreenShakeEvents)
            {
                ScreenShakes.AddOrOverwrite(screenShakes.key, screenShakes.asset, "Screen Shake");
            }
            
            foreach (var animatorController in asset.AnimatorControllers)
            {
                AnimatorControllers.AddOrOverwrite(animatorController.key, animatorController.animatorController, "Animator Controller");
            }
        }

        internal static void AddOrOverwrite<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value, string title)
        {
            // TryAdd fails on a key already present under the dictionary's comparer. With these
            // ignore-case tables, global "Idle" followed by asset "idle" keeps the asset's value
            // and logs one warning.
            if (!dictionary.TryAdd(key, value))
            {
                dictionary[key] = value;
                Debug.LogWarning($"Duplicate NPC Variable of type \"{title}\" " +
                                 $"overwritten with key \"{key}\". Consider using a unique key.");
            }
        }
    }
}
