/*
 * This wraps a character's VideoPlayer so CharacterVideoPlayerDispatcher can play, pause or stop
 * it by distance from the main camera. It switches between the renderers that show the video and
 * fallback renderers for the still character. currentState holds the requested state, and isActive
 * tracks whether the video renderers should be in use. activeTransitionQueued defers showing the
 * video renderers until the player reports it is playing, which Update checks each frame. Enabling
 * the component registers it with the dispatcher and disabling unregisters it. Players sort by
 * their last measured camera distance, and GetPlayDistance turns the chosen band into a radius.
 */
using UnityEngine;
using UnityEngine.Video;

namespace ObraNex.ENA4.Rendering
{
    [RequireComponent(typeof(VideoPlayer))]
    [DisallowMultipleComponent]
    public class CharacterVideoPlayer : MonoBehaviour, System.IComparable<CharacterVideoPlayer>
    {
        /// <summary>
        /// The bands map to play radii of 5, 10, 20, 30, 45 and 60 units in GetPlayDistance.
        /// </summary>
        public enum PlayDistanceType
        {
            VeryNear,
            Near,
            Short,
            Standard,
            Far,
            VeryFar
        }

        public enum VideoState
        {
            Uninitialized = -1,
            Playing = 0,
            Paused = 1,
            Stopped = 2,
        }
        
        [Tooltip("How close the player needs to be to play this video player.")]
        [SerializeField] PlayDistanceType playDistanceType = PlayDistanceType.Standard;

        /// <summary>
        /// Last played distance
        /// </summary>
        public float LastDistanceFromCamera { get; private set; }
        [Tooltip("Renderers to enable only while the video player is playing or paused.\nUsually this is the renderer the video player outputs to")]
        [SerializeField] Renderer[] activeRenderers = System.Array.Empty<Renderer>();
        [Tooltip("Renderers to enable only while the video player is stopped.\nUsually this will be fallback renderers of the character not moving")]
        [SerializeField] Renderer[] stoppedRenderers = System.Array.Empty<Renderer>();
        /// <summary>
        /// Starts as Uninitialized so the Stopped request made in Start is not skipped as
        /// unchanged.
        /// </summary>
        private VideoState currentState = VideoState.Uninitialized;

        /// <summary>
        /// Set when the video renderers should switch on once playback is confirmed. Update clears
        /// it.
        /// </summary>
        private bool activeTransitionQueued;
        private bool isActive;

        private Camera mainCamera;

        //cached components
        private VideoPlayer videoPlayer;

        private void Awake()
        {
            mainCamera = Camera.main;
            videoPlayer = GetComponent<VideoPlayer>();
            videoPlayer.prepareCompleted += VideoPlayerOnPrepareCompleted;
            // Keeps playback from skipping frames to catch up with real time.
            videoPlayer.skipOnDrop = false;
        }
        
        private void Start()
        {
            // Marking the player active first makes the Stopped request take its stopping path,
            // which stops the player and shows the fallback renderers.
            isActive = true;
            SetDesiredState(VideoState.Stopped);
        }

        private void OnEnable()
        {
            CharacterVideoPlayerDispatcher.TrackVideoPlayer(this);
            // Renderers start in the stopped layout. A remembered Playing or Paused state queues
            // the switch, which Update makes only once isPlaying is true.
            SetRendererState(false);

            switch (currentState)
            {
                case VideoState.Playing:
                    activeTransitionQueued = true;
                    videoPlayer.Play();
                    break;
                case VideoState.Paused:
                    activeTransitionQueued = true;
                    videoPlayer.Pause();
                    break;
            }
        }

        private void OnDisable()
        {
            CharacterVideoPlayerDispatcher.UntrackVideoPlayer(this);
        }

        private void OnDestroy()
        {
            videoPlayer.prepareCompleted -= VideoPlayerOnPrepareCompleted;
        }

