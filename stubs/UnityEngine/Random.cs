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

		public static State state
		{
			get => current;
			set => current = value;
		}

		public static void InitState(int seed)
		{
			current = Seed(seed);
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

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float angle = Range(0f, 2f * Mathf.PI);
				float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, 2f * Mathf.PI);
				float r = Mathf.Sqrt(value);
				return new Vector2(r * Mathf.Cos(angle), r * Mathf.Sin(angle));
			}
		}

		public static Quaternion rotation
		{
			get
			{
				float u1 = value;
				float u2 = value * 2f * Mathf.PI;
				float u3 = value * 2f * Mathf.PI;
				float a = Mathf.Sqrt(1f - u1);
				float b = Mathf.Sqrt(u1);
				return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
			}
		}

		public static Quaternion rotationUniform => rotation;

		public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);

		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
		{
			Color c = Color.HSVToRGB(Range(hueMin, hueMax), Range(saturationMin, saturationMax), Range(valueMin, valueMax));
			c.a = Range(alphaMin, alphaMax);
			return c;
		}
	}
}
