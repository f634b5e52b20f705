// Stand-in for Rewired's per-frame input state (Rewired): one value set by the host, seen from the next frame on.
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// A value set during frame N (or before the next Step) is seen from frame N+1; Down/Up hold for
	/// that one frame only. Positive values press the button, negative ones the negative button.
	/// Repeating fires on the press, then every <see cref="RepeatInterval"/> s once held for <see cref="RepeatDelay"/> s.
	/// </summary>
	internal class InputValue
	{
		public const float RepeatDelay = 0.5f;
		public const float RepeatInterval = 0.1f;

		private float value;
		private float previous;
		private int changeFrame = -1;
		private readonly float[] pressTime = new float[2];
		private readonly int[] repeatTick = { -1, -1 };
		private readonly int[] repeatFrame = { -1, -1 };
		private readonly bool[] repeatResult = new bool[2];

		private void Normalize()
		{
			// The host loop was reset (frame counter went back): the last value is simply current.
			if (Time.frameCount < changeFrame)
			{
				previous = value;
				changeFrame = -1;
			}
		}

		public void Set(float newValue)
		{
			Normalize();
			int frame = Time.frameCount;
			if (changeFrame != frame)
			{
				previous = value;
				changeFrame = frame;
			}
			if (newValue > 0f && !(value > 0f))
			{
				pressTime[0] = Time.unscaledTime;
				repeatTick[0] = -1;
			}
			if (newValue < 0f && !(value < 0f))
			{
				pressTime[1] = Time.unscaledTime;
				repeatTick[1] = -1;
			}
			value = newValue;
		}

		public float Value
		{
			get
			{
				Normalize();
				return Time.frameCount > changeFrame ? value : previous;
			}
		}

		private static bool Pressed(float v, bool negative) => negative ? v < 0f : v > 0f;

		public bool Held(bool negative) => Pressed(Value, negative);

		public bool Down(bool negative)
		{
			Normalize();
			return Time.frameCount == changeFrame + 1 && Pressed(value, negative) && !Pressed(previous, negative);
		}

		public bool Up(bool negative)
		{
			Normalize();
			return Time.frameCount == changeFrame + 1 && !Pressed(value, negative) && Pressed(previous, negative);
		}

		public bool Repeating(bool negative)
		{
			if (Down(negative))
			{
				return true;
			}
			if (!Held(negative))
			{
				return false;
			}
			int index = negative ? 1 : 0;
			if (repeatFrame[index] == Time.frameCount)
			{
				return repeatResult[index];
			}
			float held = Time.unscaledTime - pressTime[index];
			int tick = held < RepeatDelay ? -1 : (int)((held - RepeatDelay) / RepeatInterval);
			repeatResult[index] = tick > repeatTick[index];
			repeatTick[index] = tick;
			repeatFrame[index] = Time.frameCount;
			return repeatResult[index];
		}
	}
}