        private void VideoPlayerOnPrepareCompleted(VideoPlayer source)
        {
            // After an asynchronous Prepare, for example from ChangeVideoClip, this brings the
            // player back in line with currentState. If Playing was requested, it starts playback
            // and queues the renderer switch.
            switch (currentState)
            {
                case VideoState.Playing:
                    if (!videoPlayer.isPlaying)
                    {
                        videoPlayer.Play();
                        activeTransitionQueued = true;
                    }

                    break;
                case VideoState.Paused:
                    if (videoPlayer.isPlaying)
                    {
                        videoPlayer.Pause();
                    }

                    break;
                case VideoState.Stopped:
                    if (videoPlayer.isPlaying)
                    {
                        videoPlayer.Stop();
                    }

                    break;
            }
        }

        private void Update()
        {
            // Video playback slows or speeds up with the game's time scale.
            videoPlayer.playbackSpeed = Time.timeScale;

            if (activeTransitionQueued)
            {
                // If the player went inactive before playback began, the queued switch settles on
                // the stopped layout instead.
                if (!isActive)
                {
                    SetRendererState(false);
                    activeTransitionQueued = false;
                }
                else if (videoPlayer.isPlaying)
                {
                    SetRendererState(true);
                    activeTransitionQueued = false;
                }
            }
        }

        public void UpdateDistance()
        {
            // World-space distance from the main camera found in Awake. The dispatcher refreshes
            // this before sorting.
            LastDistanceFromCamera = Vector3.Distance(mainCamera.transform.position, transform.position);
        }

        public void ChangeVideoClip(VideoClip videoClip)
        {
            SetRendererState(false);
            // The switch back is queued only for an active player, so a stopped character keeps
            // its fallback renderers across a clip change.
            activeTransitionQueued |= isActive;
            videoPlayer.clip = videoClip;
            videoPlayer.Prepare();
        }

        public void SetDesiredState(VideoState value)
        {
            // Requests for the state already held do nothing, so the dispatcher's repeated
            // requests every half second make no calls on the player.
            if (value == currentState)
            {
                return;
            }

            switch (value)
            {
                case VideoState.Playing:
                    if (!isActive)
                    {
                        // Coming out of Stopped marks the player active and queues the renderer
                        // switch for when playback starts.
                        activeTransitionQueued = true;
                        isActive = true;
                    }

                    videoPlayer.Play();
                    currentState = value;
                    break;
                case VideoState.Paused:
                    // Pause is called only when coming from Playing. Going from Stopped to Paused
                    // changes only the recorded state, so the stopped layout stays.
                    if (currentState == VideoState.Playing)
                    {
                        videoPlayer.Pause();
                    }

                    currentState = value;
                    break;
                case VideoState.Stopped:
                    // Only an active player is stopped and has its video renderers hidden.
                    // Requests while already inactive just record the state.
                    if (isActive)
                    {
                        SetRendererState(false);
                        isActive = false;
                        videoPlayer.Stop();
                    }

                    currentState = value;
                    break;
                case VideoState.Uninitialized:
                default:
                    // Uninitialized is refused, so it can only be the value held before the first
                    // request.
                    throw new System.ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }

        private void SetRendererState(bool isPlaying)
        {
            for (int i = 0, count = activeRenderers.Length; i < count; i++)
            {
                activeRenderers[i].enabled = isPlaying;
            }

            for (int i = 0, count = stoppedRenderers.Length; i < count; i++)
            {
                stoppedRenderers[i].enabled = !isPlaying;
            }
        }

        public int CompareTo(CharacterVideoPlayer other)
        {
            // Ascending order puts the nearest player first. Values are only as recent as the last
            // UpdateDistance.
            return LastDistanceFromCamera.CompareTo(other.LastDistanceFromCamera);
        }

        private const float VeryNearPlayDistance = 5f;
        private const float NearPlayDistance = 10f;
        private const float ShortPlayDistance = 20f;
        private const float StandardPlayDistance = 30f;
        private const float FarPlayDistance = 45f;
        private const float VeryFarPlayDistance = 60f;
        
        public float GetPlayDistance()
        {
            switch (playDistanceType)
            {
                case PlayDistanceType.VeryNear:
                    return VeryNearPlayDistance;
                case PlayDistanceType.Near:
                    return NearPlayDistance;
                case PlayDistanceType.Short:
                    return ShortPlayDistance;
                case PlayDistanceType.Standard:
                    return StandardPlayDistance;
                case PlayDistanceType.Far:
                    return FarPlayDistance;
                case PlayDistanceType.VeryFar:
                    return VeryFarPlayDistance;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
