/*
 * Produces strings of distinct random digits drawn from a pool of whole numbers inside 1–9. Each
 * call reshuffles the shared pool and reads off a prefix of it, reusing one StringBuilder and one
 * Random across calls.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Random = System.Random;

namespace ObraNex.ENA4
{
	public class CorruptNumberGenerator
	{

		private readonly List<int> values = new List<int>();

		private readonly StringBuilder stringBuilder = new StringBuilder();
		private readonly Random random = new Random();
		
		public CorruptNumberGenerator(int min = 1, int max = 9)
		{
			// The bounds are clamped to 1–9, and max is never below min. For example, min 0 and
			// max 12 give the pool 1..9, while min 5 and max 3 give the pool {5}.
			min = Mathf.Clamp(min, 1, 9);
			max = Mathf.Clamp(max, min, 9);
			
			for (var i = min; i <= max; i++)
			{
				values.Add(i);
			}
			
			stringBuilder.EnsureCapacity(values.Count);
			
			ShuffleValues();
		}

		public string GetRandomSeries(int length)
		{
			// Length is capped at the pool size, so no digit repeats. For a 1..9 pool, a request
			// for 12 returns 9 digits, and a request of 0 or less returns an empty string.
			length = Mathf.Clamp(length, 0, values.Count);
			if (length <= 0) return string.Empty;
			
			ShuffleValues();
			
			stringBuilder.Clear();
			for (var i = 0; i < length && i < values.Count; i++)
			{
				stringBuilder.Append(values[i]);
			}

			var result = stringBuilder.ToString();
			stringBuilder.Clear();

			return result;
		}

		private void ShuffleValues()
		{
			for (var i = 0; i < values.Count; i++)
			{
				// Each position is swapped with a random index drawn from the whole list.
				var swapIndex = random.Next(0, values.Count);
				(values[swapIndex], values[i]) = (values[i], values[swapIndex]);
			}
		}
	}
}
