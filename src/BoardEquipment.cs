/*
 * Drives a hand-held board item. Each frame it raycasts from the player's view point to find and
 * highlight the nearest board target in range. Holding one button places a board on that target,
 * and once a board is placed, holding the other recalls every placed board. A three-state charge
 * machine fills a 0–1 strength over a configurable time and acts when it reaches 1; SetChargeState
 * zeroes strength and stops the looping audio of the state being left. After each Update, animator
 * flags, a hover shake offset and an input-guide save key are refreshed from the charge state and
 * the shared static BoardTarget.IsPlaced flag.
 */
using System;
using JetBrains.Annotations;
using ObraNex.ENA4.Audio.Components;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4
{
	public class BoardEquipment : MonoBehaviour
	{
		/// <summary>
		/// Longest view ray, in world units, used both for the blocking raycast and as the search
		/// length when nothing blocks.
		/// </summary>
		private const float DistanceHardLimit = 12;
		/// <summary>
		/// Size of the reused hit buffer: RaycastNonAlloc reports at most this many hits, so
		/// further colliders along the ray are never considered.
		/// </summary>
		private const int MaxSearchHits = 8;

		/// <summary>
		/// Audio event paths passed to StopAnimationAudio when primary or secondary charging ends.
		/// </summary>
		private const string BoardHoverEventRef = "event:/Player/Equipment/Board/Board_Equipment_Hover";
		private const string BoardRecallingEventRef = "event:/Player/Equipment/Board/Board_Equipment_Recalling";

		/// <summary>
		/// Animator parameter hashes are computed once so the per-frame SetBool and SetTrigger
		/// calls skip string lookups.
		/// </summary>
		private static readonly int Available = Animator.StringToHash("Available");
		private static readonly int ResetAnim = Animator.StringToHash("Reset");
		private static readonly int IsPrimaryChargingAnimID = Animator.StringToHash("Is Primary Charging");
		private static readonly int IsSecondaryChargingAnimID = Animator.StringToHash("Is Secondary Charging");
		private static readonly int FirstPlantAnimTriggerID = Animator.StringToHash("First Plant Cutscene");

		[BoxGroup("Components"), SerializeField, Required]
		private AnimationAudioTrigger animationAudioTrigger = null!;
		[BoxGroup("Components"), SerializeField, Required]
		private Animator itemAnimator = null!;

		/// <summary>
		/// Seconds of holding needed to fill chargeStrength from 0 to 1. Update divides frame time
		/// by this, so at 60 fps a 0.75 s charge adds about 0.022 per frame.
		/// </summary>
		[BoxGroup("Mechanics"), SerializeField]
		private float timeToChargePrimary = 0.75f;
		[BoxGroup("Mechanics"), SerializeField]
		private float timeToChargeSecondary = 1.45f;
		
		[BoxGroup("Visuals"), SerializeField]
		private Transform hoverShakeTarget = null!;
		/// <summary>
		/// Seconds for the shake strength to ramp fully between 0 and 1; with 0.2 it reaches half
		/// strength after 0.1 s.
		/// </summary>
		[BoxGroup("Visuals"), SerializeField, Min(0.01f)]
		private float hoverShakeFadeTime = 0.2f;
		/// <summary>
		/// Seconds between picks of a new random shake direction.
		/// </summary>
		[BoxGroup("Visuals"), SerializeField, Min(0.01f)]
		private float hoverShakeRate = 0.2f;
		[BoxGroup("Visuals"), SerializeField, Min(0)]
		private float hoverShakeAmplitude = 0.1f;

		private InputGuide inputGuide = null!;
		/// <summary>
		/// Target currently shown as hovered, kept so its highlight can be cleared when the view
		/// leaves it or the component is disabled.
		/// </summary>
		private BoardTarget? lastTarget;
		private PlayerCore playerCore = null!;
		private RaycastHit physicalHit;

		private readonly RaycastHit[] searchHits = new RaycastHit[MaxSearchHits];

		private Player player = null!;

		/// <summary>
		/// Last IsPlaced value written to the save key, so SetInputGuide writes only when the flag
		/// changes.
		/// </summary>
		private bool lastInputGuide;

		/// <summary>
		/// The collision mask holds only Default and decides where the view is blocked; the search
		/// mask adds Interactable Buffer for finding targets.
		/// </summary>
		private int collisionLayerMask;
		private int searchLayerMask;

		private ChargeState chargeState = ChargeState.None;
		private float chargeStrength;

		/// <summary>
		/// Unit direction in the local XY plane, scaled by amplitude and strength each frame.
		/// </summary>
		private Vector3 shakeValue = Vector3.zero;
		private float shakeStrength;
		private float shakeTimer;

		private void Awake()
		{
			inputGuide = GetComponent<InputGuide>();
			
			collisionLayerMask = LayerMask.GetMask("Default");
			searchLayerMask = LayerMask.GetMask("Default", "Interactable Buffer");
		}

		private void Start()
		{
			playerCore = transform.root.GetComponent<PlayerCore>();
			player = ReInput.players.GetPlayer(0);
		}

		private void OnEnable()
		{
			SetInputGuide(true);
			SetChargeState(ChargeState.None);

			// Rebind returns the animator to its default state before the flags are re-applied and
			// Reset is fired, so re-equipping starts clean.
			itemAnimator.Rebind();
			UpdateAnimator();
			itemAnimator.SetTrigger(ResetAnim);
			shakeStrength = 0;
		}

		private void OnDisable()
		{
			// Drops any charge, its audio and the highlight so nothing stays hovered or playing
			// while the item is hidden.
			SetChargeState(ChargeState.None);
			animationAudioTrigger.StopAllAnimationAudio(true);
			
			if (lastTarget != null) // remove last target highlight, if needed
			{
				lastTarget.SetHover(false);
				lastTarget = null;
			} 
		}

		private void Update()
		{
			// Let player target inspect, interact
			BoardTarget? currentTarget = FindTarget();
			
			// The old highlight is cleared before the new one is applied, so switching targets
			// leaves only one hovered.
			if (lastTarget != null && lastTarget != currentTarget) // remove last target highlight, if needed
			{
				lastTarget.SetHover(false);
				lastTarget = null;
			}

			if (currentTarget != null && lastTarget != currentTarget) // apply current target highlight, if needed
			{
				currentTarget.SetHover(true);
				lastTarget = currentTarget;
			}
			
			bool btnPressed = player.GetButtonDown(ActionID.EquipmentUse);
			bool btn2Pressed = player.GetButtonDown(ActionID.EquipmentUseSecondary);
			// Checks release of whichever button started the current charge; while idle the result
			// is unused.
			bool btnReleased = player.GetButtonUp(chargeState == ChargeState.ChargePrimary ? ActionID.EquipmentUse : ActionID.EquipmentUseSecondary);
			// Primary charging may start only while no board is placed, secondary only while one
			// is; the guide context is hidden during the charge.
			if (chargeState == ChargeState.None && btnPressed && playerCore.ControlEnabled && !BoardTarget.IsPlaced)
			{
				SetChargeState(ChargeState.ChargePrimary);
				inputGuide.RemoveContext();
			}
			else if (chargeState == ChargeState.None && btn2Pressed && playerCore.ControlEnabled && BoardTarget.IsPlaced)
			{
				SetChargeState(ChargeState.ChargeSecondary);
				inputGuide.RemoveContext();
			}
			else if (chargeState != ChargeState.None && (!playerCore.ControlEnabled || btnReleased))
			{
				SetChargeState(ChargeState.None);
				inputGuide.AddContext();
			}

			// Cancels a recall charge if IsPlaced turns false during it.
			if (chargeState == ChargeState.ChargeSecondary && !BoardTarget.IsPlaced)
			{
				SetChargeState(ChargeState.None);
				inputGuide.AddContext();
			}
			
			// Update charging
			if (chargeState != ChargeState.None)
			{
				chargeStrength = Mathf.MoveTowards(chargeStrength, 1, Time.deltaTime / (chargeState == ChargeState.ChargePrimary ? timeToChargePrimary : timeToChargeSecondary));
				if (chargeStrength >= 1)
				{
					if (chargeState == ChargeState.ChargeSecondary && BoardTarget.IsPlaced) // When Player charges recall
					{
						// Iterates backwards so RemoveAt on destroyed entries, which Unity's
						// equality treats as null, does not skip the next element.
						for (int i = BoardTarget.PlacedBoards.Count - 1; i >= 0; i--)
						{
							if (BoardTarget.PlacedBoards[i] == null)
							{
								BoardTarget.PlacedBoards.RemoveAt(i);
								continue;
							}
	
							BoardTarget.PlacedBoards[i].RemoveBoard();
						}
						
						InputGuide.SetSaveKey("board_guide_recall", true);
						SetChargeState(ChargeState.None);
						inputGuide.AddContext();
					}
					else if (chargeState == ChargeState.ChargePrimary && currentTarget != null) // When Player charges board
					{
						currentTarget.SetHover(false);
						lastTarget = null;
						
						// The first-plant animation is triggered only when PlaceBoard reports
						// true.
						if (currentTarget.PlaceBoard())
						{
							itemAnimator.SetTrigger(FirstPlantAnimTriggerID);
						}
						
						InputGuide.SetSaveKey("board_guide_plant", true);
						SetChargeState(ChargeState.None);
						inputGuide.AddContext();
					}
					
					chargeStrength = 0;
				}
			}

			UpdateAnimator();
			UpdateShakeAnimation();
			SetInputGuide();
		}

		/// <summary>
		/// Zeroes strength whenever the new state is None, even if unchanged. Stops audio only on a
		/// real change, and only for the state being left.
		/// </summary>
		private void SetChargeState(ChargeState state)
		{
			ChargeState lastState = chargeState;
			chargeState = state;

			if (state is ChargeState.None)
			{
				chargeStrength = 0;
			}

			if (state == lastState)
			{
				return;
			}
			
			switch (lastState)
			{
				case ChargeState.None:
					break;
				case ChargeState.ChargePrimary:
					animationAudioTrigger.StopAnimationAudio(BoardHoverEventRef);
					break;
				case ChargeState.ChargeSecondary:
					animationAudioTrigger.StopAnimationAudio(BoardRecallingEventRef);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void UpdateAnimator()
		{
			itemAnimator.SetBool(Available, !BoardTarget.IsPlaced);
			itemAnimator.SetBool(IsPrimaryChargingAnimID, chargeState == ChargeState.ChargePrimary);
			itemAnimator.SetBool(IsSecondaryChargingAnimID, chargeState == ChargeState.ChargeSecondary);
		}

		/// <summary>
		/// Shaking is wanted only while no board is placed and the hovered target does not hide its
		/// hint; strength fades toward that goal rather than jumping.
		/// </summary>
		private void UpdateShakeAnimation()
		{
			bool isShaking = !BoardTarget.IsPlaced && lastTarget != null && !lastTarget.ShouldHideHint;
			shakeStrength = Mathf.MoveTowards(shakeStrength, isShaking ? 1 : 0, Time.deltaTime / hoverShakeFadeTime);

			shakeTimer += Time.deltaTime;
			if (shakeTimer >= hoverShakeRate)
			{
				// The modulo keeps the leftover time, so a new direction is picked steadily every
				// hoverShakeRate seconds.
				shakeTimer %= hoverShakeRate;
				// A random angle about Z turns the up vector into a random unit direction in the
				// XY plane.
				shakeValue = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-180f, 180f)) * Vector3.up;
			}

			hoverShakeTarget.localPosition = shakeValue * (hoverShakeAmplitude * shakeStrength);
		}

		/// <summary> Checks whether the controller/keyboard's guide context shuld be "Planted" or not, and updates if needed. </summary>
		private void SetInputGuide(bool forced = false)
		{
			if (!forced && lastInputGuide == BoardTarget.IsPlaced)
			{
				return;
			}

			lastInputGuide = BoardTarget.IsPlaced;
			InputGuide.SetSaveKey("board_guide_is_planted", BoardTarget.IsPlaced);
		}

		/// <summary> Searches for the closest valid target, if any. </summary>
		/// <returns>
		/// <see cref="BoardTarget"/> : A valid target was found
		/// <c>null</c> : No target found
		/// </returns>
		[CanBeNull]
		private BoardTarget FindTarget()
		{
			// Only inspect when control is enabled
			if (!playerCore.ControlEnabled)
			{
				return null;
			}

			// Buffer search check
			var ray = new Ray(playerCore.ViewPoint.position, playerCore.ViewPoint.forward);
			// The first cast ignores triggers to find where solid geometry blocks the view. The
			// second cast includes triggers but stops at that distance, so targets behind walls
			// are skipped.
			float distance = Physics.Raycast(ray, out physicalHit, DistanceHardLimit, collisionLayerMask, QueryTriggerInteraction.Ignore) ? physicalHit.distance : DistanceHardLimit;
			var hitCount = Physics.RaycastNonAlloc(ray, searchHits, distance, searchLayerMask, QueryTriggerInteraction.Collide);
			BoardTarget best = null;
			float bestDistance = float.MaxValue;
			// Hits from RaycastNonAlloc are not sorted, so the nearest hit whose BoardTarget
			// accepts that distance is chosen by a minimum search.
			for (int i = 0; i < searchHits.Length && i < hitCount; i++)
			{
				var hit = searchHits[i];
				if (hit.distance < bestDistance && hit.transform.TryGetComponent(out BoardTarget target) && target.BoardInteractable.IsInRange(hit.distance))
				{
					best = target;
					bestDistance = hit.distance;
				}
			}

			return best;
		}

		private enum ChargeState
		{
			None,
			ChargePrimary,
			ChargeSecondary
		}
	}
}
