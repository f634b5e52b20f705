// Stand-in for the render pipeline's volumes and post effects (UnityEngine.Rendering, .Universal): profiles and parameters that keep what is set.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public abstract class VolumeParameter
	{
		public bool overrideState;
	}

	[Serializable]
	public class VolumeParameter<T> : VolumeParameter
	{
		[SerializeField] protected T m_Value;

		public VolumeParameter()
		{
		}

		protected VolumeParameter(T value, bool overrideState)
		{
			m_Value = value;
			this.overrideState = overrideState;
		}

		public virtual T value
		{
			get => m_Value;
			set => m_Value = value;
		}
	}

	[Serializable]
	public class FloatParameter : VolumeParameter<float>
	{
		public FloatParameter(float value, bool overrideState = false) : base(value, overrideState)
		{
		}
	}

	[Serializable]
	public class ClampedFloatParameter : FloatParameter
	{
		public float min;
		public float max;

		public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
		{
			this.min = min;
			this.max = max;
		}

		public override float value
		{
			get => m_Value;
			set => m_Value = Mathf.Clamp(value, min, max);
		}
	}

	[Serializable]
	public class ColorParameter : VolumeParameter<Color>
	{
		public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState)
		{
		}
	}

	[Serializable]
	public class Vector4Parameter : VolumeParameter<Vector4>
	{
		public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState)
		{
		}
	}

	public class VolumeComponent : ScriptableObject
	{
		public bool active = true;
	}

	public class VolumeProfile : ScriptableObject
	{
		public List<VolumeComponent> components = new List<VolumeComponent>();

		/// <summary>
		/// In this stub the overrides argument is ignored, so parameters keep the overrideState
		/// they were built with; Unity's Add sets every parameter's override to it.
		/// </summary>
		public T Add<T>(bool overrides = false) where T : VolumeComponent
		{
			if (Has<T>())
			{
				throw new InvalidOperationException("Component already exists in the volume");
			}
			T component = CreateInstance<T>();
			components.Add(component);
			return component;
		}

		public bool Has<T>() where T : VolumeComponent => TryGet(out T _);

		public bool TryGet<T>(out T component) where T : VolumeComponent
		{
			foreach (VolumeComponent c in components)
			{
				if (c is T match)
				{
					component = match;
					return true;
				}
			}
			component = null;
			return false;
		}
	}

	public class Volume : MonoBehaviour
	{
		public bool isGlobal = true;
		public float weight = 1f;
		public float priority;
		public VolumeProfile sharedProfile;

		// Reading gives this volume its own copy of the shared profile, as Unity does.
		public VolumeProfile profile
		{
			// Returns sharedProfile itself, making one only when it is null, so edits through
			// profile reach the shared profile; Unity's getter instantiates a copy for this volume
			// instead.
			get
			{
				if (sharedProfile == null)
				{
					sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
				}
				return sharedProfile;
			}
			set => sharedProfile = value;
		}
	}
}

namespace UnityEngine.Rendering.Universal
{
	public class Vignette : VolumeComponent
	{
		public ColorParameter color = new ColorParameter(Color.black);
		public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
		public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
	}

	public class LiftGammaGain : VolumeComponent
	{
		public Vector4Parameter gamma = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
	}

	public enum CameraRenderType
	{
		Base = 0
	}

	public enum MsaaQuality
	{
		Disabled = 1,
		_2x = 2,
		_4x = 4,
		_8x = 8
	}

	public class UniversalAdditionalCameraData : MonoBehaviour
	{
		public CameraRenderType renderType = CameraRenderType.Base;
	}
}
