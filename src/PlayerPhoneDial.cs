/*
 * Turns digit keypresses into phone-number dials that are matched against a phonebook. Each frame,
 * Update reads the Rewired keyboard and adds at most one digit to a queue that holds up to seven
 * digits. The first time seven digits are collected, an initialize sound plays and the queue is
 * cleared. Only after that does each further key play a DTMF tone and look up the digits in the
 * phonebook. Each match raises the static PlayerDialedEvent. Ten seconds without a key press
 * clears the digits and the initialized state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using ObraNex.ENA4.Audio;
using NaughtyAttributes;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4
{
	[RequireComponent(typeof(PlayerCore))]
	public class PlayerPhoneDial : MonoBehaviour
	{
		/// <summary>
		/// Seconds without a new digit before Update discards the digits and requires the
		/// seven-digit initialization again.
		/// </summary>
		private const float ClearDialAfterSeconds = 10f;
		private const string DialEventRef = "event:/UI/Overlays/Froggy_Calls/DTMF_Dial";

		/// <summary>
		/// When true allows phone number dialing (in the appropriate circumstances). A value of false
		/// can be used in scenes where you don't want the player to dial
		/// </summary>
		[SerializeField]
		[Tooltip("When true allows phone number dialing (in the appropriate circumstances). A value of false can be used " +
		         "in scenes where you don't want the player to dial")]
		private bool allowDialing = true;

		[SerializeField]
		private bool debugDials;

		[SerializeField]
		[Required]
		private Phonebook phonebook;

		/// <summary>
		/// Holds float.MaxValue whenever the queue is empty, so the countdown cannot reach zero
		/// while nothing has been dialed.
		/// </summary>
		private float timeUntilClear = float.MaxValue;
		private readonly Queue<int> inputs = new Queue<int>();
		private bool hasInitialized;
		/// <summary>
		/// Starts with an empty handler, so Invoke needs no null check.
		/// </summary>
		public static event Action<string> PlayerDialedEvent = _ => { };

		/// <summary>
		/// Maps both the top-row key and the keypad key to the same digit.
		/// </summary>
		private static readonly (KeyCode[], int)[] KeycodeToInputLookup = {
			(new[] {KeyCode.Alpha0, KeyCode.Keypad0}, 0),
			(new[] {KeyCode.Alpha1, KeyCode.Keypad1}, 1),
			(new[] {KeyCode.Alpha2, KeyCode.Keypad2}, 2),
			(new[] {KeyCode.Alpha3, KeyCode.Keypad3}, 3),
			(new[] {KeyCode.Alpha4, KeyCode.Keypad4}, 4),
			(new[] {KeyCode.Alpha5, KeyCode.Keypad5}, 5),
			(new[] {KeyCode.Alpha6, KeyCode.Keypad6}, 6),
			(new[] {KeyCode.Alpha7, KeyCode.Keypad7}, 7),
			(new[] {KeyCode.Alpha8, KeyCode.Keypad8}, 8),
			(new[] {KeyCode.Alpha9, KeyCode.Keypad9}, 9)
		};

		public void AllowDialing(bool value) => allowDialing = value;

		private void Update()
		{
			Keyboard keyboard = ReInput.controllers.Keyboard;
			if (!allowDialing || keyboard == null || !GameContext.CanDialNumbers || phonebook == null)
			{
				return;
			}

			// Takes the smaller of scaled and unscaled time. When timeScale is 0 the countdown
			// does not advance. It also stops while any guard above returns early.
			timeUntilClear -= Mathf.Min(Time.deltaTime, Time.unscaledDeltaTime);

			foreach (var (keyCodes, index) in KeycodeToInputLookup)
			{
				// The break below limits this to one digit per frame; if several digit keys go
				// down together, the lowest digit wins.
				if (keyCodes.Any(keyCode => keyboard.GetKeyDown(keyCode)))
				{
					InputNumber(index);
					if (hasInitialized)
					{
						// On the press that completes the first seven digits, hasInitialized is
						// still false here, so that digit plays no tone.
						PlayDialAudio(index);
					}
					SubmitInput(notifyOnFail: true);
					break;
				}
			}

			if (timeUntilClear <= 0f)
			{
				ClearInput();
				hasInitialized = false;
			}
		}

		private static void PlayDialAudio(int number)
		{
			EventInstance instance = RuntimeManager.CreateInstance(DialEventRef);
			instance.setParameterByName("Dial_Number", number, true);
			instance.start();
			instance.release();
		}

		private void InputNumber(int index)
		{
			// Drops the oldest digits to keep a sliding window of the latest seven. An eighth
			// press turns 1234567 into 2345678.
			while (inputs.Count >= 7)
			{
				inputs.Dequeue();
			}
			inputs.Enqueue(Mathf.Clamp(index, 0, 9));
			timeUntilClear = ClearDialAfterSeconds;
		}

		private void SubmitInput(bool notifyOnFail)
		{
			// Before initialization, digits are never looked up. Reaching seven digits only arms
			// the dialer and empties the queue.
			if (!hasInitialized)
			{
				if (inputs.Count >= 7)
				{
					AudioEvent.PlayOneShotIfDefined("event:/UI/Overlays/Froggy_Calls/FroggyCall_Initialize");
					hasInitialized = true;
					ClearInput();
				}
				return;
			}

			bool submitted = false;
			// The lookup runs after every digit with whatever is queued, so a match can happen
			// before seven digits are entered.
			foreach (Phonebook.Number numberData in phonebook.GetMatchingNumbers(GetDialedNumber()))
			{
				PlayerDialedEvent.Invoke(numberData.OnDialEventIdentifier);
				submitted = true;
			}

			// On a miss the digits stay queued, so the next key press extends the same attempt.
			if (submitted)
			{
				ClearInput();
			}

			if (debugDials && notifyOnFail && !submitted)
			{
				Debug.Log("No number found for " + Phonebook.Number.NumberToString(GetDialedNumber()));
			}
		}

		private void ClearInput()
		{
			inputs.Clear();
			timeUntilClear = float.MaxValue;
		}

		/// <summary>
		/// Builds the number with the oldest digit first: queue 5,5,5,1,2,3 gives 555123. Leading
		/// zeros vanish, so 0,1,2 gives 12. Seven digits always fit in a ulong.
		/// </summary>
		private ulong GetDialedNumber()
		{
			ulong number = 0;

			foreach (var digit in inputs)
			{
				number *= 10;
				number += (ulong) (digit % 10);
			}
			return number;
		}
	}
}
