// Stand-in for Unity's ParticleSystem (UnityEngine): modules keep what is set; particles are emitted, age with Time.time and die.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public enum ParticleSystemShapeType
	{
		Cone = 4,
		Box = 5
	}

	public enum ParticleSystemCustomData
	{
		Custom1 = 0
	}

	public enum ParticleSystemCurveMode
	{
		Constant = 0,
		TwoConstants = 3
	}

	public class ParticleSystem : Component
	{
		[Serializable]
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin;
			public float constantMax;

			public MinMaxCurve(float constant)
			{
				mode = ParticleSystemCurveMode.Constant;
				constantMin = constant;
				constantMax = constant;
			}

			public MinMaxCurve(float min, float max)
			{
				mode = ParticleSystemCurveMode.TwoConstants;
				constantMin = min;
				constantMax = max;
			}

			public float constant
			{
				get => constantMax;
				set
				{
					constantMin = value;
					constantMax = value;
				}
			}

			public float Evaluate(float t) => mode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(constantMin, constantMax, t) : constantMax;

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		[Serializable]
		public struct MinMaxGradient
		{
			public Color color;

			public MinMaxGradient(Color color)
			{
				this.color = color;
			}

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}

		public struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public Color32 startColor;
			public float remainingLifetime;
			internal Vector4 custom1;
			internal Vector4 custom2;
		}

		public struct EmitParams
		{
			private Vector3? m_Position;

			public Vector3 position { get => m_Position ?? Vector3.zero; set => m_Position = value; }

			internal Particle Apply(Particle p)
			{
				if (m_Position.HasValue)
				{
					p.position = m_Position.Value;
				}
				return p;
			}
		}

		public struct MainModule
		{
			private readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) => this.system = system;

			public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
			public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
			public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) => this.system = system;

			public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
			public MinMaxCurve rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }
			public float rateOverTimeMultiplier { get => system.rateOverTime.constant; set => system.rateOverTime.constant = value; }
			public float rateOverDistanceMultiplier { get => system.rateOverDistance.constant; set => system.rateOverDistance.constant = value; }
		}

		public struct ShapeModule
		{
			private readonly ParticleSystem system;
			internal ShapeModule(ParticleSystem system) => this.system = system;

			public bool enabled { get => system.shapeEnabled; set => system.shapeEnabled = value; }
			public ParticleSystemShapeType shapeType { get => system.shapeType; set => system.shapeType = value; }
			public Vector3 position { get => system.shapePosition; set => system.shapePosition = value; }
			public Vector3 scale { get => system.shapeScale; set => system.shapeScale = value; }
			public float radiusThickness { get => system.shapeRadiusThickness; set => system.shapeRadiusThickness = value; }
		}

		public struct VelocityOverLifetimeModule
		{
			private readonly ParticleSystem system;
			internal VelocityOverLifetimeModule(ParticleSystem system) => this.system = system;

			public MinMaxCurve x { get => system.velocityX; set => system.velocityX = value; }
		}

		[SerializeField] private int maxParticles = 1000;
		[SerializeField] private MinMaxGradient startColor = new MinMaxGradient(Color.white);
		[SerializeField] private MinMaxCurve startLifetime = new MinMaxCurve(5f);
		[SerializeField] private MinMaxCurve startSpeed = new MinMaxCurve(5f);
		[SerializeField] private float duration = 5f;
		[SerializeField] private bool loop = true;
		[SerializeField] private bool playOnAwake = true;
		[SerializeField] private float simulationSpeed = 1f;
		[SerializeField] private bool emissionEnabled = true;
		[SerializeField] private MinMaxCurve rateOverTime = new MinMaxCurve(10f);
		[SerializeField] private MinMaxCurve rateOverDistance = new MinMaxCurve(0f);
		[SerializeField] private bool shapeEnabled = true;
		[SerializeField] private ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
		[SerializeField] private Vector3 shapePosition;
		[SerializeField] private Vector3 shapeScale = Vector3.one;
		[SerializeField] private float shapeRadiusThickness = 1f;
		[SerializeField] private MinMaxCurve velocityX;

		[NonSerialized] private List<Particle> alive = new List<Particle>();
		[NonSerialized] private bool? playing;
		[NonSerialized] private bool emitting = true;
		[NonSerialized] private float lastTime = -1f;
		[NonSerialized] private float playTime;
		[NonSerialized] private float emitCarry;

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);
		public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

		public bool isPlaying
		{
			get
			{
				Simulate();
				return playing ?? playOnAwake;
			}
		}

		public void Play(bool withChildren = true)
		{
			Simulate();
			if (playing != true)
			{
				playTime = 0f;
			}
			playing = true;
			emitting = true;
			if (withChildren)
			{
				ForChildren(s => s.Play(false));
			}
		}

		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			Simulate();
			playing = false;
			emitting = false;
			if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
			{
				alive.Clear();
			}
			if (withChildren)
			{
				ForChildren(s => s.Stop(false, stopBehavior));
			}
		}

		public void Clear(bool withChildren = true)
		{
			Simulate();
			alive.Clear();
			if (withChildren)
			{
				ForChildren(s => s.Clear(false));
			}
		}

		public void Emit(int count)
		{
			Simulate();
			for (int i = 0; i < count; i++)
			{
				Add(NewParticle());
			}
		}

		public void Emit(EmitParams emitParams, int count)
		{
			Simulate();
			for (int i = 0; i < count; i++)
			{
				Add(emitParams.Apply(NewParticle()));
			}
		}

		public int GetParticles(Particle[] particles) => GetParticles(particles, particles.Length);

		public int GetParticles(Particle[] particles, int size)
		{
			Simulate();
			int count = Math.Min(Math.Min(size, particles.Length), alive.Count);
			alive.CopyTo(0, particles, 0, count);
			return count;
		}

		public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length);

		public void SetParticles(Particle[] particles, int size)
		{
			Simulate();
			alive.Clear();
			for (int i = 0; i < Math.Min(size, particles.Length) && alive.Count < maxParticles; i++)
			{
				if (particles[i].remainingLifetime > 0f)
				{
					alive.Add(particles[i]);
				}
			}
		}

		public int GetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex)
		{
			Simulate();
			customData.Clear();
			foreach (Particle p in alive)
			{
				customData.Add(streamIndex == ParticleSystemCustomData.Custom1 ? p.custom1 : p.custom2);
			}
			return customData.Count;
		}

		public void SetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex)
		{
			Simulate();
			for (int i = 0; i < alive.Count && i < customData.Count; i++)
			{
				Particle p = alive[i];
				if (streamIndex == ParticleSystemCustomData.Custom1)
				{
					p.custom1 = customData[i];
				}
				else
				{
					p.custom2 = customData[i];
				}
				alive[i] = p;
			}
		}

		/// <summary>
		/// Each new particle starts at the shape's position and moves along the object's forward
		/// axis. In this stub the shape type, scale and radius thickness, and the velocity over
		/// lifetime, are kept but never change the particle. Unity instead spreads particles over
		/// the shape and applies those modules.
		/// </summary>
		private Particle NewParticle()
		{
			float life = startLifetime.Evaluate(Random.value);
			Color c = startColor.color;
			return new Particle
			{
				position = transform.TransformPoint(shapePosition),
				velocity = transform.forward * startSpeed.Evaluate(Random.value),
				startColor = c,
				remainingLifetime = life
			};
		}

		private void Add(Particle particle)
		{
			if (alive.Count < maxParticles)
			{
				alive.Add(particle);
			}
		}

		private void ForChildren(Action<ParticleSystem> action)
		{
			foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
			{
				if (child != this)
				{
					action(child);
				}
			}
		}

		// Ages the particles by the time passed since the last look, and emits while playing.
		private void Simulate()
		{
			float now = Time.time;
			// Time passes only when a public member runs: the stub measures the Time.time gap
			// since the previous call, and the first call counts as zero. Unity steps the system
			// every frame whether or not it is asked.
			float dt = lastTime < 0f ? 0f : (now - lastTime) * simulationSpeed;
			lastTime = now;
			if (dt <= 0f)
			{
				return;
			}
			for (int i = alive.Count - 1; i >= 0; i--)
			{
				Particle p = alive[i];
				p.remainingLifetime -= dt;
				if (p.remainingLifetime <= 0f)
				{
					alive.RemoveAt(i);
					continue;
				}
				p.position += p.velocity * dt;
				alive[i] = p;
			}
			if (playing ?? playOnAwake)
			{
				playTime += dt;
				if (emitting && emissionEnabled)
				{
					// The rate is read from rateOverTime.constant, which is the larger of two
					// constants, so a rate set as two constants always emits at its maximum here.
					// Rate over distance never emits anything in this stub, unlike Unity.
					emitCarry += rateOverTime.constant * dt;
					while (emitCarry >= 1f)
					{
						emitCarry -= 1f;
						Add(NewParticle());
					}
				}
				if (!loop && playTime >= duration)
				{
					emitting = false;
					if (alive.Count == 0)
					{
						playing = false;
					}
				}
			}
		}
	}
}
