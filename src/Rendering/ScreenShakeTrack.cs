/*
 * Timeline track for screen shake clips, mixed by ScreenShakeMixerBehaviour.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace ObraNex.ENA4.Rendering
{
    [TrackClipType(typeof(ScreenShakePlayableAsset))]
    [TrackColor(0.8f, 0.8f, 0.5f)]
    public class ScreenShakeTrack : TrackAsset
    {
        public override UnityEngine.Playables.Playable CreateTrackMixer(UnityEngine.Playables.PlayableGraph graph, GameObject go,
            int inputCount)
        {
            foreach (TimelineClip clip in GetClips())
            {
                if (clip.asset is ScreenShakePlayableAsset screenShakeClip)
                {
                    // Each clip's timeline length in seconds is copied into its shake settings
                    // whenever the mixer is built, so the settings hold the clip's duration.
                    screenShakeClip.ShakeParams.duration = (float) clip.duration;
                }
            }
            return UnityEngine.Playables.ScriptPlayable<ScreenShakeMixerBehaviour>.Create(graph, inputCount);
        }
    }
}
