/*
 * Holds a list of phone numbers, each tied to a dial event identifier, and finds the ones that a
 * dialed value ends with. Numbers are compared as decimal strings cut to their last seven digits,
 * and each entry caches its own string form.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObraNex.ENA4
{
	[CreateAssetMenu(fileName = "Phonebook", menuName = "ENA Dream BBQ/Phonebook")]
	public class Phonebook : ScriptableObject
	{
		public const byte PhoneNumberLength = 7;
		/// <summary>
		/// Equals 10^7 = 10,000,000, so taking a number modulo this value keeps its last seven
		/// digits.
		/// </summary>
		private static readonly ulong PhoneNumberModValue = GetModValue(PhoneNumberLength);

		[SerializeField]
		private Number[] numbers = new Number[0];

		public IEnumerable<Number> GetMatchingNumbers(ulong value)
		{
			// An entry matches when the dialed digits end with its digits, so entry 123 matches a
			// dial of 4560123.
			string valueString = Number.NumberToString(value);
			foreach (var number in numbers.Where(number => number.CheckAtTailOf(valueString)))
			{
				yield return number;
			}
		}

		private static ulong GetModValue(byte length)
		{
			ulong value = 1;
			for (int i = 0; i < length; i++) value *= 10;
			return value;
		}

		[System.Serializable]
		public class Number
		{
			[Tooltip("Invokes events with this identifier when the player dials this number.")]
			[SerializeField, LookupTableKey]
			private string onDialEventIdentifier = "dial_id";

			[Tooltip("The number that the player must dial to target this event.")]
			[SerializeField]
			private ulong numberValue = 123;

			/// <summary>
			/// The string cache is rebuilt whenever numberValue differs from the value it was built
			/// from, so inspector edits are picked up.
			/// </summary>
			private ulong? cachedStringNumber;
			private string cachedString;

			public string OnDialEventIdentifier => onDialEventIdentifier;

			public override string ToString()
			{
				if (cachedStringNumber == numberValue) return cachedString;
				cachedStringNumber = numberValue;
				cachedString = NumberToString(numberValue);
				return cachedString;
			}

			public bool NumberEquals(ulong number)
			{
				return NumberEquals(NumberToString(number));
			}

			public bool NumberEquals(string numberString)
			{
				return string.Equals(ToString(), numberString, System.StringComparison.OrdinalIgnoreCase);
			}

			public bool CheckAtTailOf(string numberString)
			{
				return numberString.EndsWith(ToString(), System.StringComparison.OrdinalIgnoreCase);
			}

			public static string NumberToString(ulong number)
			{
				// Leading digits beyond seven and leading zeros are lost: 5551234567 becomes
				// 1234567, and 0012345 becomes 12345.
				return (number % PhoneNumberModValue).ToString();
			}

			/// <summary>
			/// Returns the digit at index, counting from the ones place; index 2 of 4567 is (4567 /
			/// 100) % 10 = 5.
			/// </summary>
			private static char GetDigitAtIndex(ulong number, byte index)
			{
				switch ((number / GetModValue(index)) % 10)
				{
					case 1:
						return '1';
					case 2:
						return '2';
					case 3:
						return '3';
					case 4:
						return '4';
					case 5:
						return '5';
					case 6:
						return '6';
					case 7:
						return '7';
					case 8:
						return '8';
					case 9:
						return '9';
					default:
						return '0';
				}
			}
		}
	}
}
