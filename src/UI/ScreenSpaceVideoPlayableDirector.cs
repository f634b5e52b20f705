/*
 * Drives a PlayableDirector's timeline from a playing video instead of the clock. Once SetDirector
 * is called, each Update advances the graph by the gap between the video's mapped time and the
 * timeline, then holds it at zero speed. When not directing, normal speed is restored.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Video;

namespace ObraNex.ENA4.UI
{

public class ScreenSpaceVideoPlayableDirector : MonoBehaviour
{
    private PlayableDirector playableDirector;

    private bool isDirecting;
    private VideoPlayer videoPlayer;

    private double startOffset;

    private void Awake()
    {
        playableDirector = GetComponent<PlayableDirector>();
    }

    private void Update()
    {
        if (playableDirector.state != PlayState.Playing)
        {
            return;
        }

        // Assumes the graph has a root playable while the director is playing.
        var rootPlayable = playableDirector.playableGraph.GetRootPlayable(0);
        if (isDirecting && videoPlayer.isPlaying)
        {
            var difference = videoPlayer.time + startOffset - rootPlayable.GetTime();

            // The step is clamped to 0 to 0.5s, so the timeline never moves backwards. Example:
            // video at 3.2s with offset 8 and timeline at 11.0s gives a 0.2s step.
            difference = Mathf.Clamp((float)difference, 0f, 0.5f); // Time Magic!
            
            rootPlayable.SetSpeed(1d);
            playableDirector.playableGraph.Evaluate((float)difference);
            // Zero speed keeps the timeline from advancing on its own between these manual steps.
            rootPlayable.SetSpeed(0d);
        }
        else
        {
            rootPlayable.SetSpeed(1d);
        }

    }

    public void SetDirector(VideoPlayer player, double offset)
    {
        isDirecting = true;
        videoPlayer = player;
        startOffset = offset;
    }

    public void StopDirecting(VideoPlayer player)
    {
        // Lets only the behaviour that started directing stop it.
        if (player != videoPlayer)
        {
            return;
        }

        isDirecting = false;
        videoPlayer = null;
        startOffset = 0d;
    }
}
}
