/*
 * Controls the lantern held in hand. The toggle action turns it on or off, and that state is saved
 * under a Generic save key, restored on enable and defaulting to on. Holding the throw action
 * charges a throw, and releasing it spawns the throwable prefab after a short delay. Pressing
 * throw while the lantern is out requests a recall. LanternProperties.Location picks the branch:
 * charging and toggling happen only while the lantern is in the Equipment location, recall only
 * otherwise. Each frame the fan blades spin and glow by the smoothed toggle state, and the
 * animator receives the current state. An FMOD global parameter is set on enable, on disable and
 * on each toggle.
 */
using System.Collections;
using FMOD.Studio;
using FMODUnity;
using ObraNex.ENA4.Rendering;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class LanternEquipment : MonoBehaviour
	{
		[Header("Equipment Usage")]
		[Min(0f)]
		[SerializeField]
		private float timeToCharge = 1.5f;

		[Tooltip("When charging at max strength for this amount of time, cancel the throw.")]
		[Min(0.5f)]
		[SerializeField]
		private float cancelTime = 3f;

		[Tooltip("The minimum amount of force applied to lantern. In practice when it has been charged for little amount of time then thrown.")]
		[SerializeField]
		private float throwMinStrength = 4f;

		[Tooltip("The maximum amount of force applied to lantern. In practice when it has been charged for the full charge time then thrown.")]
		[SerializeField]
		private float throwMaxStrength = 8f;
		
		[Header("Animation Settings")]
		[Min(0f)]
		[Tooltip("Time before lantern is actually released when thrown.")]
		[SerializeField]
		private float throwDelayTime = 0.15f;

		[Header("Component References")]
		[SerializeField]
		private GameObject lanternThrowable;

		[SerializeField]
		private GameObject fanBlades;

		[SerializeField]
		private MeshRenderer fanBladeRenderer;

		[SerializeField]
		private LayerMask throwLayerMask;
		
		private const string LanternEquipmentSaveKey = "lantern_equipment_toggled";
		private const float RecallDelay = .5f;

		private const int ToggleLanternActionId = 31;
		private const int ThrowLanternActionId = 32;

		private static readonly int AnimTriggerStartCharge = Animator.StringToHash("Lantern_StartCharge");
		private static readonly int AnimTriggerThrow = Animator.StringToHash("Lantern_Throw");
		private static readonly int AnimTriggerCancelCharge = Animator.StringToHash("Lantern_CancelCharge");
		private static readonly int AnimTriggerCaught = Animator.StringToHash("Lantern_Caught");
		
		private static readonly int AnimBoolInHand = Animator.StringToHash("Lantern_InHand");
		private static readonly int AnimBoolRecalling = Animator.StringToHash("Lantern_Recalling");
		private static readonly int AnimBoolIsCharging = Animator.StringToHash("Lantern_IsCharging");
		
		private static readonly int AnimFloatChargeTime = Animator.StringToHash("Lantern_ChargeTime");
		
		private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

		/// <summary>
		/// Static and shared by all instances. OnEnable restores it from the save, and toggling
		/// flips it.
		/// </summary>
		public static bool EquipmentToggled { get; private set; }
		
		private Rewired.Player player;
		private Material fanMaterial;
		private PlayerCore playerCore;
		private Animator animator;
		private InputGuide inputGuide;

		private float bladeRotateVelocity;
		private float bladeRotateAcceleration;
		private float bladeRotation;

		private bool isCharging;
		private float chargeStrength;
		private float chargeTime;

		private bool throwEnqueued;
		private float thrownTime;
		
		/// <summary>
		/// Measured from the start of charging: 1.5 + 3 means 4.5 seconds of holding cancels the
		/// throw.
		/// </summary>
		private float CancelTime => timeToCharge + cancelTime;
		
		private void Awake()
		{
			animator = GetComponent<Animator>();
			inputGuide = GetComponent<InputGuide>();

			// The animator keeps its state across disable; OnEnable then clears stale triggers
			// itself.
			animator.keepAnimatorStateOnDisable = true;
		}

		private void Start()
		{
			playerCore = transform.root.GetComponent<PlayerCore>();
			player = Rewired.ReInput.players.GetPlayer(0);
			
			// A private copy, so emission changes made here stay on this renderer.
			fanMaterial = new Material(fanBladeRenderer.material);
			fanBladeRenderer.material = fanMaterial;
		}

		private void OnEnable()
		{
			LanternProperties.LanternLocationUpdated += LanternEquipment_LanternLocationUpdated;

			// Entering will always restore the state
			EquipmentToggled = !SaveFile.CurrentSave.TryGetStruct(DataType.Generic, LanternEquipmentSaveKey, out bool lanternEquipmentToggled) || lanternEquipmentToggled;
			InputGuide.SetSaveKey("lantern_guide_is_on", EquipmentToggled);
			
			// CancelThrow runs before ResetAnimatorTriggers, so the cancel trigger it sets is
			// cleared right away and does not fire on entry.
			CancelThrow();
			LanternProperties.SetLocationActive(LanternLocationType.Equipment, true);

			ResetAnimatorTriggers();
			UpdateAnimatorValues();

			SetFmodParameter(EquipmentToggled);
		}

		private void OnDisable()
		{
			LanternProperties.LanternLocationUpdated -= LanternEquipment_LanternLocationUpdated;

			// Exiting will save the current state
			CancelThrow();
			LanternProperties.SetLocationActive(LanternLocationType.Equipment, false);
			// The toggle state is saved on exit, so the next OnEnable restores it.
			SaveFile.CurrentSave.SetStruct(DataType.Generic, LanternEquipmentSaveKey, EquipmentToggled, true);

			SetFmodParameter(false);
		}

		private void Update()
		{
			// Determine user inputs
			var toggleDown = player.GetButtonDown(ToggleLanternActionId);
			// Input is read once at the top so both location branches see the same frame's input.
			var switchUp = player.GetButtonUp(ThrowLanternActionId);
			var switchDown = player.GetButtonDown(ThrowLanternActionId);

			if (LanternProperties.Location == LanternLocationType.Equipment)
			{
				// Keeps the held lantern's recorded position on the player's view point each
				// frame.
				LanternProperties.SetLocationPosition(LanternLocationType.Equipment, PlayerCore.Instance.ViewPoint.position);

				// Handle charge logic
				UpdateCharge();

				// Handle input logic
				if (switchDown && playerCore.ControlEnabled && !throwEnqueued)
				{
					isCharging = true;
					InputGuide.SetSaveKey("lantern_guide_is_charging", true);
					InputGuide.SetSaveKey("lantern_guide_throw_charge", true);
					
					// The first frame seeds the charge with one frame's worth of time and
					// strength.
					chargeTime = Time.deltaTime;
					chargeStrength = Time.deltaTime / timeToCharge;
					
					// Trigger animation
					animator.SetTrigger(AnimTriggerStartCharge);
				}
				else if (isCharging && !throwEnqueued && (!playerCore.ControlEnabled || switchUp))
				{
					StartCoroutine(ThrowLantern());
				}
				
				if (toggleDown && playerCore.ControlEnabled)
				{
					EquipmentToggled = !EquipmentToggled;
					InputGuide.SetSaveKey("lantern_guide_is_on", EquipmentToggled);
					// Sets is_on to the new state and marks whichever toggle direction was used as
					// done.
					InputGuide.SetSaveKey(EquipmentToggled ? "lantern_guide_toggle_on" : "lantern_guide_toggle_off", true);
					// Also written on every toggle, not only on disable.
					SaveFile.CurrentSave.SetStruct(DataType.Generic, LanternEquipmentSaveKey, EquipmentToggled, false);

					SetFmodParameter(EquipmentToggled);
				}
			}
			else
			{
				// Counts time since the last spawn; ThrowLantern resets it to 0.
				thrownTime += Time.deltaTime;
				
				// The lantern can only be summoned when the lantern object is active
				var hasLantern = LanternProperties.GetLocationActive(LanternLocationType.Interactable);
				
				// Allow lantern summoning if:
				// * The throw action was pressed and the player is in control
				// * There is a lantern interactable available in the scene
				// * The player has waited some time after some action on the lantern interactable
				// * The lantern isn't already recalling
				if (switchDown && playerCore.ControlEnabled && hasLantern && thrownTime >= RecallDelay && LanternInteractable.Current.CurrentState == LanternInteractable.State.Thrown)
				{
					LanternInteractable.Current.SetState(LanternInteractable.State.Recalling);
					InputGuide.SetSaveKey("lantern_guide_recall", true);
				}
			}

			// Update fan blade logic
			bladeRotateVelocity = MathExtensions.SmoothDamp(bladeRotateVelocity, EquipmentToggled ? 1 : 0, ref bladeRotateAcceleration, .25f);
			// Rotation is kept in turns within [0,1). At full speed that is 2 turns a second, so
			// about 12 degrees per frame at 60 fps.
			bladeRotation = (bladeRotation + bladeRotateVelocity * 2 * Time.deltaTime) % 1;
			fanBlades.transform.localRotation = Quaternion.Euler(0, bladeRotation * 360, 0);

			// Update fan blade emission
			var fanColor = (Color)Color32.Lerp(Color.black, Color.white, bladeRotateVelocity);
			fanMaterial.SetColor(EmissionColor, (Color)Vector4.Scale(fanColor, new Vector4(1.5f, 1.5f, 1.5f, 1)));

			// Update animation state
			UpdateAnimatorValues();
		}

		private void UpdateCharge()
		{
			// Keeps running while a throw is queued, so charge still builds during the throw
			// delay.
			if (!isCharging && !throwEnqueued) return;

			chargeStrength = Mathf.MoveTowards(chargeStrength, 1f, Time.deltaTime / timeToCharge);
			chargeTime += Time.deltaTime;

			// Holding the charge for too long cancels the throw
			if (chargeTime >= CancelTime)
				CancelThrow();
		}

		private IEnumerator ThrowLantern()
		{
			// Externally update data
			isCharging = false;
			InputGuide.SetSaveKey("lantern_guide_is_charging", false);
			InputGuide.SetSaveKey("lantern_guide_throw_commit", true);
			inputGuide.RemoveContext();
			
			throwEnqueued = true;

			// Trigger throwing animation
			animator.SetTrigger(AnimTriggerThrow);

			// Wait some amount of time to mirror the throwing animation as it takes a small amount of time for the arm to lift up
			var timer = throwDelayTime;
			// Exits early if the component is disabled; OnDisable's CancelThrow also clears the
			// queued flag.
			while (timer > 0 && isActiveAndEnabled)
			{
				timer -= Time.deltaTime;
				yield return null;
			}

			// Check again if throw was enqueued, as it might be dequeued while we waited for throw delay
			if (throwEnqueued && isActiveAndEnabled)
			{
				// Display guide again but this is its own clear context, could stay visible briefly after
				inputGuide.AddContext();
				
				var playerMover = playerCore.Mover;
				var playerViewer = playerCore.Viewer;

				// Example: min 4, max 8 and charge 0.5 give strength 6, used for both the throw
				// distance and the ray length.
				var strength = Mathf.Lerp(throwMinStrength, throwMaxStrength, chargeStrength);
				// The spawn point sits 0.25 to the right of the view and 0.5 ahead of it in the
				// player's rotation.
				var spawnPosition = playerMover.ViewPosition + playerViewer.PlayerRotationQuat * new Vector3(.25f, 0f, .5f);
				var targetPosition = playerMover.ViewPosition + playerCore.ViewPoint.forward * strength;
				var spawnDirection = (targetPosition - spawnPosition).normalized;
				var targetDirection = (targetPosition - playerMover.ViewPosition).normalized;
				var hit = Physics.Raycast(playerMover.ViewPosition, targetDirection, out var hitInfo, strength, throwLayerMask, QueryTriggerInteraction.Ignore);
				
				// The spawn faces back toward the view point, then is pitched 90 degrees on x.
				var spawnRotationEuler = Quaternion.LookRotation(playerMover.ViewPosition - spawnPosition).eulerAngles;
				var spawnRotation = Quaternion.Euler(spawnRotationEuler.x - 90, spawnRotationEuler.y, spawnRotationEuler.z);
				var lanternObject = Instantiate(lanternThrowable, spawnPosition, spawnRotation);
				
				if (lanternObject.TryGetComponent<LanternInteractable>(out var lantern))
				{
					// On a hit, the end point is pulled back 0.5 along the spawn direction so the
					// lantern stops short of the surface.
					var end = hit ? hitInfo.point - spawnDirection * .5f : targetPosition;
					lantern.SetThrowGoal(playerMover.ViewPosition, end, strength);
					lantern.SetCooldown(RecallDelay);
				}
				
				thrownTime = 0f;
			}
			
			// Update external values
			throwEnqueued = false;
		}
		
		private void CancelThrow()
		{
			// Update from updating
			throwEnqueued = false;
			isCharging = false;
			chargeTime = 0;
			chargeStrength = 0;
			animator.SetTrigger(AnimTriggerCancelCharge);

			// Exit out of charging state that was defined when charge was initially triggered
			InputGuide.SetSaveKey("lantern_guide_is_charging", false);
			// The throw_charge flag is reset only if no throw was ever committed; once committed,
			// it stays set.
			if (!SaveFile.CurrentSave.TryGetStruct(DataType.InputGuide, "lantern_guide_throw_commit", out bool throwCommit) || !throwCommit)
				InputGuide.SetSaveKey("lantern_guide_throw_charge", false);
		}

		private static void SetFmodParameter(bool state)
		{
			var system = RuntimeManager.StudioSystem;
			// A global parameter set by name: 1 when on, 0 when off or disabled.
			system.setParameterByName("LanternStrength", state ? 1f : 0f, false);
		}
		
		private void UpdateAnimatorValues()
		{
			animator.SetBool(AnimBoolInHand, LanternProperties.Location == LanternLocationType.Equipment);
			// A null Current simply reports that no recall is in progress.
			animator.SetBool(AnimBoolRecalling, LanternInteractable.Current != null && LanternInteractable.Current.CurrentState == LanternInteractable.State.Recalling);
			animator.SetBool(AnimBoolIsCharging, isCharging);
            animator.SetFloat(AnimFloatChargeTime, chargeTime);
		}
		
		private void ResetAnimatorTriggers()
		{
			animator.ResetTrigger(AnimTriggerCaught);
			animator.ResetTrigger(AnimTriggerThrow);
			animator.ResetTrigger(AnimTriggerStartCharge);
			animator.ResetTrigger(AnimTriggerCancelCharge);
		}
		
		private void LanternEquipment_LanternLocationUpdated(LanternLocationType previous, LanternLocationType current)
		{
			// Trigger catch animation when lantern is caught
			if (previous == LanternLocationType.Interactable && current == LanternLocationType.Equipment)
				animator.SetTrigger(AnimTriggerCaught);
		}
	}
}
