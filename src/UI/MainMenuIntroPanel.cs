/*
 * Plays the intro video and then hands the screen back to the parent panel. The video starts only
 * once the music controller reports its bumper audio loaded and the video is prepared. Each enable
 * hides the output, then stops and re-prepares the video. Update drives the MainMenuFlash alpha
 * from the video's own clock and, near transitionTime, sets DidFinishIntro and switches panels
 * immediately. The music controller reads DidFinishIntro to tell a completed intro from a skipped
 * one.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ObraNex.ENA4.UI
{
    public class MainMenuIntroPanel : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] [Required] private VideoPlayer videoPlayer;
        [SerializeField] [Required] private RawImage videoOutput;
        [SerializeField] [Required] private MainMenuPanelGroup panelGroup;
        [SerializeField] [Required] private MainMenuPanel panel;
        [SerializeField] [Required] private MainMenuFlash mainMenuFlash;
        [SerializeField] [Required] private MainMenuMusicController musicController;
        
        [Header("Timing")]
        [SerializeField] private float fadeBeginTime = 4.65f;
        [SerializeField] private float transitionTime = 5f;

        public bool DidFinishIntro { [UsedImplicitly] get; private set; }
        
        private bool hasStartedVideo;
        private float timeActive;

        private void Awake()
        {
            // Clears the video's render texture once, so it starts transparent rather than holding
            // leftover content.
            Graphics.SetRenderTarget(videoPlayer.targetTexture);
            GL.Clear(true, true, Color.clear);
            Graphics.SetRenderTarget(null);
        }

        private void OnEnable()
        {
            videoOutput.enabled = false;
            videoPlayer.Stop();
            videoPlayer.Prepare();
            hasStartedVideo = false;
            timeActive = 0;
        }
        
        private void OnDisable()
        {
            // Leaving after more than half a second, for example by skipping, sets the flash fully
            // opaque. It then decays on its own because nothing controls it afterwards.
            if (timeActive > 0.5f)
            {
                mainMenuFlash.ControlAlpha(1f);
            }
        }

        private void Update()
        {
            timeActive += Time.deltaTime;
            
            // The raw image shows only while frames are playing, which hides the texture while the
            // video is merely prepared.
            videoOutput.enabled = videoPlayer.isPlaying;

            if (!hasStartedVideo && musicController.IsBumperAudioReady && videoPlayer.isPrepared)
            {
                videoPlayer.Play();
                hasStartedVideo = true;
                // Setting this flag tells the music controller to start the bumper sound together
                // with the video.
                musicController.IntroPanelWantsBumperAudio = true;
            }

            if (timeActive > 1f)
            {
                // Flash alpha ramps linearly with video time from fadeBeginTime to transitionTime.
                // With 4.65 and 5, a video time of 4.825 gives 0.175 / 0.35 = 0.5. Before 4.65 the
                // alpha is 0, and while the video isn't playing it is 1.
                float flashAlpha = videoPlayer.isPlaying ? Mathf.Clamp01(((float)videoPlayer.time - fadeBeginTime) / (transitionTime - fadeBeginTime)) : 1f;
                mainMenuFlash.ControlAlpha(flashAlpha);
            }
            
            // Waiting for 80% of transitionTime in real time (4 s by default) stops the check
            // below from finishing early on a video that has not yet begun, since such a video
            // reports not playing.
            if (timeActive > transitionTime * 0.8f)
            {
                if (!videoPlayer.isPlaying || videoPlayer.time >= transitionTime)
                {
                    DidFinishIntro = true;
                    panelGroup.SetPanelImmediately(panel.ParentPanel.Key);
                }
            }
        }
    }
}
