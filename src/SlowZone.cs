using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// A region that caps the player's walk and sprint speeds and can prevent jumping, sprinting or
	/// crouching while inside. Without custom speeds the config's slow speeds are used.
	/// </summary>
	[AddComponentMenu("ENA/ Regions/Slow Zone")]
	public class SlowZone : PlayerRegion
	{
		[Header("Speed")]
		[SerializeField, Tooltip("When false this zone doesn't change the player's speed, only the prevention values apply.")]
		private bool applySpeedValues = true;
		[SerializeField, Tooltip("When true the speeds below are used instead of the config's slow speeds.")]
		private bool useCustomSpeeds;
		[SerializeField, Range(0, 25)]
		private float walkSpeed = 2.5f;
		[SerializeField, Range(0, 25)]
		private float sprintSpeed = 3.5f;

		[Header("Prevention")]
		[SerializeField]
		private bool preventJump;
		[SerializeField]
		private bool preventSprint;
		[SerializeField]
		private bool preventCrouch;

		public bool PreventJumpAction => preventJump;
		public bool PreventSprintAction => preventSprint;
		public bool PreventCrouchAction => preventCrouch;

		public float GetWalkSpeed(PlayerConfig config)
		{
			if (!applySpeedValues)
			{
				return config.WalkSpeed;
			}

			return useCustomSpeeds ? walkSpeed : config.SlowSpeed;
		}

		public float GetSprintSpeed(PlayerConfig config)
		{
			if (!applySpeedValues)
			{
				return config.SprintSpeed;
			}

			return useCustomSpeeds ? sprintSpeed : config.SlowSprintSpeed;
		}

		/// <summary>
		/// Uses these speeds from now on, in place of the config's slow speeds.
		/// </summary>
		public void SetSpeedValues(float walk, float sprint)
		{
			applySpeedValues = true;
			useCustomSpeeds = true;
			walkSpeed = Mathf.Max(walk, 0f);
			sprintSpeed = Mathf.Max(sprint, 0f);
		}

		/// <summary>
		/// The zone stops changing the player's speed; its prevention values still apply.
		/// </summary>
		public void RemoveSlowZoneSpeedValues()
		{
			applySpeedValues = false;
			useCustomSpeeds = false;
		}

		public void SetPreventionValues(bool jump, bool sprint, bool crouch)
		{
			preventJump = jump;
			preventSprint = sprint;
			preventCrouch = crouch;
		}

		protected override void EnterRegion(IRegionUnit unit)
		{
			unit.OnRegionEnter(this, RegionType.SlowZone);
		}

		protected override void LeaveRegion(IRegionUnit unit)
		{
			unit.OnRegionExit(this, RegionType.SlowZone);
		}
	}
}
