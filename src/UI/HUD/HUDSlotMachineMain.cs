/*
 * Shows quest notifications as a three-reel slot banner, one at a time. TryPlayNotification queues
 * a message on the static instance. Update fades the canvas toward the reveal flag. Once nothing
 * is playing, the queue has waited 0.4 s and the player has control, Update dequeues one
 * notification and runs Animation. Animation sets the text, plays the type's sound and spins the
 * reels, then follows the chosen Style: plain spinning with running lights, a losing roll of three
 * different symbols, or a winning roll of one matching symbol with flashing lights.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using ObraNex.ENA4.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI.HUD
{
	public class HUDSlotMachineMain : MonoBehaviour
	{
		public enum Style
		{
			Spinning,
			BadRoll,
			GoodRoll
		}
		
		public enum Type
		{
			Undefined,
			QuestStart,
			QuestUpdate,
			QuestCancel,
			QuestComplete
		}

		[SerializeField] private TMP_Text text;
		[SerializeField] private HUDSlotMachine[] slots = new HUDSlotMachine[3];

		[Header("FMOD Audio Events")]
		[SerializeField] private EventReference questCancelEventRef;
		[SerializeField] private EventReference questCompleteEventRef;
		[SerializeField] private EventReference questStartEventRef;
		[SerializeField] private EventReference questUpdateEventRef;
		[SerializeField] private EventReference questSlotLandEventRef;
		
		
		/// <summary>
		/// First in, first out; each notification is shown only after the previous Animation clears
		/// playing.
		/// </summary>
		private readonly Queue<Notification> notifications = new Queue<Notification>();

		private RectTransform rectTransform;
		private CanvasGroup canvasGroup;

		/// <summary>
		/// reveal is the target alpha that Update fades toward; playing is true while an Animation
		/// runs.
		/// </summary>
		private bool reveal;
		private bool playing;
		private float dequeueTimer;
		
		
		private class Notification
		{
			public readonly string text;
			public readonly Style style;
			public readonly Type type;
            
			public Notification(string text, Style style, Type type)
			{
				this.text = text;
				this.style = style;
				this.type = type;
			}
		}
		
		private static HUDSlotMachineMain Instance { get; set; }

		
		// --- --- --- --- ---

		
		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = 0;
			Instance = this;
		}

		private void Update()
		{
			canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, reveal ? 1 : 0, Time.deltaTime);
			// The timer grows only while idle with work queued and resets otherwise, so each
			// notification follows a 0.4 s gap after the previous one ends.
			dequeueTimer = (!playing && notifications.Count > 0) ? dequeueTimer + Time.deltaTime : 0f;
			// If the player lacks control, the timer keeps growing and the dequeue waits until
			// control returns.
			if (dequeueTimer > 0.4f && PlayerCore.Instance && PlayerCore.Instance.ControlEnabled)
			{
				dequeueTimer = 0;
				Notification notification = notifications.Dequeue();
				StartCoroutine(Animation(notification));
			}
		}

		private void OnDestroy()
		{
			Instance = null;
		}

		private void PlayNotification(string message, Style style, Type type)
		{
			notifications.Enqueue(new Notification(message, style, type));
		}

		public static void TryPlayNotification(string message, Style style, Type type)
		{
			// Before Awake or after destruction the message is dropped, not queued.
			if (Instance == null)
			{
				return;
			}
			
			Instance.PlayNotification(message, style, type);
		}
		
		private IEnumerator Animation(Notification notification)
		{
			string message = notification.text;
			Style style = notification.style;
            
			playing = true;
			// Starting from zero lets Update fade the banner in at one alpha unit per second once
			// reveal is set.
			canvasGroup.alpha = 0;
            
			text.text = message;
			// Sizes the text box to its content width and marks the layout for rebuild so the
			// banner fits the new message.
			text.rectTransform.sizeDelta = new Vector2(text.preferredWidth, text.rectTransform.sizeDelta.y);
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            
			PlayNotificationTypeSound(notification.type);
			
			for (var i = 0; i < slots.Length; i++)
			{
				slots[i].SetBackgroundSprite(false);
				slots[i].SetSpinState(true);
			}

			yield return new WaitForSeconds(.25f);
            
			reveal = true;
            
			if (style == Style.Spinning)
			{
				// Spinning never lands: the lights run for 4 s, then the banner fades for 1 s
				// while the reels keep spinning.
				Coroutine lights = StartCoroutine(LightCycle());
				yield return new WaitForSeconds(4f);
				reveal = false;
				yield return new WaitForSeconds(1f);
				StopCoroutine(lights);
			}
			else if (style == Style.BadRoll)
			{
				// GetRandomType removes each pick from this list, so the three slots land on three
				// different symbols.
				List<HUDSlotMachineSprites.IconType> icons = GetTypes();
				
				Coroutine lights = StartCoroutine(LightCycle());
				yield return new WaitForSeconds(1f);
				StopCoroutine(lights);
				ClearBackground();
				
				// The reels are told to stop 0.4 s apart, left to right, each with a landing
				// sound.
				slots[0].SpinToSpecific(GetRandomType(icons));
				AudioEvent.PlayOneShotIfDefined(questSlotLandEventRef);
				yield return new WaitForSeconds(.4f);
				
				slots[1].SpinToSpecific(GetRandomType(icons));
				AudioEvent.PlayOneShotIfDefined(questSlotLandEventRef);
				yield return new WaitForSeconds(.4f);
				
				slots[2].SpinToSpecific(GetRandomType(icons));
				AudioEvent.PlayOneShotIfDefined(questSlotLandEventRef);
				yield return new WaitForSeconds(.2f);

				yield return new WaitForSeconds(1f);
				
				// Re-spins the reels for a second before the fade, so the losing result does not
				// stay on screen.
				for (var i = 0; i < slots.Length; i++)
				{
					slots[i].SetSpinState(true);
				}
				
				yield return new WaitForSeconds(1f);

				reveal = false;
				yield return new WaitForSeconds(1f);
			}
			else if (style == Style.GoodRoll)
			{
				var icons = GetTypes();
				// One draw shared by all three slots gives the matching result.
				var type = GetRandomType(icons);
				
				Coroutine lights = StartCoroutine(LightCycle());
				yield return new WaitForSeconds(1f);
				StopCoroutine(lights);
				ClearBackground();
				
				slots[0].SpinToSpecific(type);
				AudioEvent.PlayOneShotIfDefined(questSlotLandEventRef);
				yield return new WaitForSeconds(.4f);
				
				slots[1].SpinToSpecific(type);
				AudioEvent.PlayOneShotIfDefined(questSlotLandEventRef);
				yield return new WaitForSeconds(.4f);
				
				slots[2].SpinToSpecific(type);
				AudioEvent.PlayOneShotIfDefined(questSlotLandEventRef);
				yield return new WaitForSeconds(.2f);
				Coroutine flashing = StartCoroutine(Flashing());
				yield return new WaitForSeconds(2f);

				reveal = false;
				yield return new WaitForSeconds(1f);
				StopCoroutine(flashing);
			}

			// Clearing playing lets Update dequeue the next notification and ends the LightCycle
			// and Flashing loops.
			playing = false;
			reveal = false;
			canvasGroup.alpha = 0;
			for (var i = 0; i < slots.Length; i++)
			{
				slots[i].SetBackgroundSprite(false);
				slots[i].SetSpinState(false);
			}
		}

		private void ClearBackground()
		{
			for (var i = 0; i < slots.Length; i++)
			{
				slots[i].SetBackgroundSprite(false);
			}
		}
		
		private List<HUDSlotMachineSprites.IconType> GetTypes()
		{
			var values = new List<HUDSlotMachineSprites.IconType>();
			values.Add(HUDSlotMachineSprites.IconType.Grape);
			values.Add(HUDSlotMachineSprites.IconType.Orange);
			values.Add(HUDSlotMachineSprites.IconType.Bell);
			values.Add(HUDSlotMachineSprites.IconType.Star);
			values.Add(HUDSlotMachineSprites.IconType.Cherry);
			values.Add(HUDSlotMachineSprites.IconType.Apple);
			values.Add(HUDSlotMachineSprites.IconType.TripleSeven);

			return values;
		}

		private HUDSlotMachineSprites.IconType GetRandomType(List<HUDSlotMachineSprites.IconType> icons)
		{
			// The list must not be empty; GetTypes supplies seven entries, so up to seven draws
			// return distinct icons.
			int index = Random.Range(0, icons.Count);
			var icon = icons[index];
			icons.RemoveAt(index);
			return icon;
		}
		
		private IEnumerator LightCycle()
		{
			var timer = 0f;
			float spinTime = 0.2f;
			// With three slots segSize is 0.2/3 ≈ 0.067 s. At value 0.1 only slot 1 is lit, so the
			// light sweeps across the reels five times a second.
			float segSize = spinTime / slots.Length;
			while (playing)
			{
				timer += Time.deltaTime;
				var value = timer % spinTime;

				for (var i = 0; i < slots.Length; i++)
				{
					slots[i].SetBackgroundSprite(value < segSize * (i + 1) && value > segSize * i);
				}

				yield return null;
			}
		}
		
		private IEnumerator Flashing()
		{
			var timer = 0f;
			float flashRate = 0.2f;
			while (playing)
			{
				timer += Time.deltaTime;
				// Period 0.4 s: all slots are lit for the first 0.2 s and unlit for the second.
				var value = timer % (flashRate * 2f);

				for (var i = 0; i < slots.Length; i++)
				{
					slots[i].SetBackgroundSprite(value < flashRate);
				}

				yield return null;
			}
		}
		
		private void PlayNotificationTypeSound(Type type)
		{
			// Undefined matches no case and plays no sound.
			switch (type)
			{
				case Type.QuestStart:
					AudioEvent.PlayOneShotIfDefined(questStartEventRef);
					break;
				case Type.QuestUpdate:
					AudioEvent.PlayOneShotIfDefined(questUpdateEventRef);
					break;
				case Type.QuestCancel:
					AudioEvent.PlayOneShotIfDefined(questCancelEventRef);
					break;
				case Type.QuestComplete:
					AudioEvent.PlayOneShotIfDefined(questCompleteEventRef);
					break;
			}
		}
	}
}
