/*
 * Runs a left/right cycling picker for the player's equipment. Open builds an ordered candidate
 * list, selects the equipped entry with an intro animation and starts the open sound. Update fades
 * the background in and turns overlay-left and overlay-right presses into wrapped index steps.
 * Each change of selection restarts a single coroutine that swaps the icons, tweens the reel,
 * spotlights and previews, and then snaps them to rest. The chosen equipment reaches the player
 * only in Close, which then clears the selection.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using JetBrains.Annotations;
using ObraNex.ENA4.Audio;
using LMirman.Utilities;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using EventInstance = FMOD.Studio.EventInstance;
using STOP_MODE = FMOD.Studio.STOP_MODE;

namespace ObraNex.ENA4.UI
{
	public class EquipmentCycleSelectOverlay : EquipmentSelectOverlay
	{
		private enum AnimateDirection
		{
			FromLeft = -1,
			Immediate = 0,
			FromRight = 1,
			Intro = int.MaxValue
		}

		[BoxGroup("Cycle Animation"), SerializeField] private float cycleTiming = 0.125f;
		[BoxGroup("Cycle Animation"), SerializeField] private Ease cycleRotateEase = Ease.InOutBack;
		/// <summary>
		/// Degrees the reel starts offset by on a cycle step before easing back to zero; the intro
		/// uses a quarter of it, so 30 gives ±7.5.
		/// </summary>
		[BoxGroup("Cycle Animation"), SerializeField] private float cycleRotation = 30f;
		[BoxGroup("Cycle Animation"), SerializeField] private Ease cycleScaleEase = Ease.OutSine;
		[BoxGroup("Cycle Animation"), SerializeField] private Vector3 cycleScale = Vector3.one;

		[BoxGroup("Components"), SerializeField, Required] private Image leftSelectImage;
		[BoxGroup("Components"), SerializeField, Required] private Image currentSelectImage;
		[BoxGroup("Components"), SerializeField, Required] private Image rightSelectImage;
		[BoxGroup("Components"), SerializeField, Required] private Image reelImage;
		[BoxGroup("Components"), SerializeField, Required] private Image backgroundImage;
		[BoxGroup("Components"), SerializeField, Required] private Image spotlightImage;
		[BoxGroup("Components"), SerializeField, Required] private Image reelSpotlightImage;
		[BoxGroup("Components"), SerializeField, Required] private RectTransform realReelRect;
		[BoxGroup("Components"), SerializeField, Required] private RectTransform fakeReelRect;

		[BoxGroup("Shift In"), SerializeField, Required] private RectTransform shiftInRect;

		/// <summary>
		/// Starting offset of the intro slide, eased to zero; cycle steps leave shiftInRect at
		/// zero.
		/// </summary>
		[BoxGroup("Shift In"), SerializeField] private Vector2 shiftInOffset = new Vector2(0f, -200f);

		[BoxGroup("Preview Components"), SerializeField, Required] private Image leftPreviewImage;
		[BoxGroup("Preview Components"), SerializeField, Required] private Image currentPreviewImage;
		[BoxGroup("Preview Components"), SerializeField, Required] private Image rightPreviewImage;
		/// <summary>
		/// Rest scale of the centre preview; the preview that just lost the selection starts from
		/// it and shrinks to one.
		/// </summary>
		[BoxGroup("Preview Components"), SerializeField] private Vector3 selectedPreviewScale = Vector3.one * 1.25f;

		[BoxGroup("FMOD Events"), SerializeField] private EventReference cycleSelectionEventRef;
		[BoxGroup("FMOD Events"), SerializeField] private EventReference overlayOpenEventRef;

		/// <summary>
		/// Cycle order: slot 0 is the empty-equipment entry (null if there is none), then
		/// reserved-slot equipment by slot, then the rest. Rebuilt on every Open.
		/// </summary>
		private readonly List<Equipment> candidates = new List<Equipment>();

		private EventInstance openEventInstance;

		private Color spotlightColor;
		private Color backgroundColor;

		/// <summary>
		/// Index into candidates and the equipment stored there; the equipment is null when nothing
		/// valid is selected, and Close applies it to the player.
		/// </summary>
		private (int, Equipment) selection;

		/// <summary>
		/// Caches the authored colours because Open overwrites the images with transparent copies,
		/// and the fades need the originals as targets.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			backgroundColor = backgroundImage.color;
			spotlightColor = spotlightImage.color;
		}

		public override void Open()
		{
			// Once a player exists, exactly one entry (the empty equipment or null) is added
			// first, so candidates is non-empty and the modulo in the cycle methods never divides
			// by zero.
			void EstablishCandidates()
			{
				candidates.Clear();
				if (PlayerCore.Instance == null) return;
				Equipment[] equipment = PlayerCore.Instance.Equipment.Equipment;
				candidates.Add(equipment.FirstOrDefault(equipment => equipment.Key.Equals(EmptyEquipmentKey, System.StringComparison.OrdinalIgnoreCase)));
				// Slots 2, 0, 5 come out as 0, 2, 5; unreserved equipment follows in array order.
				foreach (Equipment e in equipment.Where(equipment => equipment.ReservedRadialLocation >= 0).OrderBy(equipment => equipment.ReservedRadialLocation))
					TryAddCandidate(e);
				foreach (Equipment e in equipment.Where(equipment => equipment.ReservedRadialLocation < 0))
					TryAddCandidate(e);
			}

			// Skips the empty key already placed at slot 0, anything that cannot be equipped, and
			// anything already in the list.
			void TryAddCandidate(Equipment equipment)
			{
				if (equipment.Key.Equals(EmptyEquipmentKey)) return;
				if (!equipment.CanEquip) return;
				if (candidates.Contains(equipment)) return;
				candidates.Add(equipment);
			}

			base.Open();
			if (PlayerCore.Instance == null)
			{
				Close();
				return;
			}
			EstablishCandidates();
			SetCurrentEquipmentAsCandidate(AnimateDirection.Intro);
			// The backdrop and spotlights start fully transparent; Update fades the background in
			// and the intro coroutine fades the spotlights.
			backgroundImage.color = backgroundColor.SetA(0f);
			spotlightImage.color = spotlightColor.SetA(0f);
			reelSpotlightImage.color = spotlightColor.SetA(0f);
			// Clears rotation accumulated by earlier cycle steps, so each open starts with an
			// upright reel.
			reelImage.rectTransform.localRotation = Quaternion.identity;
			PlayOpenAudio();
		}

		private void Update()
		{
			if (!IsOpen) return;
			if (!GameContext.CanOpenOverlay)
			{
				// Close also commits the current selection.
				Close();
				return;
			}

			// With maintainAlpha false, the alpha decays as well, taking the background from the
			// transparent value set in Open up to the cached colour.
			backgroundImage.color = backgroundImage.color.ExponentialDecay(backgroundColor, 20f, Time.deltaTime, maintainAlpha: false);

			if (player.GetButtonDown(RewiredConsts.Action.UIOverlayLeft))
				SetPreviousCandidate();
			if (player.GetButtonDown(RewiredConsts.Action.UIOverlayRight))
				SetNextCandidate();
		}

		public override void Close()
		{
			base.Close();
			StopOpenAudio();

			// Nothing is applied when the selection is null; the reset afterwards keeps a second
			// Close from applying it again.
			if (selection.Item2 != null && PlayerCore.Instance)
			{
				SetActiveEquipment(PlayerCore.Instance.Equipment, selection.Item2.Key);
				selection = (-1, null);
			}
		}

		private void OnDestroy()
		{
			StopOpenAudio();
		}

		/// <summary>
		/// If no candidate is equipped, -1 falls outside the list and SetCandidate turns it into
		/// (0, null).
		/// </summary>
		private void SetCurrentEquipmentAsCandidate(AnimateDirection direction)
		{
			if (PlayerCore.Instance == null) return;

			int i = 0;
			foreach (Equipment candidate in candidates)
			{
				if (candidate != null && PlayerCore.Instance.Equipment.GetIsCurrentEquipment(candidate.Key))
				{
					SetCandidate(i, direction);
					return;
				}
				i++;
			}
			SetCandidate(-1, direction);
		}

		private void SetPreviousCandidate()
		{
			// Adding Count before subtracting keeps the result non-negative: with 4 candidates,
			// index 0 wraps to (0 + 4 - 1) % 4 = 3.
			SetCandidate((selection.Item1 + candidates.Count - 1) % candidates.Count, AnimateDirection.FromRight);
		}

		private void SetNextCandidate()
		{
			// With 4 candidates, index 3 wraps to 0.
			SetCandidate((selection.Item1 + 1) % candidates.Count, AnimateDirection.FromLeft);
		}

		private Equipment GetPreviousCandidate()
		{
			// The neighbour lookups read selection, so they must run after SetCandidate has
			// updated it.
			int candidateIndex = (selection.Item1 + candidates.Count - 1) % candidates.Count;
			if (!candidateIndex.InBounds(candidates)) return null;
			return candidates[candidateIndex];
		}

		private Equipment GetNextCandidate()
		{
			int candidateIndex = (selection.Item1 + 1) % candidates.Count;
			if (!candidateIndex.InBounds(candidates)) return null;
			return candidates[candidateIndex];
		}

		private void SetCandidate(int index, AnimateDirection direction)
		{
			(int previousIndex, Equipment previousEquipment) = selection;
			// An out-of-range index stores (0, null), so the next step counts from slot 0; the
			// outgoing equipment is passed on so its icon can animate out.
			selection = index.InBounds(candidates) ? (index, candidates[index]) : (0, null);
			SetVisual(previousEquipment, selection.Item2, direction);
		}

		private void SetVisual(Equipment previous, Equipment current, AnimateDirection direction)
		{
			StopAllCoroutines();
			// A new step cancels the running animation, so only one ever drives the shared images.
			StartCoroutine(CycleAnimation(previous, current, direction));
		}

		private System.Collections.IEnumerator CycleAnimation([CanBeNull] Equipment previous, [CanBeNull] Equipment current, AnimateDirection direction)
		{
			// Both side select images show the outgoing equipment; a null or unresolvable
			// reference hides them instead of leaving a stale sprite.
			bool hasPrevItem = Items.Lookup.TryGetValue(previous?.ItemReference ?? string.Empty, out Item prevItem);
			leftSelectImage.sprite = hasPrevItem ? prevItem.SelectedIcon : null;
			leftSelectImage.enabled = hasPrevItem;
			rightSelectImage.sprite = hasPrevItem ? prevItem.SelectedIcon : null;
			rightSelectImage.enabled = hasPrevItem;
			bool hasCurrentItem = Items.Lookup.TryGetValue(current?.ItemReference ?? string.Empty, out Item currentItem);
			currentSelectImage.sprite = hasCurrentItem ? currentItem.SelectedIcon : null;
			currentPreviewImage.sprite = hasCurrentItem ? currentItem.Icon : null;
			currentSelectImage.enabled = hasCurrentItem;
			currentPreviewImage.enabled = hasCurrentItem;
			// The side previews show the neighbours of the new selection.
			bool hasLeftItem = Items.Lookup.TryGetValue(GetPreviousCandidate()?.ItemReference ?? string.Empty, out Item leftItem);
			leftPreviewImage.sprite = hasLeftItem ? leftItem.Icon : null;
			leftPreviewImage.enabled = hasLeftItem;
			bool hasRightItem = Items.Lookup.TryGetValue(GetNextCandidate()?.ItemReference ?? string.Empty, out Item rightItem);
			rightPreviewImage.sprite = hasRightItem ? rightItem.Icon : null;
			rightPreviewImage.enabled = hasRightItem;
			if (direction == AnimateDirection.Immediate)
			{
				ResetState();
				yield break;
			}
			float offsetRotation = direction switch
			{
				AnimateDirection.FromLeft => -cycleRotation,
				AnimateDirection.FromRight => cycleRotation,
				AnimateDirection.Intro => (Random.Range(0f, 1f) > 0.5f ? -cycleRotation : cycleRotation) / 4f,
				_ => 0f
			};
			try
			{
				if (direction == AnimateDirection.FromRight || direction == AnimateDirection.FromLeft)
				{
					AudioEvent.PlayOneShotIfDefined(cycleSelectionEventRef);
					// A sudden change of the reel makes for a residual visual, overcome this by adding the instant rotation to the real rotation
					reelImage.rectTransform.localRotation *= Quaternion.Euler(0f, 0f, -offsetRotation);
				}
				// Runs once per frame. The loop exits before timer reaches cycleTiming, so t never
				// hits 1, and ResetState in finally supplies the exact end pose.
				for (float timer = 0f; timer < cycleTiming; timer += Time.deltaTime)
				{
					float t = Mathf.Clamp01(timer / cycleTiming);
					// An overshooting ease such as the default InOutBack swings rotation and
					// spotlightT past their targets; the unclamped lerps pass that overshoot on to
					// the preview scales, while Color.Lerp clamps it.
					float rotation = DOVirtual.EasedValue(offsetRotation, 0f, t, cycleRotateEase);
					Vector3 scale = DOVirtual.EasedValue(cycleScale, Vector3.one, t, cycleScaleEase);
					ApplyCycleReelOffsetRotation(rotation);
					realReelRect.localScale = scale;
					shiftInRect.anchoredPosition = direction == AnimateDirection.Intro ? DOVirtual.EasedValue(shiftInOffset, Vector2.zero, t, cycleRotateEase) : Vector2.zero;
					float spotlightT = DOVirtual.EasedValue(0f, 1f, t, cycleRotateEase);
					reelSpotlightImage.color = Color.Lerp(spotlightColor.SetA(0f), spotlightColor, spotlightT);
					spotlightImage.color = direction == AnimateDirection.Intro ? Color.Lerp(spotlightColor.SetA(0f), spotlightColor, spotlightT) : spotlightColor;
					// The preview that held the selection before the step shrinks from the
					// selected scale: the left one after a step forward (FromLeft), the right one
					// after a step back.
					leftPreviewImage.rectTransform.localScale = Vector3.LerpUnclamped(direction == AnimateDirection.FromLeft ? selectedPreviewScale : Vector3.one, Vector3.one, spotlightT);
					currentPreviewImage.rectTransform.localScale =Vector3.LerpUnclamped(Vector3.one, selectedPreviewScale, spotlightT);
					rightPreviewImage.rectTransform.localScale =Vector3.LerpUnclamped(direction == AnimateDirection.FromRight ? selectedPreviewScale : Vector3.one, Vector3.one, spotlightT);
					yield return null;
				}
			}
			finally
			{
				ResetState();
			}
		}

		private void ApplyCycleReelOffsetRotation(float rotation)
		{
			Quaternion q = Quaternion.Euler(0f, 0f, rotation);
			realReelRect.localRotation = q;
			// Both reels get the same rotation, so they stay aligned.
			fakeReelRect.localRotation = q;
		}

		/// <summary>
		/// Rest pose used by Immediate and by the end of every animation; the centre preview rests
		/// enlarged.
		/// </summary>
		private void ResetState()
		{
			realReelRect.localScale = Vector3.one;
			shiftInRect.anchoredPosition = Vector2.zero;
			spotlightImage.color = spotlightColor;
			reelSpotlightImage.color = spotlightColor;
			ApplyCycleReelOffsetRotation(0f);
			leftPreviewImage.rectTransform.localScale = Vector3.one;
			currentPreviewImage.rectTransform.localScale = selectedPreviewScale;
			rightPreviewImage.rectTransform.localScale = Vector3.one;
		}

		private void PlayOpenAudio()
		{
			// Stopping any earlier instance first keeps repeated opens from stacking the sound; a
			// missing event only logs a warning, and opening goes on.
			StopOpenAudio();
			try
			{
				openEventInstance = RuntimeManager.CreateInstance(overlayOpenEventRef);
				openEventInstance.start();
			}
			catch (EventNotFoundException)
			{
				Debug.LogWarning("Event not found for equipment cycle overlay open");
			}
		}

		private void StopOpenAudio()
		{
			if (!openEventInstance.isValid())
				return;
			openEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
			openEventInstance.release();
			// The default handle makes isValid false, so a later call, such as OnDestroy after
			// Close, does nothing.
			openEventInstance = new EventInstance();
		}
	}
}
