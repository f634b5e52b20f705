// Stand-in for Unity's Animator and its controller (UnityEngine): parameters kept, the state last played kept and timed, state behaviours called.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}

	[Serializable]
	public class AnimatorControllerParameter
	{
		public string name = string.Empty;
		public AnimatorControllerParameterType type = AnimatorControllerParameterType.Float;
		public float defaultFloat;
		public int defaultInt;
		public bool defaultBool;

		public int nameHash => Animator.StringToHash(name);
	}

	// The controller asset: its parameters and its states (the first is the default state).
	public class RuntimeAnimatorController : Object
	{
		[Serializable]
		public class State
		{
			public string name = string.Empty;
			public float length = 1f;
			public bool loop;
			public float speed = 1f;
			public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
		}

		public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
		public List<State> states = new List<State>();

		internal State FindState(int hash)
		{
			foreach (State state in states)
			{
				if (Animator.StringToHash(state.name) == hash || Animator.StringToHash("Base Layer." + state.name) == hash)
				{
					return state;
				}
			}
			return null;
		}
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}

	public struct AnimatorStateInfo
	{
		internal int m_Hash;
		internal int m_FullHash;
		internal float m_Time;
		internal float m_Length;
		internal float m_Speed;
		internal bool m_Loop;

		public int shortNameHash => m_Hash;
		public float length => m_Length;
	}

	public class Animator : Behaviour
	{
		private RuntimeAnimatorController controller;
		private readonly Dictionary<int, object> values = new Dictionary<int, object>();
		private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		[NonSerialized] private RuntimeAnimatorController.State state;
		[NonSerialized] private int stateHash;
		[NonSerialized] private string stateName = string.Empty;
		[NonSerialized] private float stateTime;
		[NonSerialized] private bool entered;

		public float speed = 1f;
		public bool keepAnimatorStateOnDisable;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get => controller;
			set
			{
				if (!ReferenceEquals(controller, value))
				{
					controller = value;
					Rebind();
				}
			}
		}

		public AnimatorControllerParameter[] parameters => controller != null ? controller.parameters.ToArray() : Array.Empty<AnimatorControllerParameter>();

		// Unity's hash of a name: the CRC-32 of its characters.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (char ch in name ?? string.Empty)
			{
				crc ^= (byte)ch;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			return (int)(crc ^ 0xFFFFFFFF);
		}

		public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
		public void SetFloat(int id, float value) => values[id] = value;
		public float GetFloat(string name) => GetFloat(StringToHash(name));
		public float GetFloat(int id) => Convert.ToSingle(Value(id, 0f));

		public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
		public void SetInteger(int id, int value) => values[id] = value;
		public int GetInteger(string name) => GetInteger(StringToHash(name));
		public int GetInteger(int id) => Convert.ToInt32(Value(id, 0));

		public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
		public void SetBool(int id, bool value) => values[id] = value;
		public bool GetBool(string name) => GetBool(StringToHash(name));
		public bool GetBool(int id) => Value(id, false) is bool b && b;

		// The value set, else the controller's default for that parameter.
		private object Value(int id, object fallback)
		{
			if (values.TryGetValue(id, out object v))
			{
				return v;
			}
			if (controller != null)
			{
				foreach (AnimatorControllerParameter p in controller.parameters)
				{
					if (p.nameHash == id)
					{
						return p.type == AnimatorControllerParameterType.Float ? p.defaultFloat : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : (object)(p.type == AnimatorControllerParameterType.Bool && p.defaultBool);
					}
				}
			}
			return fallback;
		}

		/// <summary>
		/// With no transitions here to consume it, a trigger stays true until ResetTrigger or
		/// Rebind. In Unity a trigger is cleared once a transition uses it.
		/// </summary>
		public void SetTrigger(string name) => SetTrigger(StringToHash(name));
		public void SetTrigger(int id) => values[id] = true;
		public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
		public void ResetTrigger(int id) => values[id] = false;

		/// <summary>
		/// Weights are stored but never read, so no layer blending happens in this stub.
		/// </summary>
		public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

		/// <summary>
		/// The layer argument is ignored, and the state is entered, with OnStateEnter run, at once.
		/// Unity changes state on the next Animator update and warns when the state is not found,
		/// which this stub does not.
		/// </summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			EnterState(StringToHash(stateName), stateName, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			EnterState(stateNameHash, null, normalizedTime);
		}

		/// <summary>
		/// layerIndex is ignored: every layer reports the one state this stub tracks.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo
			{
				m_Hash = stateHash,
				m_FullHash = StringToHash("Base Layer." + (state != null ? state.name : stateName)),
				m_Time = stateTime,
				m_Length = state != null ? state.length : 1f,
				m_Speed = state != null ? state.speed : 1f,
				m_Loop = state != null && state.loop
			};
		}

		// Parameters back to the controller's defaults and the default state entered again.
		public void Rebind()
		{
			ExitState();
			values.Clear();
			if (controller != null)
			{
				foreach (AnimatorControllerParameter p in controller.parameters)
				{
					switch (p.type)
					{
						case AnimatorControllerParameterType.Float:
							values[p.nameHash] = p.defaultFloat;
							break;
						case AnimatorControllerParameterType.Int:
							values[p.nameHash] = p.defaultInt;
							break;
						default:
							values[p.nameHash] = p.type == AnimatorControllerParameterType.Bool && p.defaultBool;
							break;
					}
				}
			}
			state = null;
			stateHash = 0;
			stateName = string.Empty;
			stateTime = 0f;
			entered = false;
		}

		// The host loop's frame: the animator runs on game time.
		private void Update()
		{
			Update(Time.deltaTime);
		}

		// Advances the current state by deltaTime (times speed), entering the default state first.
		public void Update(float deltaTime)
		{
			if (controller == null)
			{
				return;
			}
			if (!entered)
			{
				if (controller.states.Count == 0)
				{
					return;
				}
				EnterState(StringToHash(controller.states[0].name), controller.states[0].name, 0f);
			}
			float length = state != null && state.length > 0f ? state.length : 1f;
			float stateSpeed = state != null ? state.speed : 1f;
			stateTime += deltaTime * speed * stateSpeed / length;
			if (state != null)
			{
				AnimatorStateInfo info = GetCurrentAnimatorStateInfo(0);
				foreach (StateMachineBehaviour behaviour in state.behaviours.ToArray())
				{
					if (behaviour != null)
					{
						behaviour.OnStateUpdate(this, info, 0);
					}
				}
			}
		}

		private void EnterState(int hash, string name, float normalizedTime)
		{
			ExitState();
			state = controller != null ? controller.FindState(hash) : null;
			stateHash = hash;
			stateName = state != null ? state.name : name ?? string.Empty;
			stateTime = float.IsInfinity(normalizedTime) ? 0f : normalizedTime;
			entered = true;
			if (state != null)
			{
				AnimatorStateInfo info = GetCurrentAnimatorStateInfo(0);
				foreach (StateMachineBehaviour behaviour in state.behaviours.ToArray())
				{
					if (behaviour != null)
					{
						behaviour.OnStateEnter(this, info, 0);
					}
				}
			}
		}

		private void ExitState()
		{
			if (state == null)
			{
				return;
			}
			AnimatorStateInfo info = GetCurrentAnimatorStateInfo(0);
			RuntimeAnimatorController.State old = state;
			state = null;
			foreach (StateMachineBehaviour behaviour in old.behaviours.ToArray())
			{
				if (behaviour != null)
				{
					behaviour.OnStateExit(this, info, 0);
				}
			}
		}
	}
}
