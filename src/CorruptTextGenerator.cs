/*
 * Builds strings from a small set of phonetic glyphs. Each pick swaps the chosen glyph out of the
 * pool for the one returned last, so a glyph is never returned twice in a row.
 */
using System;
using System.Text;
using JetBrains.Annotations;

namespace ObraNex.ENA4
{
	[PublicAPI]
	public class CorruptTextGenerator
	{
		/// <summary>
		/// Holds the glyph returned most recently; it sits outside the pool until the next pick
		/// swaps it back in.
		/// </summary>
		private char lastChar = 'ə';
		
		private readonly char[] corruptChars = {'ɜ', 'ɞ', 'ɢ', 'ɣ', 'ɥ'};

		private readonly Random random = new Random();
		private readonly StringBuilder stringBuilder = new StringBuilder();

		public char GetRandomChar()
		{
			var index = random.Next(0, corruptChars.Length);
			(corruptChars[index], lastChar) = (lastChar, corruptChars[index]);
			return lastChar;
		}
		
		public string GetRandomSeries(int length)
		{
			if (length <= 0) return string.Empty;
			
			stringBuilder.Clear();
			stringBuilder.EnsureCapacity(length);

			// Appends one glyph per pass until the requested length is reached.
			while (stringBuilder.Length < length)
			{
				stringBuilder.Append(GetRandomChar());	
			}
			
			var result = stringBuilder.ToString();
			stringBuilder.Clear();
			
			return result;
		}


	}
}
