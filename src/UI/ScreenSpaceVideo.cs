/*
 * Shows a video clip full-screen on a hidden overlay canvas, drawing the player's output into a
 * RenderTexture shown by a RawImage that an AspectRatioFitter sizes. Create builds the whole
 * object with the canvas turned off, and SetClip attaches a clip and its texture. Preload creates
 * and prepares players ahead of time in a static map keyed by clip. RetrievePreload takes a player
 * out of that map, or makes one on the spot, and hands it to the caller. SeekToTime lets only one
 * seek run at a time and replays the newest pending request when the player reports the seek
 * finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ObraNex.ENA4.UI
{
public class ScreenSpaceVideo : MonoBehaviour
{
    /// <summary>
    /// Holds at most one player per clip. An entry leaves the map when RetrievePreload hands it
    /// out, so each preloaded player goes to a single caller.
    /// </summary>
    private static readonly Dictionary<VideoClip, ScreenSpaceVideo> PreloadedPlayers = new();
    public VideoPlayer Player { get; private set; }
    public Canvas CanvasComponent { get; private set; }
    public RawImage RawImageComponent { get; private set; }
    private AspectRatioFitter RatioFitter { get; set; }
    private RectTransform OutputRect { get; set; }

    /// <summary>
    /// Only one seek runs at a time. A request made during a seek is stored in queuedSeekTime and
    /// replaced by any later one, so only the newest request waits.
    /// </summary>
    private bool isSeeking;
    private double? queuedSeekTime;
    /// <summary>
    /// Owned by this component and released both when the clip changes and when the object is
    /// destroyed.
    /// </summary>
    private RenderTexture renderTexture;


    public static ScreenSpaceVideo Create(HideFlags hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInHierarchy,
        int sortOrder = -1,
        string title = "Video Player Canvas",
        AspectRatioFitter.AspectMode aspectMode = AspectRatioFitter.AspectMode.FitInParent)
    {
        // new GameObject
        var go = new GameObject(title, typeof(VideoPlayer)) { hideFlags = hideFlags };

        // Canvas
        var canvas = go.AddComponent<Canvas>();
        // Stays hidden until a caller enables it, so a preloaded or prepared video shows nothing
        // on screen.
        canvas.enabled = false;
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortOrder;

        // Canvas Scaler
        var canvasScaler = go.AddComponent<CanvasScaler>();
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasScaler.referenceResolution = new Vector2(1920, 1080);

        // Video Player
        var player = go.GetComponent<VideoPlayer>();
        player.playOnAwake = false;
        player.source = VideoSource.VideoClip;
        player.waitForFirstFrame = false;
        // Drops frames to keep up with its time source instead of falling behind.
        player.skipOnDrop = true;
        player.renderMode = VideoRenderMode.RenderTexture;
        player.aspectRatio = VideoAspectRatio.FitHorizontally;
        player.isLooping = false;
        // The clip's own audio is off. Sound is played separately, for example by the playable
        // behaviour's FMOD event.
        player.audioOutputMode = VideoAudioOutputMode.None;

        // Output GameObject
        var output = new GameObject("Output", typeof(CanvasRenderer), typeof(RawImage), typeof(AspectRatioFitter));
        output.transform.SetParent(go.transform);

        // Output Transform
        var outputRect = output.GetComponent<RectTransform>();
        // Anchors at the corners with a zero size delta stretch the output over the whole canvas,
        // and the AspectRatioFitter then fits it inside.
        outputRect.anchorMin = Vector2.zero;
        outputRect.anchorMax = Vector2.one;
        outputRect.sizeDelta = Vector2.zero;
        outputRect.anchoredPosition = Vector2.zero;

        // Output RawImage
        var rawImage = output.GetComponent<RawImage>();
        rawImage.material = Resources.Load<Material>("UI/m_UI_ColorSpaceCorrectedAlpha");

        // Output AspectRatioFitter
        var ratioFitter = output.GetComponent<AspectRatioFitter>();
        ratioFitter.aspectMode = aspectMode;

        var videoPlayer = go.AddComponent<ScreenSpaceVideo>();
        videoPlayer.Player = player;
        videoPlayer.CanvasComponent = canvas;
        videoPlayer.RawImageComponent = rawImage;
        videoPlayer.RatioFitter = ratioFitter;
        videoPlayer.OutputRect = outputRect;

        // Seek completion drives the queue in SeekToTime.
        videoPlayer.Player.seekCompleted += videoPlayer.PlayerOnSeekCompleted;

        return videoPlayer;
    }

    public static ScreenSpaceVideo RetrievePreload(VideoClip videoClip,
        HideFlags hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInHierarchy,
        int sortOrder = -1,
        string title = "Video Player Canvas",
        AspectRatioFitter.AspectMode aspectMode = AspectRatioFitter.AspectMode.FitInParent)
    {
        // Without a stored preload one is made here, so the returned player may not have finished
        // preparing yet.
        if (!HasPreloadedPlayer(videoClip))
        {
            Preload(videoClip);
        }

        // Removing the entry hands ownership to the caller. A later request for the same clip
        // builds a fresh preload.
        var player = PreloadedPlayers[videoClip];
        PreloadedPlayers.Remove(videoClip);

        player.gameObject.hideFlags = hideFlags;
        player.CanvasComponent.sortingOrder = sortOrder;
        player.name = title;
        player.RatioFitter.aspectMode = aspectMode;

        return player;
    }

    /// <summary>
    /// Creates a hidden player for the clip, stores it and starts Prepare, so decoding begins
    /// before playback is asked for. Null clips and clips that already have a live player are
    /// ignored.
    /// </summary>
    public static void Preload(VideoClip videoClip)
    {
        if (videoClip == null)
        {
            return;
        }

        if (HasPreloadedPlayer(videoClip))
        {
            return;
        }

        var player = Create(HideFlags.HideAndDontSave | HideFlags.HideInHierarchy,
            -1,
            $"{videoClip.name} Preload",
            AspectRatioFitter.AspectMode.FitInParent
        );

        PreloadedPlayers[videoClip] = player;

        player.SetClip(videoClip);
        player.Player.Prepare();
    }

    private static bool HasPreloadedPlayer(VideoClip videoClip)
    {
        // The != null check uses Unity's object equality, so an entry whose player was destroyed
        // counts as absent and Preload replaces it.
        return PreloadedPlayers.TryGetValue(videoClip, out var player) && player != null;
    }

    public static bool IsClipPreloaded(VideoClip videoClip)
    {
        // True only once the stored player has finished preparing.
        return PreloadedPlayers.TryGetValue(videoClip, out var player) && player.Player.isPrepared;
    }

    private void PlayerOnSeekCompleted(VideoPlayer source)
    {
        isSeeking = false;

        // Replays the newest request that arrived while the last seek ran.
        if (queuedSeekTime is { } value)
        {
            queuedSeekTime = null;
            SeekToTime(value);
        }
    }

    /// <summary>
    /// Example: calls for 2s, 5s and 7s made while the 2s seek runs leave only 7 queued, and 5 is
    /// dropped.
    /// </summary>
    public void SeekToTime(double value)
    {
        if (isSeeking)
        {
            queuedSeekTime = value;
            return;
        }

        Player.time = value;
        isSeeking = true;
    }

    public void Destroy()
    {
        // Object.Destroy is only allowed in play mode, so edit-mode previews use DestroyImmediate.
        if (Application.isPlaying)
        {
            Destroy(gameObject);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (renderTexture != null)
        {
            renderTexture.Release();
            renderTexture = null;
        }
    }

    public void SetClip(VideoClip videoClip, bool isLooping = false,
        AspectRatioFitter.AspectMode aspectMode = AspectRatioFitter.AspectMode.FitInParent)
    {
        Player.clip = videoClip;

        if (renderTexture != null)
        {
            renderTexture.Release();
            renderTexture = null;
        }

        // Sized to the clip's pixel dimensions with no depth buffer.
        renderTexture = new RenderTexture((int) videoClip.width, (int) videoClip.height, 0);
        RawImageComponent.texture = renderTexture;

        Player.targetTexture = renderTexture;
        // Example: a 1920x1080 clip gives about 1.777. The clamp keeps the ratio between 0.001 and
        // 1000 even if a width or height is zero.
        RatioFitter.aspectRatio = Mathf.Clamp((float) videoClip.width / (float) videoClip.height, 0.001f, 1000f);

        SetClipValues(isLooping, aspectMode);
    }

    public void SetClipValues(bool isLooping = false,
        AspectRatioFitter.AspectMode aspectMode = AspectRatioFitter.AspectMode.FitInParent)
    {
        Player.isLooping = isLooping;
        RatioFitter.aspectMode = aspectMode;
        // Resets the size delta so the rect again fills its parent before the fitter applies the
        // new ratio.
        OutputRect.sizeDelta = Vector2.zero;
    }
}
}
