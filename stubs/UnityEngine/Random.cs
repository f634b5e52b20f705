// Stand-in for UnityEngine.Random (UnityEngine): xorshift128 generator with Unity's range rules.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		[JsonObject(MemberSerialization.Fields)]
		public struct State
		{
			public uint s0;
			public uint s1;
			public uint s2;
			public uint s3;
		}

		private static State current = Seed(Environment.TickCount);

		private static State Seed(int seed)
		{
			State s = new State();
			unchecked
			{
				s.s0 = (uint)seed;
				s.s1 = s.s0 * 1812433253u + 1u;
				s.s2 = s.s1 * 1812433253u + 1u;
				s.s3 = s.s2 * 1812433253u + 1u;
			}
			return s;
		}

		private static uint NextUInt()
		{
			unchecked
			{
				uint t = current.s0 ^ (current.s0 << 11);
				current.s0 = current.s1;
				current.s1 = current.s2;
				current.s2 = current.s3;
				current.s3 = current.s3 ^ (current.s3 >> 19) ^ t ^ (t >> 8);
				return current.s3;
			}
		}

		public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive)
			{
				return (int)(minInclusive + NextUInt() % (uint)((long)maxExclusive - minInclusive));
			}
			if (minInclusive > maxExclusive)
			{
				return (int)(minInclusive - NextUInt() % (uint)((long)minInclusive - maxExclusive));
			}
			return minInclusive;
		}
	}
}
