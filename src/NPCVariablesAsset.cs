/*
 * A ScriptableObject that stores keyed entries in four serialized arrays and exposes each one
 * through a read-only property. Small serializable classes pair a string key with its asset.
 */
using System;
using ObraNex.ENA4.Rendering;
using static ObraNex.ENA4.Rendering.SpriteAnimator;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    ///     Rendering: Holds the sprite animations, videos, screen shakes and animator controllers an NPC can look up by key.
    /// </summary>
    [CreateAssetMenu(menuName = "ENA Dream BBQ/UI/NPC Variables")]
    public class NPCVariablesAsset : ScriptableObject
    {
        /// <summary>
        /// These properties hand out the serialized arrays themselves, so any change a caller makes
        /// to an element alters the asset's data.
        /// </summary>
        public SAnimationClip[] SpriteAnimations => spriteAnimations;
        public VideoEvent[] Videos => videos;
        public ScreenShakeEvent[] ScreenShakeEvents => screenShakeEvents;

        public AnimatorControllerAsset[] AnimatorControllers => animatorControllers;

        /// <summary>
        /// Each array starts empty so that a freshly created asset has no null collections.
        /// </summary>
        [SerializeField] private SAnimationClip[] spriteAnimations = new SAnimationClip[0];
        [SerializeField] private VideoEvent[] videos = new VideoEvent[0];
        [SerializeField] private ScreenShakeEvent[] screenShakeEvents = new ScreenShakeEvent[0];
        [SerializeField] private AnimatorControllerAsset[] animatorControllers = new AnimatorControllerAsset[0];

        [Serializable]
        public class ScreenShakeEvent
        {
            public string key;
            public ScreenShakeAsset asset;
        }

        [Serializable]
        public class VideoEvent
        {
            [SerializeField] private string key;
            [SerializeField] private VideoClipBundle clipBundle;
            public string Key => key;
            /// <summary>
            /// Reads through the bundle on every access rather than caching a clip.
            /// </summary>
            public UnityEngine.Video.VideoClip Clip => clipBundle.GetClip();
        }

        [Serializable]
        public class AnimatorControllerAsset
        {
            public string key;
            public RuntimeAnimatorController animatorController;
        }
    }
}
