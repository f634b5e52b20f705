/*
 * Preloads video clips through ScreenSpaceVideo: Start preloads every bundle in preloadOnStart,
 * and PreloadClip lets events preload another bundle's clip later. The default empty array
 * preloads nothing.
 */
using JetBrains.Annotations;
using ObraNex.ENA4.UI;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// A simple component for emitting ScreenSpaceVideo events
    /// </summary>
    [PublicAPI, AddComponentMenu("ENA/ Emitters/Video Preload Emitter")]
    public class VideoPreloadEmitter : MonoBehaviour
    {
        [SerializeField] private VideoClipBundle[] preloadOnStart = new VideoClipBundle[0];

        private void Start()
        {
            foreach (var videoClip in preloadOnStart)
                PreloadClip(videoClip);
        }

        public void PreloadClip(VideoClipBundle videoClipBundle) => ScreenSpaceVideo.Preload(videoClipBundle.GetClip());
    }
}
