/*
 * Timeline clip asset that builds a playback behaviour for one video. CreatePlayable takes a
 * preloaded ScreenSpaceVideo for the clip, copies the asset's settings and the timeline timing
 * into a new ScreenSpaceVideoPlayableBehaviour, and hooks its loop event. In play mode it can also
 * attach a ScreenSpaceVideoPlayableDirector to the owner so the timeline follows the video.
 * Duration and clip capabilities come from the video and the loop flag.
 */
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ObraNex.ENA4.UI
{

public class ScreenSpaceVideoPlayableAsset : PlayableAsset, ITimelineClipAsset
{
    [Header("Video")]
    [SerializeField]
    [Required]
    private VideoClipBundle videoClipBundle;

    [Header("Obsolete - Use Video Bundle Instead")]
    [SerializeField]
    private VideoClip videoClip;

    [SerializeField]
    private AspectRatioFitter.AspectMode aspectMode = AspectRatioFitter.AspectMode.FitInParent;

    [Header("Playback")]
    [Tooltip("When true will create a ScreenSpaceVideoTimelineDirector component to update the playable so it is always in sync with video playback\n")]
    [SerializeField]
    private bool controlPlayableDirector;
    
    [SerializeField]
    private bool loop;

    [Header("Audio")]
    [SerializeField]
    private EventReference videoAudioRef;

    [SerializeField]
    private bool audioAllowFadeout;

    /// <summary>
    /// Filled in by ScreenSpaceVideoTrack.CreateTrackMixer from the timeline clip, then copied into
    /// each new behaviour.
    /// </summary>
    public double ClipInTime { get; set; }
    public double StartTime { get; set; }

    /// <summary>
    /// A bundle, when set, takes priority over the single clip field.
    /// </summary>
    public VideoClip VideoClip => videoClipBundle != null ? videoClipBundle.GetClip() : videoClip;
    
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        // Throwing stops graph building rather than leaving a playable with no video.
        if (VideoClip == null)
        {
            throw new System.NullReferenceException("No video was set on Timeline!");
        }

        var screenVideo = ScreenSpaceVideo.RetrievePreload(VideoClip, aspectMode: aspectMode);
        var playable = ScriptPlayable<ScreenSpaceVideoPlayableBehaviour>.Create(graph);
        var behaviour = playable.GetBehaviour();
        
        screenVideo.Player.isLooping = loop;
        
        behaviour.screenVideo = screenVideo;
        behaviour.videoPlayer = screenVideo.Player;
        behaviour.clipInTime = ClipInTime;
        behaviour.startTime = StartTime;
        behaviour.controlPlayableDirector = controlPlayableDirector;

        behaviour.videoAudioRef = videoAudioRef;
        behaviour.audioAllowFadeout = audioAllowFadeout;

        ScreenSpaceVideoPlayableDirector playableDirector = null;
        // The director component is added only in play mode, and an existing one on the owner is
        // reused.
        if (controlPlayableDirector && Application.isPlaying)
        {
            playableDirector = owner.TryGetComponent(out playableDirector) ? playableDirector : owner.AddComponent<ScreenSpaceVideoPlayableDirector>();
        }

        behaviour.director = playableDirector;

        // Must come after videoPlayer is assigned, since it hooks that player's loop event.
        behaviour.SubscribeEvents();

        return playable;
    }

    public override double duration
    {
        // Lets the timeline clip default to the video's length.
        get { return VideoClip == null ? base.duration : VideoClip.length; }
    }

    public ClipCaps clipCaps
    {
        get
        {
            // Looping is offered only when loop is set, matching the player's isLooping set in
            // CreatePlayable.
            var caps = ClipCaps.ClipIn | ClipCaps.SpeedMultiplier | ClipCaps.Blending;
            if (loop)
            {
                caps |= ClipCaps.Looping;
            }

            return caps;
        }
    }
}
}
