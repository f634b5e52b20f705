/*
 * Plays a full-screen video and then changes scene. Start builds and prepares the hidden video,
 * and PlayVideoTransition applies a cutscene restriction, shows the video and plays the optional
 * FMOD event.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ObraNex.ENA4.UI
{

public class ScreenSpaceVideoTransition : SceneChangeEmitter
{
    [SerializeField]
    private VideoClip clip;

    [SerializeField]
    private StudioEventEmitter fmodEvent;

    private ScreenSpaceVideo screenVideo;

    private void Start()
    {
        // A sort order of -2 places this canvas below the default -1 used by other screen videos.
        screenVideo = ScreenSpaceVideo.Create(sortOrder: -2);
        screenVideo.SetClip(clip);

        screenVideo.Player.isLooping = false;
        screenVideo.Player.Prepare();

        if (fmodEvent != null) fmodEvent.Preload = true;

        // loopPointReached also fires at the end of a non-looping clip, and that triggers the
        // scene change.
        screenVideo.Player.loopPointReached += VideoEnded;
    }

    public void PlayVideoTransition()
    {
        // In case we want to destroy this specific component!
        GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);

        screenVideo.CanvasComponent.enabled = true;
        screenVideo.Player.Play();

        if (fmodEvent == null) return;
        fmodEvent.Play();
    }

    private void VideoEnded(VideoPlayer vp)
    {
        ChangeScene();
    }

    private void OnDisable()
    {
        screenVideo.Destroy();
        screenVideo.Player.loopPointReached -= VideoEnded;
    }
}
}
