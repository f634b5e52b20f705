/*
 * Keeps one video player and its FMOD audio in step with a Timeline clip. PrepareFrame picks a
 * timing mode each frame. When directing, the video runs freely and
 * ScreenSpaceVideoPlayableDirector moves the timeline after it. During normal playback, the video
 * follows the playable's time and is reseeked after sustained drift. Any other evaluation pauses
 * the video and seeks it to the playable time. The clip's blend weight sets the canvas visibility
 * and alpha. Audio is created once, follows the video's time, and is stopped and released with the
 * video when the playable is destroyed.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.Video;
using LMirman.Utilities;

namespace ObraNex.ENA4.UI
{

public class ScreenSpaceVideoPlayableBehaviour : PlayableBehaviour
{
    public EventReference videoAudioRef;
    public bool audioAllowFadeout;

    public ScreenSpaceVideoPlayableDirector director;

    public bool controlPlayableDirector;
    
    public ScreenSpaceVideo screenVideo;
    public VideoPlayer videoPlayer;

    public double clipInTime;
    public double startTime;
    
    private EventInstance audioInstance;
    private bool hasStartedAudio;

    /// <summary>
    /// Counts loop points reached. In directing mode the video is not restarted once this is above
    /// zero.
    /// </summary>
    private int loopCount;

    /// <summary>
    /// When directing, ScreenSpaceVideoPlayableDirector owns the timing: the video freeruns and the
    /// timeline follows it.
    /// </summary>
    private bool IsDirecting => Application.isPlaying && controlPlayableDirector && director != null;

    /// <summary>
    /// Each field counts seconds spent out of sync, and reaching a full second triggers a
    /// correction.
    /// </summary>
    private float timeVideoOutOfSync;
    private float timeAudioOutOfSync;

    private const float OutOfSyncDiscrepancy = 0.2f;
    private const float HardSyncAudioAfterSeconds = 1f;
    
    public void SubscribeEvents()
    {
        videoPlayer.loopPointReached += VideoPlayerOnLoopPointReached;
    }

    private void VideoPlayerOnLoopPointReached(VideoPlayer source)
    {
        loopCount++;
    }

    public override void PrepareFrame(Playable playable, FrameData info)
    {
        if (videoPlayer == null)
        {
            return;
        }

        // Only real playback drives the video from the playable. Scrubbing and other evaluations
        // take the paused branch.
        var shouldEvaluate = info.evaluationType == FrameData.EvaluationType.Playback;
        
        // If the video is not set to loop, stop evaluating when playable crosses the exact end of the clip
        if (!videoPlayer.isLooping && (playable.GetTime() >= videoPlayer.clip.length))
        {
            shouldEvaluate = false;
        }

        // Video speed follows the game's time scale, so slow motion slows the video too.
        videoPlayer.playbackSpeed = Time.timeScale;

        if (IsDirecting)
        {
            videoPlayer.timeReference = VideoTimeReference.Freerun;

            if (TimeManager.IsPaused && !videoPlayer.isPaused)
            {
                videoPlayer.Pause();
            }
            else if (!TimeManager.IsPaused && !videoPlayer.isPlaying && loopCount <= 0)
            {
                videoPlayer.Play();
            }
        }
        else if (shouldEvaluate)
        {
            // ExternalTime makes the player follow the playable's clock rather than its own.
            videoPlayer.timeReference = VideoTimeReference.ExternalTime;
            videoPlayer.externalReferenceTime = playable.GetTime();

            if (TimeManager.IsPaused && !videoPlayer.isPaused)
            {
                // Seeks before pausing so the frame left on screen matches the timeline.
                SyncVideoToPlayable(playable);
                videoPlayer.Pause();
            }
            else if (!TimeManager.IsPaused && !videoPlayer.isPlaying)
            {
                videoPlayer.Play();
            }
            
            var isOutOfSync = Math.Abs(videoPlayer.time - playable.GetTime()) > 0.5d;
            // Moves toward 1 at one unit per real second while the two are more than 0.5s apart,
            // and back toward 0 otherwise. A reseek therefore happens after about a second of
            // steady drift, not on one slow frame.
            timeVideoOutOfSync = Mathf.MoveTowards(timeVideoOutOfSync, isOutOfSync ? 1f : 0f, Time.unscaledDeltaTime);

            if (timeVideoOutOfSync >= 1f)
            {
                screenVideo.SeekToTime(playable.GetTime());
                timeVideoOutOfSync = 0f;
            }
        }
        else
        {
            // Holds the video paused at the playable's time, for example while scrubbing.
            videoPlayer.timeReference = VideoTimeReference.Freerun;
            
            if (!videoPlayer.isPaused)
            {
                videoPlayer.Pause();
            }
            
            SyncVideoToPlayable(playable);
        }

        SetScreenVideoAlpha(info);
        SyncAudioToVideo();
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        PlayAudio();

        if (videoPlayer == null)
        {
            return;
        }

        SyncVideoToPlayable(playable);
        videoPlayer.Play();

        SetScreenVideoAlpha(info);

        if (IsDirecting)
        {
            // The offset maps video time to timeline time. A clip that starts at 10s with a 2s
            // clip-in gives 8, so video time 3s is timeline time 11s.
            director.SetDirector(videoPlayer, startTime - clipInTime);
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        PauseAudio();

        if (videoPlayer == null)
        {
            return;
        }

        SetScreenVideoAlpha(info);

        // The video is paused only while the clip still has weight in this frame.
        if (info.effectiveWeight > 0f)
        {
            videoPlayer.Pause();
        }

        // StopDirecting ignores calls made for a different video player.
        if (director != null)
        {
            director.StopDirecting(videoPlayer);
        }
    }

    public override void OnPlayableDestroy(Playable playable)
    {
        if (videoPlayer != null)
        {
            videoPlayer.Stop();
        }

        if (screenVideo != null)
        {
            // Each playable owns its ScreenSpaceVideo, so destroying the playable also destroys
            // the video object.
            screenVideo.Destroy();
        }

        DestroyAudio();
    }

    private void SyncVideoToPlayable(Playable playable)
    {
        if (videoPlayer == null || videoPlayer.clip == null || IsDirecting)
        {
            return;
        }

        // Example: a looping 10s clip at playable time 25s seeks to 5s, and a non-looping one at
        // 12s seeks to 10s.
        var playableTime = playable.GetTime();
        if (videoPlayer.isLooping)
        {
            // Mod clip length to choose leftover segment time!
            screenVideo.SeekToTime(playableTime % videoPlayer.clip.length);
        }
        else
        {
            // Clamp between zero and the clip length to allow backwards evaluation
            // and to prevent going over the time of the clip
            screenVideo.SeekToTime(Math.Min(playableTime, videoPlayer.clip.length));
        }
    }

    private void SetScreenVideoAlpha(FrameData info)
    {
        if (screenVideo == null)
        {
            return;
        }

        // The blend weight becomes the image alpha. At zero the canvas is turned off instead.
        var shouldRender = info.effectiveWeight > 0f;
        screenVideo.CanvasComponent.enabled = shouldRender;

        if (shouldRender)
        {
            screenVideo.RawImageComponent.color = new Color(1f, 1f, 1f, info.effectiveWeight);
        }
    }

    private void PlayAudio()
    {
        if (videoAudioRef.IsNull)
        {
            return;
        }
        
        // An existing instance is simply resumed. Otherwise an instance is created at most once
        // per behaviour, only in play mode, starting at the video's time in milliseconds (2.5s
        // gives 2500).
        if (audioInstance.isValid())
        {
            audioInstance.setVolume(1);
            audioInstance.setPaused(false);
        }
        else
        {
            if (Application.isPlaying && !hasStartedAudio)
            {
                audioInstance = RuntimeManager.CreateInstance(videoAudioRef);
                audioInstance.setTimelinePosition(Mathf.RoundToInt((float)(videoPlayer != null ? videoPlayer.time : 0d) * 1000f));
                audioInstance.start();

                hasStartedAudio = true;
            }
        }
    }

    private void PauseAudio()
    {
        if (audioInstance.isValid())
        {
            // Mutes and pauses the audio, then parks its position 16 ms past the video's so a
            // later resume starts from there.
            audioInstance.setVolume(0);
            audioInstance.setPaused(true);
            if (videoPlayer != null)
            {
                audioInstance.setTimelinePosition(Mathf.RoundToInt((float)videoPlayer.time * 1000f) + 16);
            }
        }
    }

    private void DestroyAudio()
    {
        if (audioInstance.isValid())
        {
            // The stop mode is chosen by the asset's setting, and release frees the instance
            // afterwards.
            if (audioAllowFadeout)
            {
                audioInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            else
            {
                audioInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }

            audioInstance.release();
        }
    }

    private void SyncAudioToVideo()
    {
        if (!audioInstance.isValid() || videoPlayer == null || !videoPlayer.isPlaying)
            return;

        if (audioInstance.getPlaybackState(out var state) != FMOD.RESULT.OK || state != PLAYBACK_STATE.PLAYING)
        {
            timeAudioOutOfSync = 0f;
            return;
        }

        if (audioInstance.getTimelinePosition(out var msPosition) == FMOD.RESULT.OK)
        {
            var seconds = (float) videoPlayer.time;

            // Away from normal time scale (off by more than 0.05), the audio is paused rather than
            // kept in step, because only the video follows Time.timeScale.
            if (Mathf.Abs(Time.timeScale - 1f) > 0.05f)
            {
                PauseAudio();
                return;
            }
            
            // Resumes and unmutes the audio if PauseAudio stopped it earlier.
            PlayAudio();

            var audioPosition = msPosition / 1000f;

            var discrepancy = seconds - audioPosition;
            // Drift above 0.2s adds up over time, and any smaller drift resets the counter.
            timeAudioOutOfSync = Mathf.Abs(discrepancy) > OutOfSyncDiscrepancy ? timeAudioOutOfSync + Mathf.Min(Time.deltaTime, Time.unscaledTime) : 0f;

            // Example: with audio at 3.0s and video at 3.3s, the 0.3s drift builds up and is
            // corrected after a second. A drift over 1s is corrected at once.
            if (Mathf.Abs(discrepancy) > HardSyncAudioAfterSeconds /* Hard Sync */ || timeAudioOutOfSync > 1f /* Desynchronized Timeout */)
            {
                // Fire the audio 84ms earlier than the video!
                audioInstance.setTimelinePosition(Mathf.RoundToInt((float)videoPlayer.time * 1000f) + 84);
                timeAudioOutOfSync = 0f;
            }
        }
    }
}
}
