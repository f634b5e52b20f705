// Stand-in for Cinemachine (Cinemachine): virtual cameras keep their settings; the brain follows the highest-priority live camera through its extensions.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
	public interface ICinemachineCamera
	{
	}

	[System.Serializable]
	public struct LensSettings
	{
		public float FieldOfView;
		public float OrthographicSize;
		public float NearClipPlane;
		public float FarClipPlane;

		public static LensSettings Default => new LensSettings { FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
	}

	public struct CameraState
	{
		public LensSettings Lens;
		public Vector3 ReferenceUp;
		public Vector3 RawPosition;
		public Quaternion RawOrientation;
		public Vector3 PositionCorrection;
		public Quaternion OrientationCorrection;

		public Vector3 CorrectedPosition => RawPosition + PositionCorrection;
		public Quaternion CorrectedOrientation => RawOrientation * OrientationCorrection;
		public Vector3 FinalPosition => CorrectedPosition;
		public Quaternion FinalOrientation => CorrectedOrientation;

		public static CameraState Default => new CameraState
		{
			Lens = LensSettings.Default,
			ReferenceUp = Vector3.up,
			RawOrientation = Quaternion.identity,
			OrientationCorrection = Quaternion.identity
		};
	}

	public static class CinemachineCore
	{
		public enum Stage
		{
			Body = 0,
			Aim = 1,
			Noise = 2,
			Finalize = 3
		}

		internal static readonly List<CinemachineVirtualCameraBase> ActiveCameras = new List<CinemachineVirtualCameraBase>();

		// The highest priority wins; among equals, the one made live last.
		public static CinemachineVirtualCameraBase GetTopCamera()
		{
			CinemachineVirtualCameraBase best = null;
			foreach (CinemachineVirtualCameraBase vcam in ActiveCameras)
			{
				if (vcam != null && (best == null || vcam.Priority >= best.Priority))
				{
					best = vcam;
				}
			}
			return best;
		}
	}

	public class CinemachineBlend
	{
		public float TimeInBlend;
		public float Duration;

		public float BlendWeight => Duration <= 0f ? 1f : Mathf.Clamp01(TimeInBlend / Duration);
	}

	public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
	{
		[SerializeField] private int m_Priority = 10;
		private readonly List<CinemachineExtension> extensions = new List<CinemachineExtension>();

		public int Priority
		{
			get => m_Priority;
			set => m_Priority = value;
		}

		/// <summary>
		/// The state is just this object's own position and rotation with the default lens. This
		/// stub runs no Body, Aim or Noise components, so a CinemachineComposer's screen position
		/// moves nothing, unlike Cinemachine, whose pipeline computes the state from those
		/// components.
		/// </summary>
		public virtual CameraState State
		{
			get
			{
				CameraState state = CameraState.Default;
				state.RawPosition = transform.position;
				state.RawOrientation = transform.rotation;
				return state;
			}
		}

		protected virtual void OnEnable()
		{
			CinemachineCore.ActiveCameras.Remove(this);
			CinemachineCore.ActiveCameras.Add(this);
		}

		protected virtual void OnDisable()
		{
			CinemachineCore.ActiveCameras.Remove(this);
		}

		public virtual void AddExtension(CinemachineExtension extension)
		{
			if (extension != null && !extensions.Contains(extension))
			{
				extensions.Add(extension);
			}
		}

		public virtual void RemoveExtension(CinemachineExtension extension)
		{
			extensions.Remove(extension);
		}

		internal void InvokeExtensions(CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
		{
			foreach (CinemachineExtension extension in extensions.ToArray())
			{
				if (extension != null && extension.enabled)
				{
					extension.InvokePostPipelineStageCallback(this, stage, ref state, deltaTime);
				}
			}
		}
	}

	public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
	{
		public LensSettings m_Lens = LensSettings.Default;

		public override CameraState State
		{
			get
			{
				CameraState state = base.State;
				state.Lens = m_Lens;
				return state;
			}
		}

		public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
		{
			return GetComponentInChildren<T>(true);
		}
	}

	public abstract class CinemachineComponentBase : MonoBehaviour
	{
	}

	public class CinemachineComposer : CinemachineComponentBase
	{
		public float m_ScreenX = 0.5f;
		public float m_ScreenY = 0.5f;
	}

	// Connects itself to the virtual camera on its object.
	public abstract class CinemachineExtension : MonoBehaviour
	{
		public CinemachineVirtualCameraBase VirtualCamera => GetComponent<CinemachineVirtualCameraBase>();

		protected virtual void Awake()
		{
			CinemachineVirtualCameraBase vcam = VirtualCamera;
			if (vcam != null)
			{
				vcam.AddExtension(this);
			}
		}

		protected virtual void OnDestroy()
		{
			CinemachineVirtualCameraBase vcam = VirtualCamera;
			if (vcam != null)
			{
				vcam.RemoveExtension(this);
			}
		}

		public virtual void InvokePostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
		{
			PostPipelineStageCallback(vcam, stage, ref state, deltaTime);
		}

		protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
	}

	// Each late frame the brain's camera takes the live virtual camera's state.
	public class CinemachineBrain : MonoBehaviour
	{
		public bool m_IgnoreTimeScale;
		/// <summary>
		/// Always null: this stub cuts straight to the top camera and never blends, unlike
		/// Cinemachine, whose brain can blend from one live camera to the next.
		/// </summary>
		public CinemachineBlend ActiveBlend => null;
		public Camera OutputCamera => GetComponent<Camera>();

		// Cuts only: the live camera is the top one, with no blend.
		public ICinemachineCamera ActiveVirtualCamera => CinemachineCore.GetTopCamera();

		private void LateUpdate()
		{
			ManualUpdate();
		}

		public void ManualUpdate()
		{
			CinemachineVirtualCameraBase vcam = CinemachineCore.GetTopCamera();
			if (vcam == null)
			{
				return;
			}
			float dt = m_IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
			CameraState state = vcam.State;
			vcam.InvokeExtensions(CinemachineCore.Stage.Body, ref state, dt);
			vcam.InvokeExtensions(CinemachineCore.Stage.Aim, ref state, dt);
			vcam.InvokeExtensions(CinemachineCore.Stage.Noise, ref state, dt);
			vcam.InvokeExtensions(CinemachineCore.Stage.Finalize, ref state, dt);
			transform.SetPositionAndRotation(state.FinalPosition, state.FinalOrientation);
			Camera camera = OutputCamera;
			if (camera != null)
			{
				// The lens's OrthographicSize is never copied to the output camera here, unlike
				// Cinemachine, whose brain also applies the orthographic size.
				camera.fieldOfView = state.Lens.FieldOfView;
				camera.nearClipPlane = state.Lens.NearClipPlane;
				camera.farClipPlane = state.Lens.FarClipPlane;
			}
		}
	}
}
