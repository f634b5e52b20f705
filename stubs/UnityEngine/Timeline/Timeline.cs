// Stand-in for Unity's Timeline (UnityEngine.Timeline): tracks of clips and signals; a director plays the clips' playables through each track's mixer.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	[Flags]
	public enum ClipCaps
	{
		Looping = 1,
		ClipIn = 4,
		SpeedMultiplier = 8,
		Blending = 16
	}

	public interface ITimelineClipAsset
	{
		ClipCaps clipCaps { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class TrackClipTypeAttribute : Attribute
	{
		/// <summary>
		/// The clip type is dropped, whereas Unity keeps it in the attribute's inspectedType.
		/// </summary>
		public TrackClipTypeAttribute(Type clipClass)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackColorAttribute : Attribute
	{
		/// <summary>
		/// The color is dropped, whereas Unity keeps it in the attribute's color.
		/// </summary>
		public TrackColorAttribute(float r, float g, float b)
		{
		}
	}

	[Serializable]
	public class TimelineClip
	{
		public Object asset;
		public double start;
		public double duration = 5d;
		public double clipIn;
		public double timeScale = 1d;
		public double easeInDuration;
		public double easeOutDuration;
		public string displayName = string.Empty;

		public double end => start + duration;

		// 1 inside the clip, ramping linearly through the ease-in and ease-out.
		internal float WeightAt(double time)
		{
			if (time < start || time >= end)
			{
				return 0f;
			}
			double w = 1d;
			if (easeInDuration > 0d && time < start + easeInDuration)
			{
				w = Math.Min(w, (time - start) / easeInDuration);
			}
			if (easeOutDuration > 0d && time > end - easeOutDuration)
			{
				w = Math.Min(w, (end - time) / easeOutDuration);
			}
			return (float)w;
		}
	}

	public interface IMarker
	{
		double time { get; set; }
	}

	public abstract class Marker : ScriptableObject, IMarker
	{
		[SerializeField] private double m_Time;

		public double time { get => m_Time; set => m_Time = value; }
	}

	public class SignalAsset : ScriptableObject
	{
	}

	public class SignalEmitter : Marker, INotification
	{
		public SignalAsset asset;
		public bool retroactive;
	}

	public class TrackAsset : PlayableAsset
	{
		[SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();
		[SerializeField] private List<Marker> m_Markers = new List<Marker>();
		public bool muted;

		public IEnumerable<TimelineClip> GetClips() => m_Clips.ToArray();
		public IEnumerable<IMarker> GetMarkers() => m_Markers.ToArray();

		public double end
		{
			get
			{
				double end = 0d;
				foreach (TimelineClip clip in m_Clips)
				{
					end = Math.Max(end, clip.end);
				}
				foreach (Marker marker in m_Markers)
				{
					end = Math.Max(end, marker.time);
				}
				return end;
			}
		}

		public override double duration => end;

		public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			return Playable.Create(graph, inputCount);
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			return Playable.Create(graph);
		}

		public TimelineClip CreateDefaultClip()
		{
			TimelineClip clip = new TimelineClip { start = end };
			m_Clips.Add(clip);
			return clip;
		}

		public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
		{
			T asset = ScriptableObject.CreateInstance<T>();
			TimelineClip clip = CreateDefaultClip();
			clip.asset = asset;
			clip.displayName = typeof(T).Name;
			double length = asset.duration;
			if (!double.IsInfinity(length) && length > 0d)
			{
				clip.duration = length;
			}
			return clip;
		}
	}

	public class MarkerTrack : TrackAsset
	{
	}

	public class TimelineAsset : PlayableAsset
	{
		public enum DurationMode
		{
			BasedOnClips = 0,
			FixedLength = 1
		}

		[SerializeField] private List<TrackAsset> m_Tracks = new List<TrackAsset>();
		[SerializeField] private MarkerTrack m_MarkerTrack;
		[SerializeField] private double m_FixedDuration;
		[SerializeField] private DurationMode m_DurationMode = DurationMode.BasedOnClips;

		public DurationMode durationMode { get => m_DurationMode; set => m_DurationMode = value; }
		public double fixedDuration { get => m_FixedDuration; set => m_FixedDuration = value; }

		public MarkerTrack markerTrack
		{
			get
			{
				if (m_MarkerTrack == null)
				{
					m_MarkerTrack = CreateInstance<MarkerTrack>();
					m_MarkerTrack.name = "Markers";
				}
				return m_MarkerTrack;
			}
		}

		public override double duration
		{
			get
			{
				if (m_DurationMode == DurationMode.FixedLength)
				{
					return m_FixedDuration;
				}
				double end = m_MarkerTrack != null ? m_MarkerTrack.end : 0d;
				foreach (TrackAsset track in m_Tracks)
				{
					if (track != null)
					{
						end = Math.Max(end, track.end);
					}
				}
				return end;
			}
		}

		public IEnumerable<TrackAsset> GetOutputTracks()
		{
			List<TrackAsset> tracks = new List<TrackAsset>();
			foreach (TrackAsset track in m_Tracks)
			{
				if (track != null)
				{
					tracks.Add(track);
				}
			}
			return tracks;
		}

		public T CreateTrack<T>(string name) where T : TrackAsset, new()
		{
			T track = CreateInstance<T>();
			track.name = name ?? typeof(T).Name;
			m_Tracks.Add(track);
			return track;
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			ScriptPlayable<TimelinePlayable> root = ScriptPlayable<TimelinePlayable>.Create(graph);
			TimelinePlayable timeline = root.GetBehaviour();
			List<TrackAsset> tracks = new List<TrackAsset>(GetOutputTracks());
			if (m_MarkerTrack != null)
			{
				tracks.Add(markerTrack);
			}
			foreach (TrackAsset track in tracks)
			{
				if (track.muted)
				{
					continue;
				}
				List<TimelineClip> clips = new List<TimelineClip>(track.GetClips());
				Playable mixer = track.CreateTrackMixer(graph, owner, clips.Count);
				TimelinePlayable.Entry entry = new TimelinePlayable.Entry { track = track, mixer = mixer.node, clips = clips, active = new bool[clips.Count] };
				for (int i = 0; i < clips.Count; i++)
				{
					Playable clipPlayable = clips[i].asset is IPlayableAsset asset ? asset.CreatePlayable(graph, owner) : Playable.Null;
					if (!mixer.IsNull() && !clipPlayable.IsNull())
					{
						mixer.ConnectInput(i, clipPlayable, 0, 0f);
						clipPlayable.SetDuration(clips[i].duration);
						clipPlayable.Pause();
					}
				}
				if (!mixer.IsNull())
				{
					root.AddInput(mixer, 0, 1f);
				}
				timeline.entries.Add(entry);
			}
			return root;
		}
	}

	// The timeline's root: turns clips on and off by time and processes each track's mixer with its binding.
	internal class TimelinePlayable : PlayableBehaviour, IDirectedEvaluator
	{
		internal class Entry
		{
			public TrackAsset track;
			public PlayableNode mixer;
			public List<TimelineClip> clips;
			public bool[] active;
		}

		internal readonly List<Entry> entries = new List<Entry>();
		private readonly HashSet<IMarker> fired = new HashSet<IMarker>();
		private double lastTime = double.NegativeInfinity;

		internal void ResetSignals()
		{
			fired.Clear();
			lastTime = double.NegativeInfinity;
		}

		public void Evaluate(PlayableNode root, PlayableDirector director)
		{
			double t = root.time;
			if (t < lastTime)
			{
				fired.Clear();
			}
			foreach (Entry entry in entries)
			{
				object binding = director != null ? director.GetGenericBinding(entry.track) : null;
				PlayableNode mixer = entry.mixer;
				if (mixer == null || mixer.destroyed)
				{
					continue;
				}
				mixer.time = t;
				for (int i = 0; i < entry.clips.Count; i++)
				{
					TimelineClip clip = entry.clips[i];
					PlayableNode node = i < mixer.inputs.Count ? mixer.inputs[i] : null;
					float weight = clip.WeightAt(t);
					bool isActive = t >= clip.start && t < clip.end;
					if (i < mixer.weights.Count)
					{
						mixer.weights[i] = isActive ? weight : 0f;
					}
					if (node == null || node.destroyed)
					{
						entry.active[i] = isActive;
						continue;
					}
					FrameData info = PlayableEvaluator.Frame(weight);
					if (isActive)
					{
						node.time = (t - clip.start) * clip.timeScale + clip.clipIn;
						if (!entry.active[i])
						{
							entry.active[i] = true;
							node.state = PlayState.Playing;
							node.behaviour?.OnBehaviourPlay(new Playable(node), info);
						}
						node.behaviour?.PrepareFrame(new Playable(node), info);
						node.behaviour?.ProcessFrame(new Playable(node), info, binding);
					}
					else if (entry.active[i])
					{
						entry.active[i] = false;
						node.state = PlayState.Paused;
						node.behaviour?.OnBehaviourPause(new Playable(node), info);
					}
				}
				FrameData mixerInfo = PlayableEvaluator.Frame(1f);
				mixer.behaviour?.PrepareFrame(new Playable(mixer), mixerInfo);
				mixer.behaviour?.ProcessFrame(new Playable(mixer), mixerInfo, binding);
				SendSignals(entry.track, t, binding, director, root);
			}
			lastTime = t;
		}

		private void SendSignals(TrackAsset track, double t, object binding, PlayableDirector director, PlayableNode root)
		{
			foreach (IMarker marker in track.GetMarkers())
			{
				if (!(marker is INotification notification) || fired.Contains(marker) || marker.time > t)
				{
					continue;
				}
				fired.Add(marker);
				// On the first pass after creation or ResetSignals, lastTime is negative infinity.
				// So a non-retroactive emitter set before the current time still fires then. Unity
				// fires such an emitter only when playback passes over it, not when playback
				// begins after it.
				if (marker is SignalEmitter emitter && !emitter.retroactive && marker.time < lastTime && !double.IsNegativeInfinity(lastTime))
				{
					continue;
				}
				GameObject target = binding is GameObject go ? go : binding is Component c ? c.gameObject : director != null ? director.gameObject : null;
				if (target == null)
				{
					continue;
				}
				foreach (INotificationReceiver receiver in target.GetComponents<INotificationReceiver>())
				{
					receiver.OnNotify(new Playable(root), notification, null);
				}
			}
		}

		public void Pause(PlayableNode root)
		{
			foreach (Entry entry in entries)
			{
				PlayableNode mixer = entry.mixer;
				for (int i = 0; i < entry.clips.Count && mixer != null; i++)
				{
					PlayableNode node = i < mixer.inputs.Count ? mixer.inputs[i] : null;
					if (entry.active[i])
					{
						entry.active[i] = false;
						if (node != null && !node.destroyed)
						{
							node.state = PlayState.Paused;
							node.behaviour?.OnBehaviourPause(new Playable(node), PlayableEvaluator.Frame(0f));
						}
					}
				}
			}
		}

		public override void OnGraphStop(Playable playable)
		{
			Pause(playable.node);
		}
	}
}

namespace UnityEngine.Playables
{
	public interface INotification
	{
	}

	public interface INotificationReceiver
	{
		void OnNotify(Playable origin, INotification notification, object context);
	}
}

namespace UnityEngine.Timeline
{
	// Calls the reaction kept for a signal when a signal emitter reaches this object.
	public class SignalReceiver : MonoBehaviour, INotificationReceiver
	{
		[SerializeField] private List<SignalAsset> m_Signals = new List<SignalAsset>();
		[SerializeField] private List<UnityEvent> m_Events = new List<UnityEvent>();

		public void OnNotify(Playable origin, INotification notification, object context)
		{
			if (notification is SignalEmitter emitter && emitter.asset != null)
			{
				UnityEvent reaction = GetReaction(emitter.asset);
				reaction?.Invoke();
			}
		}

		public void AddReaction(SignalAsset asset, UnityEvent reaction)
		{
			if (asset == null)
			{
				throw new ArgumentNullException(nameof(asset));
			}
			if (m_Signals.Contains(asset))
			{
				throw new ArgumentException("SignalAsset already used.");
			}
			m_Signals.Add(asset);
			m_Events.Add(reaction);
		}

		public UnityEvent GetReaction(SignalAsset key)
		{
			int index = m_Signals.IndexOf(key);
			return index >= 0 ? m_Events[index] : null;
		}
	}
}
