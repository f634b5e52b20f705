using System.Collections.Generic;
using Cinemachine;
using NaughtyAttributes;
using ObraNex.ENA4.Rendering;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// The player's view: the yaw of the body and the pitch of the camera, turned by player 0's look
	/// input at the sensitivity preferences or toward a look target. It also sets the first person
	/// camera's field of view and sums the screen shakes applied to the player.
	/// </summary>
	[RequireComponent(typeof(PlayerCore))]
	public class PlayerViewer : MonoBehaviour
	{
		private const float PitchLimit = 89f;

		[SerializeField, Required, Tooltip("The camera the player sees through in first person.")]
		private CinemachineVirtualCamera firstPersonCamera;
		[SerializeField, Tooltip("Optional. Turned on in place of the first person view while the player is transformed.")]
		private CinemachineVirtualCamera thirdPersonCamera;
		[SerializeField, Tooltip("The player's eye. When empty the player's view point is used.")]
		private Transform firstPersonPoint;

		[Header("Field of View")]
		[SerializeField, Range(0f, 30f), Tooltip("Degrees added to the field of view while sprinting, scaled by the sprint FOV preference.")]
		private float sprintFovIncrease = 10f;
		[SerializeField, Range(0f, 2f), Tooltip("The time the field of view takes to reach a new value.")]
		private float fovTiming = 0.2f;

		[Header("Dizziness")]
		[SerializeField, Range(0.01f, 5f), Tooltip("How many times a second the view sways at full dizziness.")]
		private float dizzyFrequency = 0.35f;

		private PlayerCore playerCore;
		private Player player;

		private Transform lookTarget;
		private float lookSmoothing;
		private float yawVelocity;
		private float pitchVelocity;

		private float fovOverride = -1f;
		private float fovTimingOverride = -1f;
		private float currentFov;
		private float fovVelocity;

		private readonly List<ScreenShakeInstance> screenShakes = new List<ScreenShakeInstance>();
		private readonly GlobalScreenShake.Values shakeValues = new GlobalScreenShake.Values();

		/// <summary>
		/// The yaw of the body in degrees, kept within 0 to 360.
		/// </summary>
		public float PlayerRotation { get; private set; }
		/// <summary>
		/// The pitch of the camera in degrees; positive looks down.
		/// </summary>
		public float CameraAngle { get; private set; }
		public Quaternion PlayerRotationQuat => Quaternion.Euler(0f, PlayerRotation, 0f);
		public Transform FirstPersonPoint => firstPersonPoint != null ? firstPersonPoint : playerCore.ViewPoint;
		public bool UseThirdPerson => thirdPersonCamera != null && playerCore.Transformation != null && playerCore.Transformation.Active;
		/// <summary>
		/// Narrows the field of view by the focus preference.
		/// </summary>
		public bool FocusMode { get; set; }
		/// <summary>
		/// How far, in degrees, the view sways.
		/// </summary>
		public float DizzyStrength { get; set; }
		public bool HasLookAtTarget => lookTarget != null;

		private static float BaseFieldOfView => Preferences.Current.player.fieldOfView.Value;

		private void Awake()
		{
			playerCore = GetComponent<PlayerCore>();
			player = ReInput.players.GetPlayer(0);
			PlayerRotation = Mathf.Repeat(transform.eulerAngles.y, 360f);
		}

		private void OnEnable()
		{
			GlobalScreenShake.AddSource(shakeValues);
		}

		private void OnDisable()
		{
			shakeValues.Reset();
			GlobalScreenShake.RemoveSource(shakeValues);
		}

		private void Start()
		{
			currentFov = BaseFieldOfView;
			if (firstPersonCamera != null)
			{
				CameraController.SetFirstPersonCameraOnInstance(firstPersonCamera);
			}
			ApplyRotation();
		}

		private void Update()
		{
			if (HasLookAtTarget)
			{
				TurnToLookTarget();
			}
			else
			{
				// A destroyed target is dropped.
				lookTarget = null;
				if (playerCore.ControlEnabled)
				{
					Vector2 look = player.GetPlayerLook();
					PlayerRotation = Mathf.Repeat(PlayerRotation + look.x, 360f);
					CameraAngle = Mathf.Clamp(CameraAngle - look.y, -PitchLimit, PitchLimit);
				}
			}

			ApplyRotation();
		}

		private void LateUpdate()
		{
			UpdateFieldOfView();
			UpdateScreenShake();

			if (thirdPersonCamera != null && thirdPersonCamera.gameObject.activeSelf != UseThirdPerson)
			{
				thirdPersonCamera.gameObject.SetActive(UseThirdPerson);
			}
		}

		private void TurnToLookTarget()
		{
			Vector3 direction = lookTarget.position - FirstPersonPoint.position;
			if (direction.sqrMagnitude < 0.0001f)
			{
				return;
			}

			RotationValue goal = RotationValue.GetRotationValueFromForward(direction);
			PlayerRotation = Mathf.Repeat(MathExtensions.SmoothDampAngle(PlayerRotation, goal.playerRotation, ref yawVelocity, lookSmoothing), 360f);
			CameraAngle = Mathf.Clamp(MathExtensions.SmoothDampAngle(CameraAngle, goal.cameraAngle, ref pitchVelocity, lookSmoothing), -PitchLimit, PitchLimit);
		}

		/// <summary>
		/// The body points turn with the yaw and the view point with yaw and pitch. Dizziness sways
		/// the view and the walking direction, but not the true horizontal point.
		/// </summary>
		private void ApplyRotation()
		{
			float phase = Time.time * dizzyFrequency * 2f * Mathf.PI;
			float dizzyYaw = DizzyStrength * Mathf.Sin(phase);
			float dizzyPitch = DizzyStrength * 0.5f * Mathf.Sin(phase * 1.3f);
			float dizzyRoll = DizzyStrength * Mathf.Sin(phase * 0.7f);

			playerCore.HorizontalPoint.rotation = Quaternion.Euler(0f, PlayerRotation + dizzyYaw, 0f);
			if (playerCore.TrueHorizontalPoint != null)
			{
				playerCore.TrueHorizontalPoint.rotation = PlayerRotationQuat;
			}
			playerCore.ViewPoint.rotation = Quaternion.Euler(CameraAngle + dizzyPitch, PlayerRotation + dizzyYaw, dizzyRoll);
		}

		/// <summary>
		/// The override, or the preferred field of view widened while sprinting; focus divides it by
		/// the focus preference.
		/// </summary>
		private void UpdateFieldOfView()
		{
			float target;
			if (fovOverride > 0f)
			{
				target = fovOverride;
			}
			else
			{
				target = BaseFieldOfView;
				PlayerMover mover = playerCore.Mover;
				if (mover != null && mover.Sprinting && mover.VelocityInputSpace.sqrMagnitude > 0.01f)
				{
					target += sprintFovIncrease * Preferences.Current.accessibility.sprintFOVScalar.Value;
				}
			}

			if (FocusMode)
			{
				target /= Mathf.Max(Preferences.Current.player.focusFovDenominator.Value, 1f);
			}

			float timing = fovTimingOverride >= 0f ? fovTimingOverride : fovTiming;
			currentFov = timing <= 0f ? target : MathExtensions.SmoothDamp(currentFov, target, ref fovVelocity, timing);
			if (firstPersonCamera != null)
			{
				firstPersonCamera.m_Lens.FieldOfView = currentFov;
			}
		}

		private void UpdateScreenShake()
		{
			screenShakes.RemoveAll(shake => shake.HasExpired);
			shakeValues.Reset();
			foreach (ScreenShakeInstance shake in screenShakes)
			{
				float falloff = shake.FalloffScalar;
				float progress = shake.Progress;
				shakeValues.position += shake.shakeParams.EvaluatePosition(progress) * falloff;
				shakeValues.angle += shake.shakeParams.EvaluateAngle(progress) * falloff;
			}
			GlobalScreenShake.Recalculate();
		}

		/// <summary>
		/// Turns the view to face the transform's forward.
		/// </summary>
		public void ImmediatelySetRotation(Transform target)
		{
			if (target == null)
			{
				return;
			}

			RotationValue rotation = RotationValue.GetRotationValueFromForward(target.forward);
			ImmediatelySetRotation(rotation.cameraAngle, rotation.playerRotation);
		}

		public void ImmediatelySetRotation(float cameraAngle, float playerRotation)
		{
			CameraAngle = Mathf.Clamp(cameraAngle, -PitchLimit, PitchLimit);
			PlayerRotation = Mathf.Repeat(playerRotation, 360f);
			yawVelocity = 0f;
			pitchVelocity = 0f;
			ApplyRotation();
		}

		/// <summary>
		/// Turns the view toward the target, over about the smoothing time, until it is cleared. Look
		/// input is ignored meanwhile.
		/// </summary>
		public void SetLookTarget(Transform target, float smoothing = 0.14f)
		{
			lookTarget = target;
			lookSmoothing = Mathf.Max(smoothing, 0f);
			yawVelocity = 0f;
			pitchVelocity = 0f;
		}

		public void ClearLookTarget()
		{
			lookTarget = null;
		}

		/// <summary>
		/// Clears the look target only if it is this one, so another's target is left in place.
		/// </summary>
		public void ClearLookTarget(Transform only)
		{
			if (only != null && lookTarget == only)
			{
				lookTarget = null;
			}
		}

		/// <summary>
		/// True when there is no look target or the view is within this many degrees of it.
		/// </summary>
		public bool GetAtLookAtTarget(float degrees)
		{
			if (!HasLookAtTarget)
			{
				return true;
			}

			Vector3 forward = Quaternion.Euler(CameraAngle, PlayerRotation, 0f) * Vector3.forward;
			return Vector3.Angle(forward, lookTarget.position - FirstPersonPoint.position) <= degrees;
		}

		/// <summary>
		/// Uses this field of view instead of the preferred one. Zero or less clears the override.
		/// </summary>
		public void SetFOVOverride(float fieldOfView)
		{
			fovOverride = fieldOfView;
		}

		public void ClearFOVOverride()
		{
			fovOverride = -1f;
		}

		/// <summary>
		/// Uses this time to reach a new field of view. Less than zero clears the override.
		/// </summary>
		public void SetFOVTimingOverride(float timing)
		{
			fovTimingOverride = timing;
		}

		public void ClearFOVTimingOverride()
		{
			fovTimingOverride = -1f;
		}

		public void ApplyScreenShake(ScreenShakeInstance instance)
		{
			if (instance != null)
			{
				screenShakes.Add(instance);
			}
		}

		/// <summary>
		/// Stops every shake playing these parameters.
		/// </summary>
		public void CancelScreenShake(ScreenShakeParams shakeParams)
		{
			screenShakes.RemoveAll(shake => shake.shakeParams == shakeParams);
		}
	}
}
