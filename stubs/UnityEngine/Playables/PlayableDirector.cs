// Stand-in for Unity's PlayableDirector (UnityEngine.Playables): builds the asset's graph and runs its time up with the host loop to the asset's duration.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	// A root behaviour that evaluates its own inputs (the timeline's).
	internal interface IDirectedEvaluator
	{
		void Evaluate(PlayableNode root, PlayableDirector director);
	}

	public class PlayableDirector : Behaviour, IExposedPropertyTable
	{
		[SerializeField] private PlayableAsset m_PlayableAsset;
		[SerializeField] private DirectorWrapMode m_WrapMode = DirectorWrapMode.None;
		[SerializeField] private DirectorUpdateMode m_TimeUpdateMode = DirectorUpdateMode.GameTime;
		[SerializeField] private bool m_PlayOnAwake = true;
		[SerializeField] private double m_InitialTime;

		private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
		private readonly Dictionary<PropertyName, Object> references = new Dictionary<PropertyName, Object>();
		[NonSerialized] private PlayableGraph graph;
		[NonSerialized] private double m_Time;
		[NonSerialized] private PlayState m_State = PlayState.Paused;

		public event Action<PlayableDirector> played;
		public event Action<PlayableDirector> stopped;

		public PlayableAsset playableAsset
		{
			get => m_PlayableAsset;
			set
			{
				if (m_PlayableAsset == value)
				{
					return;
				}
				bool wasPlaying = m_State == PlayState.Playing;
				DestroyGraph();
				m_PlayableAsset = value;
				if (wasPlaying && value != null)
				{
					BuildGraph();
					graph.Play();
				}
				else
				{
					m_State = PlayState.Paused;
				}
			}
		}

		public PlayableGraph playableGraph => graph;
		public PlayState state => m_State;
		public DirectorWrapMode extrapolationMode { get => m_WrapMode; set => m_WrapMode = value; }
		public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
		public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0d;

		public double time
		{
			get => graph.IsValid() && graph.GetRootPlayableCount() > 0 ? graph.GetRootPlayable(0).GetTime() : m_Time;
			set
			{
				m_Time = value;
				if (graph.IsValid() && graph.GetRootPlayableCount() > 0)
				{
					graph.GetRootPlayable(0).SetTime(value);
				}
			}
		}

		private void Awake()
		{
			m_Time = m_InitialTime;
			if (m_PlayOnAwake && m_PlayableAsset != null)
			{
				Play();
			}
		}

		private void OnDestroy()
		{
			DestroyGraph();
		}

		private void Update()
		{
			if (m_State != PlayState.Playing || !graph.IsValid() || m_TimeUpdateMode == DirectorUpdateMode.Manual)
			{
				return;
			}
			float dt = m_TimeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
			Playable root = graph.GetRootPlayable(0);
			double next = root.GetTime() + dt * root.GetSpeed();
			double end = duration;
			if (!double.IsInfinity(end) && next >= end)
			{
				switch (m_WrapMode)
				{
					case DirectorWrapMode.Hold:
						next = end;
						break;
					case DirectorWrapMode.Loop:
						next = end > 0d ? next % end : 0d;
						TimelineLooped();
						break;
					default:
						root.SetTime(end);
						EvaluateGraph(dt);
						Stop();
						return;
				}
			}
			root.SetTime(next);
			EvaluateGraph(dt);
		}

		public void Play()
		{
			if (!EnsureGraph() || m_State == PlayState.Playing)
			{
				return;
			}
			m_State = PlayState.Playing;
			graph.Play();
			played?.Invoke(this);
		}

		public void Play(PlayableAsset asset)
		{
			playableAsset = asset;
			Play();
		}

		// The graph is destroyed and the time goes back to the initial time.
		public void Stop()
		{
			bool had = graph.IsValid();
			DestroyGraph();
			m_State = PlayState.Paused;
			m_Time = m_InitialTime;
			if (had)
			{
				stopped?.Invoke(this);
			}
		}

		public void Evaluate()
		{
			if (EnsureGraph())
			{
				EvaluateGraph(0f);
			}
		}

		/// <summary>Builds the graph if there is an asset and none yet; false when there is no asset.</summary>
		private bool EnsureGraph()
		{
			if (m_PlayableAsset == null)
			{
				return false;
			}
			if (!graph.IsValid())
			{
				BuildGraph();
			}
			return true;
		}

		public void SetGenericBinding(Object key, Object value)
		{
			if ((object)key != null)
			{
				bindings[key] = value;
			}
		}

		public Object GetGenericBinding(Object key) => (object)key != null && bindings.TryGetValue(key, out Object value) ? value : null;

		/// <summary>
		/// Nothing in this stub fills the reference table, so every lookup gives null with idValid
		/// false; Unity's director returns the objects stored for each name by SetReferenceValue.
		/// </summary>
		public Object GetReferenceValue(PropertyName id, out bool idValid)
		{
			idValid = references.TryGetValue(id, out Object value);
			return value;
		}

		private void BuildGraph()
		{
			graph = PlayableGraph.Create(name);
			graph.SetResolver(this);
			Playable root = m_PlayableAsset.CreatePlayable(graph, gameObject);
			if (root.IsNull())
			{
				root = Playable.Create(graph);
			}
			graph.AddRoot(root);
			root.SetTime(m_Time);
			root.SetDuration(duration);
		}

		private void DestroyGraph()
		{
			if (graph.IsValid())
			{
				m_Time = time;
				graph.Destroy();
			}
			graph = default;
		}

		private void EvaluateGraph(float dt)
		{
			Playable root = graph.GetRootPlayable(0);
			if (root.node.behaviour is IDirectedEvaluator evaluator)
			{
				evaluator.Evaluate(root.node, this);
			}
			else
			{
				PlayableEvaluator.Evaluate(root.node, dt, 1f, null);
			}
		}

		private void TimelineLooped()
		{
			if (graph.GetRootPlayable(0).node.behaviour is Timeline.TimelinePlayable timeline)
			{
				timeline.ResetSignals();
			}
		}
	}
}
