/*
 * Animates one HUD reel that flips through symbols inside a two-image frame. Callers start or stop
 * spinning with SetSpinState, or ask for a landing symbol with SpinToSpecific. Update sees the
 * request while idle and starts the Spin coroutine. Spin winds up, slides blurred symbols past by
 * moving the top image out and the bottom image in, then bounces to rest. GetSymbol supplies each
 * new symbol and ends the spin once a requested target is used, and Land restores the single sharp
 * resting image.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObraNex.ENA4.UI.HUD
{
	public class HUDSlotMachine : MonoBehaviour
	{
		[SerializeField] private Image background;
		/// <summary>
		/// Index 0 becomes the visible top image and index 1 the incoming bottom image; Start reads
		/// both, so the array needs at least two entries.
		/// </summary>
		[SerializeField] private Image[] slotImages = new Image[2];
		[SerializeField] private HUDSlotMachineSprites slotSprites;

		private HUDSlotMachineSprites.IconType currentSymbol;
		private SlotState slotState;
		/// <summary>
		/// Null means there is no landing target; any other value is consumed by GetSymbol, which
		/// also clears ShouldSpin.
		/// </summary>
		private HUDSlotMachineSprites.IconType targetSymbol = HUDSlotMachineSprites.IconType.Null;

		private readonly Dictionary<HUDSlotMachineSprites.IconType, HUDSlotMachineSprites.SlotMachineSprite> lookup = new();
		private bool ShouldSpin { get; set; }
		private Image topImage;
		private Image bottomImage;
		private bool lookupInitialized;

		
		public enum SlotState { Idle, Spinning }
		
		
		// --- --- --- --- ---
		
		
		private void Start()
		{
			topImage = slotImages[0];
			bottomImage = slotImages[1];
			Land();
		}

		private void Update()
		{
			// Only an idle reel starts a spin, and Spin sets Spinning before its first yield, so
			// only one spin runs at a time.
			if (slotState == SlotState.Idle && ShouldSpin)
			{
				StartCoroutine(Spin());
			}
		}

		/// <summary>
		/// Reset animation state
		/// </summary>
		private void OnDisable()
		{
			if (slotState == SlotState.Spinning)
			{
				// Resets the state directly, so a leftover Spinning value cannot stop Update from
				// starting a later spin.
				StopAllCoroutines();
				slotState = SlotState.Idle;
				Land();
			}
		}
		
		private IEnumerator Spin()
		{
			try
			{
				slotState = SlotState.Spinning;

				float height = topImage.rectTransform.rect.height;
				float value = 0;
				float speed = 8;
				// Wind-up: at speed 8 this takes about 0.125 s and eases the top image down by one
				// eighth of its height.
				while (value < 1)
				{
					yield return null;
					value = Mathf.MoveTowards(value, 1, Time.deltaTime * speed);
					topImage.rectTransform.anchoredPosition = new Vector2(0f, Mathf.Sin(value * Mathf.PI / 2f) * (-height / 8f));
				}
				
				value = 0;
				speed = 8;

				float speedVelocity = 0f;

				while (ShouldSpin)
				{
					// Top keeps the previous symbol, blurred, while bottom gets the next one, so
					// each pass scrolls the old symbol up and out as the new one rises into place.
					topImage.sprite = GetSprite(currentSymbol, true);
					currentSymbol = GetSymbol();
					bottomImage.sprite = GetSprite(currentSymbol, true);

					topImage.enabled = true;
					bottomImage.enabled = true;

					while (value < 1)
					{
						topImage.rectTransform.anchoredPosition = new Vector2(0f, Mathf.Lerp(0, height, value));
						bottomImage.rectTransform.anchoredPosition = new Vector2(0f, Mathf.Lerp(-height, 0, value));

						yield return null;

						speed = MathExtensions.SmoothDamp(speed, 16f, ref speedVelocity, 1f);
						value += Time.deltaTime * speed;
					}

					// Carries the overshoot forward (1.05 becomes 0.05), so the next pass starts
					// slightly ahead instead of losing that frame's motion.
					value -= 1;
				}

				Land();
				value = 0;
				speed = 4;
				while (value < 1)
				{
					yield return null;
					// Damped bounce over about 0.25 s. At value 0.5 the offset is
					// sin(1.5π)·0.5·height/4 = -height/8, and it shrinks to zero as value reaches
					// 1.
					topImage.rectTransform.anchoredPosition = new Vector2(0f, Mathf.Sin(value * Mathf.PI * 3f) * (1f - value) * (height / 4f));
					value += Time.deltaTime * speed;
				}
			}
			finally
			{
				slotState = SlotState.Idle;
				Land();
			}
		}

		private HUDSlotMachineSprites.IconType GetSymbol()
		{
			if (targetSymbol != HUDSlotMachineSprites.IconType.Null)
			{
				HUDSlotMachineSprites.IconType targetSymbol1 = targetSymbol;
				targetSymbol = HUDSlotMachineSprites.IconType.Null;
				ShouldSpin = false;
				return targetSymbol1;
			}

			int value0 = (int) currentSymbol;
			// Integer Range excludes the upper bound, which gives 0 to 6, the Grape to TripleSeven
			// values.
			int value1 = UnityEngine.Random.Range(0, 7);
			// Retries up to ten times to avoid repeating the current symbol; after that a repeat
			// is accepted.
			for (int i = 0; i < 10 && value0 == value1; value1 = UnityEngine.Random.Range(0, 7), i++);
			return (HUDSlotMachineSprites.IconType) value1;
		}

		private void Land()
		{
			topImage.enabled = true;
			topImage.rectTransform.anchoredPosition = Vector2.zero;
			topImage.sprite = GetSprite(currentSymbol, false);
			bottomImage.enabled = false;
		}

		public void SpinToSpecific(HUDSlotMachineSprites.IconType icon)
		{
			ShouldSpin = true;
			targetSymbol = icon;
		}

		public void SetSpinState(bool value)
		{
			ShouldSpin = value;
		}
		
		public void SetBackgroundSprite(bool lit)
		{
			background.sprite = lit ? slotSprites.LitBackground : slotSprites.UnlitBackground;
		}
		
		public Sprite GetSprite(HUDSlotMachineSprites.IconType iconType, bool blurred = false)
		{
			CheckForInitialization();
			if (!lookup.TryGetValue(iconType, out HUDSlotMachineSprites.SlotMachineSprite value))
			{
				// A type with no entry, such as Null, yields no sprite.
				return null;
			}

			return value.GetSprite(blurred);
		}

		private void CheckForInitialization()
		{
			if (!lookupInitialized)
			{
				foreach (HUDSlotMachineSprites.SlotMachineSprite spriteData in slotSprites.Sprites)
				{
					// Dictionary.Add throws if two entries share an IconType.
					lookup.Add(spriteData.IconType, spriteData);
				}

				lookupInitialized = true;
			}
		}
	}
}
