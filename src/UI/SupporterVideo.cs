/*
 * Supporter content asset that holds a video clip and an optional sprite shown while playback is
 * preparing.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Video;

namespace ObraNex.ENA4.UI
{
    [CreateAssetMenu(menuName = "ENA Dream BBQ/Supporter Content/Video")]
    public class SupporterVideo : SupporterContent
    {
        [SerializeField, BoxGroup("Content"), Required]
        private VideoClip videoContent;

        [SerializeField, BoxGroup("Content"), Tooltip("Optional image to show while the video playback is preparing. If not defined falls back to the content's thumbnail."), ShowAssetPreview(256, 256)]
        private Sprite loadingPreview;

        public VideoClip VideoContent => videoContent;

        /// <summary>
        /// Falls back to the Thumbnail when no loading preview is assigned. The check uses Unity's
        /// overloaded null comparison, so a missing asset reference also falls back.
        /// </summary>
        public Sprite LoadingPreview => loadingPreview == null ? Thumbnail : loadingPreview;

        public void SetVideo(VideoClip videoClip)
        {
            // Replaces the clip stored on this asset instance.
            videoContent = videoClip;
        }
    }
}
