// Stand-in for UnityEngine.AnimationCurve, Keyframe and Gradient (UnityEngine): real Hermite curves and colour gradients.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Keyframe and AnimationCurve evaluate a curve by cubic Hermite interpolation between the two
	/// keys around the time, and hold the end values outside the key range. The keys setter sorts
	/// by time so Evaluate can scan forward. Gradient blends colour and alpha keys separately
	/// through one shared scan, and steps instead of lerping in Fixed mode.
	/// </summary>
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			inTangent = 0f;
			outTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class AnimationCurve
	{
		[SerializeField]
		[JsonProperty("keys")]
		private Keyframe[] m_Keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public AnimationCurve()
		{
			m_Keys = new Keyframe[0];
		}

		public Keyframe[] keys
		{
			get => (Keyframe[])(m_Keys ?? new Keyframe[0]).Clone();
			set
			{
				List<Keyframe> list = new List<Keyframe>(value ?? new Keyframe[0]);
				list.Sort((a, b) => a.time.CompareTo(b.time));
				m_Keys = list.ToArray();
			}
		}

		public int length => m_Keys == null ? 0 : m_Keys.Length;

		public float Evaluate(float time)
		{
			if (m_Keys == null || m_Keys.Length == 0)
			{
				return 0f;
			}
			Keyframe first = m_Keys[0];
			Keyframe last = m_Keys[m_Keys.Length - 1];
			if (time <= first.time)
			{
				return first.value;
			}
			if (time >= last.time)
			{
				return last.value;
			}
			int index = 0;
			while (index < m_Keys.Length - 2 && time >= m_Keys[index + 1].time)
			{
				index++;
			}
			Keyframe k0 = m_Keys[index];
			Keyframe k1 = m_Keys[index + 1];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k1.value;
			}
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
		{
			return Linear(timeStart, value, timeEnd, value);
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	/// <summary>
	/// Mode 0, the field's default, has no name here, unlike Unity's GradientMode.Blend;
	/// EvaluateKeys treats every mode other than Fixed as linear blending.
	/// </summary>
	public enum GradientMode
	{
		Fixed = 1
	}

	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class Gradient
	{
		[SerializeField]
		[JsonProperty("colorKeys")]
		private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

		[SerializeField]
		[JsonProperty("alphaKeys")]
		private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		[SerializeField]
		[JsonProperty("mode")]
		private GradientMode m_Mode;

		public Color Evaluate(float time)
		{
			Color color = Color.white;
			if (m_ColorKeys != null && m_ColorKeys.Length > 0)
			{
				color = EvaluateKeys(m_ColorKeys.Length, i => m_ColorKeys[i].time, i => (Vector4)m_ColorKeys[i].color, time);
			}
			float alpha = 1f;
			if (m_AlphaKeys != null && m_AlphaKeys.Length > 0)
			{
				alpha = EvaluateKeys(m_AlphaKeys.Length, i => m_AlphaKeys[i].time, i => new Vector4(m_AlphaKeys[i].alpha, 0f, 0f, 0f), time).x;
			}
			color.a = alpha;
			return color;
		}

		private Vector4 EvaluateKeys(int count, Func<int, float> timeOf, Func<int, Vector4> valueOf, float time)
		{
			if (time <= timeOf(0))
			{
				return valueOf(0);
			}
			for (int i = 1; i < count; i++)
			{
				if (time <= timeOf(i))
				{
					if (m_Mode == GradientMode.Fixed)
					{
						return valueOf(i);
					}
					float span = timeOf(i) - timeOf(i - 1);
					float t = span > 0f ? (time - timeOf(i - 1)) / span : 1f;
					return Vector4.Lerp(valueOf(i - 1), valueOf(i), t);
				}
			}
			return valueOf(count - 1);
		}
	}
}
