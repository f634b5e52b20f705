/*
 * Plays video clips named in NPCVariables on screen during dialogue. Each key gets one
 * ScreenSpaceVideo, cached in a case-insensitive dictionary until ClearAllInstances destroys them
 * all. PlayVideoWithKey starts a coroutine that prepares the clip for up to 2 seconds, waits until
 * HUDDialogue.LineNumber changes, then plays and shows it and hides whichever video was current
 * before. CurrentPlayer is read by audio sync and director-time thresholds to keep voiceover and
 * line timing in step with the video.
 */
using JetBrains.Annotations;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Video;

    public partial class HUDDialogue
    {
        [PublicAPI]
        public class DialogueVideo
        {
            private readonly HUDDialogue hudDialogue;
            private float videoResyncTimer;
            
            [CanBeNull] public ScreenSpaceVideo CurrentVideo { get; private set; }

            [CanBeNull] public VideoPlayer CurrentPlayer => CurrentVideo != null ? CurrentVideo.Player : null;

            public bool IsVideoPlaying { get => CurrentPlayer != null && CurrentPlayer.isPlaying; }
            /// <summary>
            /// Visible means the canvas is enabled, which PlayVideo does only once playback has
            /// started.
            /// </summary>
            public bool IsVideoVisible { get => CurrentVideo != null && CurrentVideo.CanvasComponent.enabled; }
            public bool IsPreparingVideo { get; private set; }
            /// <summary>
            /// Keys that differ only in case share one instance.
            /// </summary>
            private readonly Dictionary<string, ScreenSpaceVideo> instances = new Dictionary<string, ScreenSpaceVideo>(StringComparer.OrdinalIgnoreCase);

            public DialogueVideo(HUDDialogue hudDialogue)
            {
                this.hudDialogue = hudDialogue;
            }

            /// <summary>
            /// Only video speed is synced: it follows Time.timeScale every frame, so a time scale
            /// of 0.5 plays the video at half speed.
            /// </summary>
            public void SynchronizeVideoToDirector() {
                if (CurrentVideo == null) return;
                CurrentVideo.Player.playbackSpeed = Time.timeScale;
            }

            public void ClearAllInstances()
            {
                foreach (ScreenSpaceVideo video in instances.Values)
                {
                    video.Destroy();
                }
                instances.Clear();
            }

            /// <summary>
            /// Only warms up the clip through ScreenSpaceVideo.Preload. Nothing is cached, so
            /// GetInstanceFromKey still creates the instance on first play.
            /// </summary>
            public void PreloadVideoWithKey(string key)
            {
                if (instances.ContainsKey(key)) return;

                if (!NPCVariables.Videos.TryGetValue(key, out VideoClip clip))
                {
                    Debug.LogError($"Video with key \"{key}\" could not be found within NPC variables. " +
                                   "Verify the spelling of the key and that it has been defined in an NPCVariableAsset");
                    return;
                }

                if (clip == null)
                {
                    Debug.LogError($"Video with key \"{key}\" was found within NPC variables but it was undefined. Check NPCVariableAsset to make sure it is referenced correctly.");
                    return;
                }

                ScreenSpaceVideo.Preload(clip);
            }

            public void PlayVideoWithKey(string key, bool isLooping, AspectRatioFitter.AspectMode aspectMode, double startTime)
            {
                ScreenSpaceVideo video = GetInstanceFromKey(key);
                if (video == null)
                {
                    Debug.LogError($"Unable to acquire playback instance for key \"{key}\".");
                    return;
                }

                hudDialogue.StartCoroutine(PlayVideo(video, isLooping, aspectMode, startTime));
            }
            
            private IEnumerator PlayVideo(
                ScreenSpaceVideo video,
                bool isLooping,
                AspectRatioFitter.AspectMode aspectMode,
                double startTime)
            {
                // Remembered so the finally block can hide the previous video whether this one
                // plays or gives up.
                ScreenSpaceVideo lastVideo = CurrentVideo;
                
                try
                {
                    // Set at once, so CurrentPlayer already points at the new player while it
                    // prepares, and a later PlayVideo can take over and end this one.
                    CurrentVideo = video;
                    VideoPlayer videoPlayer = video.Player;

                    int previousLineNumber = hudDialogue.LineNumber;
                    IsPreparingVideo = true;
                        video.SetClipValues(isLooping, aspectMode);
                        videoPlayer.time = Math.Max(startTime, 0);
                        videoPlayer.Prepare();

                        // Preparation waits at most 2 scaled seconds of Time.time.
                        const float dieAfterSeconds = 2;
                        float waitTillTime = Time.time + dieAfterSeconds;
                        while (CurrentVideo == video && videoPlayer.isPrepared == false && Time.time < waitTillTime) yield return null;
                    // Clearing this releases the video_play command's wait before the line wait
                    // below.
                    IsPreparingVideo = false;

                    while (CurrentVideo == video && hudDialogue.LineNumber == previousLineNumber) yield return null;
                    // Playback starts only once another line has begun; if a newer video took over
                    // in the meantime, this one never plays.
                    if (CurrentVideo != video) yield break;
                
                    // Seeks to the start time again right before playing.
                    videoPlayer.time = Math.Max(startTime, 0);
                    videoPlayer.Play();
                    video.CanvasComponent.enabled = true;
                
                    VideoPlaybackChanged(true);
                }
                finally
                {
                    IsPreparingVideo = false;
                    // The previous video is paused, rewound and hidden, unless this call replays
                    // the same instance.
                    if (lastVideo != null && lastVideo != video) DisablePlayback(lastVideo);
                }
            }

            /// <summary>
            /// Pause and resume seek first and then change state; without a current player they
            /// only warn.
            /// </summary>
            public void PauseVideo(float pauseTime)
            {
                VideoPlayer player = CurrentPlayer;
                if (player == null)
                {
                    Debug.LogWarning($"Tried to pause a video but there was no video playing.");
                    return;
                }

                player.time = pauseTime;
                player.Pause();
            }

            public void ResumeVideo(float resumeTime)
            {
                VideoPlayer player = CurrentPlayer;
                if (player == null)
                {
                    Debug.LogWarning($"Tried to resume a video but there was no video playing.");
                    return;
                }

                player.time = resumeTime;
                player.Play();
            }

            /// <summary>
            /// Rewinds and hides the video; CurrentVideo is cleared only if it is this one.
            /// </summary>
            private void DisablePlayback([NotNull] ScreenSpaceVideo video)
            {
                video.Player.Pause();
                video.Player.time = 0;
                video.CanvasComponent.enabled = false;
                if (CurrentVideo == video) CurrentVideo = null;
            }

            /// <summary>
            /// Also stops a voiceover started with the video context, and reports that playback is
            /// off.
            /// </summary>
            public void StopVideo()
            {
                ScreenSpaceVideo video = CurrentVideo;
                if (video == null)
                {
                    Debug.LogWarning($"Tried to stop a video but there was no video playing.");
                    return;
                }

                DisablePlayback(video);

                if (hudDialogue.dialogueAudio.Context == VoiceoverContext.VoiceoverVideo)
                    hudDialogue.dialogueAudio.StopCurrentVoiceover();

                VideoPlaybackChanged(false);
            }

            /// <summary>
            /// Missing keys and empty clips log an error and return null. New instances are hidden
            /// from the hierarchy and not saved, and are cached under the key.
            /// </summary>
            [CanBeNull]
            private ScreenSpaceVideo GetInstanceFromKey(string key)
            {
                if (instances.TryGetValue(key, out ScreenSpaceVideo video))
                {
                    return video;
                }
                
                if (!NPCVariables.Videos.TryGetValue(key, out VideoClip clip))
                {
                    Debug.LogError($"Video with key \"{key}\" could not be found within NPC variables. " +
                                   "Verify the spelling of the key and that it has been defined in an NPCVariableAsset");
                    return null;
                }

                if (clip == null)
                {
                    Debug.LogError($"Video with key \"{key}\" was found within NPC variables but it was undefined. Check NPCVariableAsset to make sure it is referenced correctly.");
                    return null;
                }

                const HideFlags flags = HideFlags.HideAndDontSave;
                video = ScreenSpaceVideo.RetrievePreload(clip, flags, -1, "Video Player Canvas", AspectRatioFitter.AspectMode.FitInParent);
                instances.Add(key, video);

                return video;
            }
        }
    }
}
