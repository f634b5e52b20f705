/*
 * Spins the transform at a constant rate in degrees per second on each axis. Each axis's rate is
 * drawn at start from its own range and may have its sign flipped at random. RandomizeValue can be
 * called again to draw new rates, and Update applies them scaled by frame time.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
	public class RandomizedRotationAnimator : MonoBehaviour
	{
		[System.Serializable]
		private class RandomAngle
		{
			[SerializeField, MinMaxSlider(-720f, 720f)]
			private Vector2 randRange;

			[SerializeField, Tooltip("When true will have a 50% change to invert the sign on the range.")]
			private bool randomizeDirection;

			public float GetRandomValue()
			{
				float value = Random.Range(randRange.x, randRange.y);

				if (randomizeDirection)
				{
					if (Random.Range(0f, 1f) < 0.5f)
					{
						// With a range of 30 to 60, the result falls either in 30 to 60 or in -60
						// to -30.
						value = -value;
					}
				}

				return value;
			}
		}

		[DisableDropdown, SerializeField]
		private RandomAngle randXRange;
		[DisableDropdown, SerializeField]
		private RandomAngle randYRange;
		[DisableDropdown, SerializeField]
		private RandomAngle randZRange;

		private Vector3 spinValue;

		private void Start()
		{
			RandomizeValue();
		}

		private void Update()
		{
			transform.Rotate(spinValue * Time.deltaTime);
		}

		public void RandomizeValue()
		{
			spinValue = new Vector3(
				randXRange.GetRandomValue(), 
				randYRange.GetRandomValue(), 
				randZRange.GetRandomValue());
		}
	}
}
