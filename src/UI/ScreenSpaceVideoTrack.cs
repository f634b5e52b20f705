/*
 * Timeline track for ScreenSpaceVideoPlayableAsset clips, with an empty mixer.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace ObraNex.ENA4.UI
{

[TrackClipType(typeof(ScreenSpaceVideoPlayableAsset))]
[TrackColor(0.0f, 0.7f, 0.65f)]
public class ScreenSpaceVideoTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        // Set variables from timeline for clip
        foreach (var timelineClip in GetClips())
        {
            // Copies each clip's clip-in and start time onto its asset, which passes them into the
            // behaviour it creates.
            if (timelineClip.asset is ScreenSpaceVideoPlayableAsset dAsset)
            {
                dAsset.ClipInTime = timelineClip.clipIn;
                dAsset.StartTime = timelineClip.start;
            }
        }
        
        return ScriptPlayable<ScreenSpaceVideoMixer>.Create(graph, inputCount);
    }
}
}
