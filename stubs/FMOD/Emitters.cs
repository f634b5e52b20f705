// Stand-in for FMODUnity's emitter, listener and parameter trigger components (FMOD for Unity): they keep their event instance and parameters; nothing is heard.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
	/// <summary>
	/// Only five of FMOD for Unity's emitter events; its trigger, collision and mouse events are
	/// not in this stub.
	/// </summary>
	public enum EmitterGameEvent
	{
		None,
		ObjectStart,
		ObjectDestroy,
		ObjectEnable,
		ObjectDisable
	}

	[Serializable]
	public class ParamRef
	{
		public string Name;
		public float Value;
	}

	[Serializable]
	public class EmitterRef
	{
		public StudioEventEmitter Target;
		public ParamRef[] Params = new ParamRef[0];
	}

	public class StudioEventEmitter : MonoBehaviour
	{
		public EventReference EventReference;
		public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
		public EmitterGameEvent StopEvent = EmitterGameEvent.None;
		public bool AllowFadeout = true;
		public bool TriggerOnce;
		public bool Preload;
		public ParamRef[] Params = new ParamRef[0];

		private EventInstance instance;
		private bool hasTriggered;

		public EventInstance EventInstance => instance;

		private void Start()
		{
			if (Preload && !EventReference.IsNull)
			{
				RuntimeManager.GetEventDescription(EventReference).loadSampleData();
			}
			HandleGameEvent(EmitterGameEvent.ObjectStart);
		}

		private void OnEnable()
		{
			HandleGameEvent(EmitterGameEvent.ObjectEnable);
		}

		private void OnDisable()
		{
			HandleGameEvent(EmitterGameEvent.ObjectDisable);
		}

		private void OnDestroy()
		{
			HandleGameEvent(EmitterGameEvent.ObjectDestroy);
			if (instance.isValid())
			{
				instance.release();
			}
		}

		private void HandleGameEvent(EmitterGameEvent gameEvent)
		{
			if (PlayEvent == gameEvent)
			{
				Play();
			}
			if (StopEvent == gameEvent)
			{
				Stop();
			}
		}

		public void Play()
		{
			if (TriggerOnce && hasTriggered)
			{
				return;
			}
			if (EventReference.IsNull)
			{
				return;
			}
			if (!instance.isValid())
			{
				instance = RuntimeManager.CreateInstance(EventReference);
				foreach (ParamRef param in Params)
				{
					instance.setParameterByName(param.Name, param.Value);
				}
			}
			// The position is set once for each Play and does not follow the transform afterwards,
			// whereas FMOD for Unity keeps a 3D event attached to its object.
			instance.set3DAttributes(transform.To3DAttributes());
			instance.start();
			hasTriggered = true;
		}

		public void Stop()
		{
			if (!instance.isValid())
			{
				return;
			}
			instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
			instance.release();
			instance.clearHandle();
		}

		public bool IsPlaying()
		{
			return instance.isValid() && instance.getPlaybackState(out PLAYBACK_STATE state) == FMOD.RESULT.OK && state != PLAYBACK_STATE.STOPPED;
		}

		public void SetParameter(string name, float value, bool ignoreSeekSpeed = false)
		{
			ParamRef param = Array.Find(Params, p => p.Name == name);
			if (param == null)
			{
				param = new ParamRef { Name = name };
				List<ParamRef> list = new List<ParamRef>(Params) { param };
				Params = list.ToArray();
			}
			param.Value = value;
			if (instance.isValid())
			{
				instance.setParameterByName(name, value, ignoreSeekSpeed);
			}
		}
	}

	/// <summary>
	/// Empty here, whereas FMOD for Unity's listener sets the listener's 3D attributes from its
	/// object every frame.
	/// </summary>
	public class StudioListener : MonoBehaviour
	{
	}

	/// <summary>Sets its parameters on the target emitters when its trigger event happens (or when asked).</summary>
	public class StudioParameterTrigger : MonoBehaviour
	{
		public EmitterRef[] Emitters = new EmitterRef[0];
		public EmitterGameEvent TriggerEvent = EmitterGameEvent.None;

		private void Start()
		{
			if (TriggerEvent == EmitterGameEvent.ObjectStart) TriggerParameters();
		}

		private void OnEnable()
		{
			if (TriggerEvent == EmitterGameEvent.ObjectEnable) TriggerParameters();
		}

		private void OnDisable()
		{
			if (TriggerEvent == EmitterGameEvent.ObjectDisable) TriggerParameters();
		}

		private void OnDestroy()
		{
			if (TriggerEvent == EmitterGameEvent.ObjectDestroy) TriggerParameters();
		}

		public void TriggerParameters()
		{
			foreach (EmitterRef emitter in Emitters)
			{
				if (emitter?.Target == null) continue;
				foreach (ParamRef param in emitter.Params)
				{
					emitter.Target.SetParameter(param.Name, param.Value);
				}
			}
		}
	}
}
