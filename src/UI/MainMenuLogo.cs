/*
 * Shows the video logo only while its video player is playing and the static logo otherwise, so
 * exactly one of the two is enabled after every LateUpdate.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ObraNex.ENA4.UI
{
    public class MainMenuLogo : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] [Required]
        [Tooltip("The Video Player used to output an animated logo to a render texture")]
        private VideoPlayer videoPlayer;
        
        [SerializeField] [Required]
        [Tooltip("Image used when the video isn't playing to the render texture.")]
        private Image staticLogoImage;
        
        [SerializeField] [Required]
        [Tooltip("Raw Image used when the video is playing to the render texture.")]
        private RawImage videoLogoImage;

        private void LateUpdate()
        {
            // Polling every frame lets the swap follow playback starting or stopping without any
            // event from the video player.
            staticLogoImage.enabled = !videoPlayer.isPlaying;
            videoLogoImage.enabled = videoPlayer.isPlaying;
        }
    }
}
