using System;
using UnityEngine;
using Random = System.Random;

namespace ObraNex.ENA4
{
	public static class SaveRandomizer
	{
		private static readonly Random Generator;
		
		static SaveRandomizer()
		{
			// Seeded from the clock only for new save hashes; seeded rolls never use this
			// generator.
			Generator = new Random(Convert.ToInt32(DateTime.UtcNow.Ticks % int.MaxValue));
		}

		public static double GetChanceRollValue(int baseHash, string id) => GetRandomInstance(baseHash, id).NextDouble();

		public static bool GetChance(int baseHash, string id, float odds) => GetRandomInstance(baseHash, id).NextDouble() <= odds;

		public static Random GetRandomInstance(int baseHash, string id) => new Random(IdentifyHash(baseHash, id));
		
		public static int GetArrayIndex(int baseHash, string id, int arraySize)
		{
			if (arraySize <= 1)
			{
				return 0;
			}
			
			// The clamp covers a roll of exactly 1.0 after the float cast; for example a roll of
			// 0.73 with size 4 gives index 2.
			return Mathf.Clamp(Mathf.FloorToInt((float)GetChanceRollValue(baseHash, id) * arraySize), 0, arraySize - 1);
		}
        
        /// <summary>
        /// A deterministic hash code implementation. This is much more useful for things like determining chance rolls than the default GetHashCode implementation as the hash is guaranteed to always return the same value for a given string across any instance.
        /// </summary>
        /// <param name="str">The string to hash</param>
        /// <returns>The hash</returns>
        public static int GetStableHashCode(this string str)
        {
	        str ??= string.Empty;
	        // Case and surrounding spaces are ignored, so "Door" and " door " produce the same
	        // seed.
	        str = str.ToLowerInvariant().Trim(' ');
            
	        int hash1 = 5381;
	        int hash2 = hash1;

	        // Characters alternate between two accumulators, and hashing stops at the first NUL.
	        for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
	        {
		        hash1 = ((hash1 << 5) + hash1) ^ str[i];
		        if (i == str.Length - 1 || str[i + 1] == '\0')
			        break;
		        hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
	        }
                    
	        unchecked
	        {
		        return hash1 + (hash2 * 1566083941);
	        }
        }

        public static int GetRandomSeed(int baseHash, string id) => IdentifyHash(baseHash, id);
        
        /// <summary>
        /// Integer addition; with unchecked default overflow it wraps instead of throwing.
        /// </summary>
        public static int IdentifyHash(this int baseHash, string id) => baseHash + GetStableHashCode(id);

        public static int GetAbsolutelyRandomValue() => Generator.Next();
	}
}
