// Stand-in for Unity's Playables API (UnityEngine.Playables): graphs of playables with inputs, weights, time and behaviours, evaluated by hand or by a director.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public enum PlayState
	{
		Paused = 0,
		Playing = 1
	}

	public enum DirectorWrapMode
	{
		Hold = 0,
		Loop = 1,
		None = 2
	}

	public enum DirectorUpdateMode
	{
		GameTime = 1,
		UnscaledGameTime = 2,
		Manual = 3
	}

	public struct FrameData
	{
		public enum EvaluationType
		{
			Playback = 1
		}

		public float weight { get; internal set; }
		public float effectiveWeight { get; internal set; }
		public EvaluationType evaluationType { get; internal set; }
	}

	public interface IPlayableBehaviour
	{
		void OnGraphStart(Playable playable);
		void OnGraphStop(Playable playable);
		void OnPlayableCreate(Playable playable);
		void OnPlayableDestroy(Playable playable);
		void OnBehaviourPlay(Playable playable, FrameData info);
		void OnBehaviourPause(Playable playable, FrameData info);
		void PrepareFrame(Playable playable, FrameData info);
		void ProcessFrame(Playable playable, FrameData info, object playerData);
	}

	public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
	{
		public virtual void OnGraphStart(Playable playable)
		{
		}

		public virtual void OnGraphStop(Playable playable)
		{
		}

		public virtual void OnPlayableCreate(Playable playable)
		{
		}

		public virtual void OnPlayableDestroy(Playable playable)
		{
		}

		public virtual void OnBehaviourPlay(Playable playable, FrameData info)
		{
		}

		public virtual void OnBehaviourPause(Playable playable, FrameData info)
		{
		}

		public virtual void PrepareFrame(Playable playable, FrameData info)
		{
		}

		public virtual void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
		}

		public virtual object Clone() => MemberwiseClone();
	}

	// One node of a graph: its behaviour, inputs and clock.
	internal sealed class PlayableNode
	{
		public readonly PlayableGraphData graph;
		public readonly IPlayableBehaviour behaviour;
		public readonly List<PlayableNode> inputs = new List<PlayableNode>();
		public readonly List<float> weights = new List<float>();
		public double time;
		public double duration = double.MaxValue;
		public double speed = 1d;
		public PlayState state = PlayState.Playing;
		public bool destroyed;

		public PlayableNode(PlayableGraphData graph, IPlayableBehaviour behaviour, int inputCount)
		{
			this.graph = graph;
			this.behaviour = behaviour;
			for (int i = 0; i < inputCount; i++)
			{
				inputs.Add(null);
				weights.Add(0f);
			}
			graph.nodes.Add(this);
		}
	}

	public interface IPlayable
	{
		PlayableHandle GetHandle();
	}

	public struct PlayableHandle
	{
		internal PlayableNode node;
	}

	public struct Playable : IPlayable, IEquatable<Playable>
	{
		internal PlayableNode node;

		internal Playable(PlayableNode node) => this.node = node;

		public static Playable Null => default;

		public static Playable Create(PlayableGraph graph, int inputCount = 0)
		{
			return new Playable(new PlayableNode(graph.Data, null, inputCount));
		}

		public PlayableHandle GetHandle() => new PlayableHandle { node = node };

		public bool Equals(Playable other) => node == other.node;
		public override bool Equals(object obj) => obj is Playable other && Equals(other);
		public override int GetHashCode() => node != null ? node.GetHashCode() : 0;
	}

	public struct ScriptPlayable<T> : IPlayable, IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
	{
		internal PlayableNode node;

		internal ScriptPlayable(PlayableNode node) => this.node = node;

		public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
		{
			return Create(graph, null, inputCount);
		}

		public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
		{
			T behaviour = template != null && template is ICloneable cloneable ? (T)cloneable.Clone() : new T();
			ScriptPlayable<T> playable = new ScriptPlayable<T>(new PlayableNode(graph.Data, behaviour, inputCount));
			behaviour.OnPlayableCreate(playable);
			return playable;
		}

		public T GetBehaviour() => node?.behaviour as T;

		public PlayableHandle GetHandle() => new PlayableHandle { node = node };

		public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.node);

		public static explicit operator ScriptPlayable<T>(Playable playable)
		{
			if (playable.node != null && !(playable.node.behaviour is T))
			{
				throw new InvalidCastException($"Can't cast the playable to ScriptPlayable<{typeof(T).Name}>.");
			}
			return new ScriptPlayable<T>(playable.node);
		}

		public bool Equals(ScriptPlayable<T> other) => node == other.node;
		public override bool Equals(object obj) => obj is ScriptPlayable<T> other && Equals(other);
		public override int GetHashCode() => node != null ? node.GetHashCode() : 0;
	}

	public static class PlayableExtensions
	{
		private static PlayableNode Node<U>(U playable) where U : struct, IPlayable
		{
			PlayableNode node = playable.GetHandle().node;
			if (node == null || node.destroyed)
			{
				throw new InvalidOperationException("This playable is not valid.");
			}
			return node;
		}

		public static bool IsNull<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().node == null;
		public static double GetTime<U>(this U playable) where U : struct, IPlayable => Node(playable).time;
		public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).time = value;
		public static double GetDuration<U>(this U playable) where U : struct, IPlayable => Node(playable).duration;
		public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).duration = value;
		public static double GetSpeed<U>(this U playable) where U : struct, IPlayable => Node(playable).speed;
		public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).speed = value;
		/// <summary>
		/// In this stub, Pause only marks the node paused, and PlayableEvaluator then skips that
		/// node and all its inputs. OnBehaviourPause is never called here, unlike Unity, which
		/// calls it on the behaviour when the playable's state changes to paused.
		/// </summary>
		public static void Pause<U>(this U playable) where U : struct, IPlayable => Node(playable).state = PlayState.Paused;
		public static int GetInputCount<U>(this U playable) where U : struct, IPlayable => Node(playable).inputs.Count;

		public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable
		{
			PlayableNode node = Node(playable);
			while (node.inputs.Count < value)
			{
				node.inputs.Add(null);
				node.weights.Add(0f);
			}
			while (node.inputs.Count > value)
			{
				node.inputs.RemoveAt(node.inputs.Count - 1);
				node.weights.RemoveAt(node.weights.Count - 1);
			}
		}

		public static Playable GetInput<U>(this U playable, int inputIndex) where U : struct, IPlayable
		{
			PlayableNode node = Node(playable);
			return inputIndex >= 0 && inputIndex < node.inputs.Count ? new Playable(node.inputs[inputIndex]) : Playable.Null;
		}

		public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
		{
			PlayableNode node = Node(playable);
			return inputIndex >= 0 && inputIndex < node.weights.Count ? node.weights[inputIndex] : 0f;
		}

		/// <summary>
		/// sourceOutputIndex is ignored, so each node acts as if it had a single output; Unity
		/// connects the given output port of the source.
		/// </summary>
		public static int AddInput<U, V>(this U playable, V sourcePlayable, int sourceOutputIndex, float weight = 0f) where U : struct, IPlayable where V : struct, IPlayable
		{
			PlayableNode node = Node(playable);
			node.inputs.Add(sourcePlayable.GetHandle().node);
			node.weights.Add(weight);
			return node.inputs.Count - 1;
		}

		/// <summary>
		/// As with AddInput, sourceOutputIndex is ignored here, unlike Unity, which uses the chosen
		/// output port.
		/// </summary>
		public static bool ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight = 0f) where U : struct, IPlayable where V : struct, IPlayable
		{
			PlayableNode node = Node(playable);
			if (inputIndex < 0)
			{
				return false;
			}
			playable.SetInputCount(Math.Max(node.inputs.Count, inputIndex + 1));
			node.inputs[inputIndex] = sourcePlayable.GetHandle().node;
			node.weights[inputIndex] = weight;
			return true;
		}
	}

	internal sealed class PlayableGraphData
	{
		public readonly string name;
		public readonly List<PlayableNode> nodes = new List<PlayableNode>();
		public readonly List<PlayableNode> roots = new List<PlayableNode>();
		public IExposedPropertyTable resolver;
		public bool playing;
		public bool destroyed;

		public PlayableGraphData(string name) => this.name = name;

		public void DestroyNode(PlayableNode node)
		{
			if (node.destroyed)
			{
				return;
			}
			node.destroyed = true;
			node.behaviour?.OnPlayableDestroy(new Playable(node));
		}
	}

	public struct PlayableGraph
	{
		internal PlayableGraphData data;

		internal PlayableGraph(PlayableGraphData data) => this.data = data;

		internal PlayableGraphData Data
		{
			get
			{
				if (data == null || data.destroyed)
				{
					throw new InvalidOperationException("The PlayableGraph is not valid.");
				}
				return data;
			}
		}

		public static PlayableGraph Create(string name) => new PlayableGraph(new PlayableGraphData(name));

		public bool IsValid() => data != null && !data.destroyed;
		public IExposedPropertyTable GetResolver() => data?.resolver;
		public void SetResolver(IExposedPropertyTable resolver) => Data.resolver = resolver;
		public int GetRootPlayableCount() => Data.roots.Count;

		public Playable GetRootPlayable(int index)
		{
			List<PlayableNode> roots = Data.roots;
			return index >= 0 && index < roots.Count ? new Playable(roots[index]) : Playable.Null;
		}

		internal void AddRoot(Playable playable) => Data.roots.Add(playable.node);

		/// <summary>
		/// In this stub, Play only sets the flag and calls OnGraphStart on each node. It never
		/// calls OnBehaviourPlay and schedules no evaluation of its own, whereas Unity calls
		/// OnBehaviourPlay on playing playables and then evaluates a playing graph every frame.
		/// </summary>
		public void Play()
		{
			PlayableGraphData graph = Data;
			if (graph.playing)
			{
				return;
			}
			graph.playing = true;
			foreach (PlayableNode node in graph.nodes.ToArray())
			{
				node.behaviour?.OnGraphStart(new Playable(node));
			}
		}

		public void Stop()
		{
			PlayableGraphData graph = Data;
			if (!graph.playing)
			{
				return;
			}
			graph.playing = false;
			foreach (PlayableNode node in graph.nodes.ToArray())
			{
				node.behaviour?.OnGraphStop(new Playable(node));
			}
		}

		// Advances the roots by deltaTime (times their speed) and evaluates the graph once.
		public void Evaluate(float deltaTime = 0f)
		{
			PlayableGraphData graph = Data;
			foreach (PlayableNode root in graph.roots.ToArray())
			{
				root.time += deltaTime * root.speed;
				if (root.behaviour is IDirectedEvaluator evaluator)
				{
					evaluator.Evaluate(root, graph.resolver as PlayableDirector);
				}
				else
				{
					PlayableEvaluator.Evaluate(root, deltaTime, 1f, null);
				}
			}
		}

		public void Destroy()
		{
			if (!IsValid())
			{
				return;
			}
			Stop();
			foreach (PlayableNode node in data.nodes.ToArray())
			{
				data.DestroyNode(node);
			}
			data.destroyed = true;
		}
	}

	internal static class PlayableEvaluator
	{
		public static FrameData Frame(float weight)
		{
			return new FrameData
			{
				weight = weight,
				effectiveWeight = weight,
				evaluationType = FrameData.EvaluationType.Playback
			};
		}

		// A plain graph: each playing node prepares, then its inputs process, then it processes.
		public static void Evaluate(PlayableNode node, float deltaTime, float weight, object playerData)
		{
			if (node == null || node.destroyed || node.state != PlayState.Playing)
			{
				return;
			}
			FrameData info = Frame(weight);
			node.behaviour?.PrepareFrame(new Playable(node), info);
			for (int i = 0; i < node.inputs.Count; i++)
			{
				PlayableNode input = node.inputs[i];
				if (input != null && input != node)
				{
					input.time += deltaTime * input.speed;
					Evaluate(input, deltaTime, weight * node.weights[i], playerData);
				}
			}
			node.behaviour?.ProcessFrame(new Playable(node), info, playerData);
		}
	}

	public interface IPlayableAsset
	{
		double duration { get; }
		Playable CreatePlayable(PlayableGraph graph, GameObject owner);
	}

	public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
	{
		public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

		public virtual double duration => double.PositiveInfinity;
	}
}

namespace UnityEngine
{
	public struct PropertyName : IEquatable<PropertyName>
	{
		internal readonly string value;

		public static bool IsNullOrEmpty(PropertyName prop) => string.IsNullOrEmpty(prop.value);
		public bool Equals(PropertyName other) => (value ?? string.Empty) == (other.value ?? string.Empty);
		public override bool Equals(object obj) => obj is PropertyName other && Equals(other);
		public override int GetHashCode() => (value ?? string.Empty).GetHashCode();
		public override string ToString() => value ?? string.Empty;
	}

	public interface IExposedPropertyTable
	{
		Object GetReferenceValue(PropertyName id, out bool idValid);
	}

	[Serializable]
	public struct ExposedReference<T> where T : Object
	{
		public PropertyName exposedName;
		public Object defaultValue;

		// The table's object for the name, else the default value.
		public T Resolve(IExposedPropertyTable resolver)
		{
			if (resolver != null && !PropertyName.IsNullOrEmpty(exposedName))
			{
				Object value = resolver.GetReferenceValue(exposedName, out bool valid);
				if (valid)
				{
					return value as T;
				}
			}
			return defaultValue as T;
		}
	}
}
