// Stand-in for Unity's video player (UnityEngine.Video): nothing is decoded; playback time runs with the host loop and the events are raised.
using System;

namespace UnityEngine.Video
{
	public enum VideoSource
	{
		VideoClip = 0,
		Url = 1
	}

	public enum VideoRenderMode
	{
		RenderTexture = 2,
		MaterialOverride = 3
	}

	public enum VideoAspectRatio
	{
		FitHorizontally = 2
	}

	public enum VideoAudioOutputMode
	{
		None = 0,
		AudioSource = 1
	}

	public enum VideoTimeReference
	{
		Freerun = 0,
		ExternalTime = 2
	}

	public class VideoClip : Object
	{
		public double length;
		public uint width = 1920;
		public uint height = 1080;
	}

	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		[SerializeField] private VideoClip m_Clip;
		[SerializeField] private string m_Url = string.Empty;
		public VideoSource source = VideoSource.VideoClip;
		public bool playOnAwake = true;
		/// <summary>
		/// waitForFirstFrame, skipOnDrop, renderMode, targetTexture, aspectRatio and
		/// audioOutputMode are only stored in this stub and change nothing, whereas in Unity they
		/// govern how frames and audio are produced.
		/// </summary>
		public bool waitForFirstFrame = true;
		public bool skipOnDrop = true;
		public bool isLooping;
		public float playbackSpeed = 1f;
		public VideoRenderMode renderMode = VideoRenderMode.MaterialOverride;
		public RenderTexture targetTexture;
		public VideoAspectRatio aspectRatio = VideoAspectRatio.FitHorizontally;
		public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.AudioSource;
		public VideoTimeReference timeReference = VideoTimeReference.Freerun;
		public double externalReferenceTime;

		[NonSerialized] private double m_Time;
		[NonSerialized] private bool playing;
		[NonSerialized] private bool pausedState;
		[NonSerialized] private bool prepared;
		[NonSerialized] private bool preparePending;
		[NonSerialized] private bool seekPending;

		public event EventHandler prepareCompleted;
		public event EventHandler loopPointReached;
		public event EventHandler seekCompleted;

		public VideoClip clip
		{
			get => m_Clip;
			set
			{
				if (m_Clip == value)
				{
					return;
				}
				m_Clip = value;
				ResetSource();
			}
		}

		public bool isPlaying => playing;
		public bool isPaused => pausedState;
		public bool isPrepared => prepared;
		/// <summary>
		/// A URL source with no clip gives a length of 0 in this stub, whereas Unity reports the
		/// length of the URL's media once it is prepared.
		/// </summary>
		public double length => HasSource && m_Clip != null ? m_Clip.length : 0d;
		public double clockTime => m_Time;

		public double time
		{
			get => m_Time;
			set
			{
				m_Time = Math.Max(0d, value);
				seekPending = true;
			}
		}

		private bool HasSource => source == VideoSource.Url ? !string.IsNullOrEmpty(m_Url) : m_Clip != null;

		private void OnEnable()
		{
			if (playOnAwake && HasSource)
			{
				Play();
			}
		}

		private void OnDisable()
		{
			Stop();
		}

		// Preparing completes on the next frame, as the decoder would.
		public void Prepare()
		{
			if (HasSource && !prepared)
			{
				preparePending = true;
			}
		}

		public void Play() => SetPlaying(true);

		public void Pause() => SetPlaying(false);

		private void SetPlaying(bool play)
		{
			if (!HasSource)
			{
				return;
			}
			Prepare();
			playing = play;
			pausedState = !play;
		}

		public void Stop()
		{
			playing = false;
			pausedState = false;
			prepared = false;
			preparePending = false;
			m_Time = 0d;
		}

		private void ResetSource()
		{
			bool wasPlaying = playing;
			Stop();
			if (wasPlaying && HasSource)
			{
				Play();
			}
		}

		private void Update()
		{
			if (preparePending)
			{
				preparePending = false;
				prepared = true;
				prepareCompleted?.Invoke(this);
			}
			if (seekPending)
			{
				seekPending = false;
				seekCompleted?.Invoke(this);
			}
			if (!playing || !prepared)
			{
				return;
			}
			// The decoder runs on real time; the game matches it to the time scale through playbackSpeed.
			double dt = Time.unscaledDeltaTime;
			m_Time = timeReference == VideoTimeReference.ExternalTime ? externalReferenceTime : m_Time + dt * playbackSpeed;
			double end = length;
			if (m_Time >= end)
			{
				if (isLooping)
				{
					m_Time = end > 0d ? m_Time % end : 0d;
				}
				else
				{
					m_Time = end;
					playing = false;
				}
				loopPointReached?.Invoke(this);
			}
		}
	}
}
