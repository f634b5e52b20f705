/*
 * Rotates a dial pointer toward the currently selected UI object. The turn is smoothed and gets
 * Perlin noise wobble plus a fixed offset. PlayIntro locks the overlay's capsules and spins the
 * pointer down from 1800 degrees, then unlocks the capsules and selects the primary one.
 */
using LMirman.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class USBrightVendingPointer : MonoBehaviour
	{
		[Header("Functionality")]
		[SerializeField]
		private float constantOffset = 11.5f;
		[SerializeField, Range(0f, 1f)]
		private float rotateTime = 0.35f;

		[Header("Noise Values")]
		[SerializeField, Range(0f, 10f)]
		private float noiseSpeed = 0.3f;
		[SerializeField, Range(0f, 30f)]
		private float noiseStrength = 5f;

		private float noiseVertical;
		private float noiseHorizontal;
		private float currentRotation;
		private float rotateVelocity;
		private bool isIntroPlaying;

		private RectTransform rectTransform;
		private USBrightVendingOverlay vendingOverlay;

		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			vendingOverlay = GetComponentInParent<USBrightVendingOverlay>();
		}
		private void Update()
		{
			// Update noise
			noiseHorizontal += Time.deltaTime * noiseSpeed;

			// Apply rotation
			rectTransform.rotation = Quaternion.Euler(0f, 0f, GetTargetRotation());

			// Target rotation
			float GetTargetRotation()
			{
				return currentRotation + GetNoiseValue() + constantOffset;
			}
			float GetNoiseValue()
			{
				// Perlin output of about 0 to 1 is recentred and scaled to roughly plus or minus
				// noiseStrength degrees. noiseVertical picks the row that is sampled.
				return (Mathf.PerlinNoise(noiseHorizontal, noiseVertical) - 0.5f) * 2f * noiseStrength;
			}

			// Rotate with selected object
			UpdateRotation();
			void UpdateRotation()
			{
				// With no selection, or during the intro, velocity is zeroed so the next damped
				// turn starts from rest.
				if (isIntroPlaying || EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null)
				{
					rotateVelocity = 0f;
					return;
				}

				if (EventSystem.current.currentSelectedGameObject.TryGetComponent(out RectTransform rt))
				{
					// Signed angle from straight up to the target, so a target directly to the
					// left gives 90 degrees.
					float angle = Vector2.SignedAngle(Vector2.up, rt.position - rectTransform.position);
					currentRotation = MathExtensions.SmoothDampAngle(currentRotation, angle, ref rotateVelocity, rotateTime);
				}
			}
		}

		public void PlayIntro()
		{
			noiseVertical = Random.value;

			// Stopping earlier runs keeps two intros from writing currentRotation at once.
			StopAllCoroutines();
			StartCoroutine(IntroRunner());
		}
		private IEnumerator IntroRunner()
		{
			try
			{
				// Cancels the constant offset so only the noise shows during the 0.3 second pause.
				currentRotation = -constantOffset;
				isIntroPlaying = true;
				vendingOverlay.SetCapsuleInteractableState(false);
				yield return Yielders.WaitForSeconds(0.3f);
				currentRotation = 1800f;
				for (float t = 0; t < 1f; t += Time.deltaTime)
				{
					// Ease out quad
					float t1 = 1f - t;
					// Ease-out quad over one second: at t 0.5 the rotation is 1800 × (1 − 0.75) =
					// 450 degrees.
					currentRotation = Mathf.Lerp(1800f, 0f, 1f - t1 * t1);
					yield return null;
				}
				vendingOverlay.SetCapsuleInteractableState(true);
				vendingOverlay.SelectPrimary();
			}
			finally
			{
				currentRotation = 0;
				isIntroPlaying = false;
			}
		}
	}
}
