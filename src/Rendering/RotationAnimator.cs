/*
 * Rotates the transform by spinAmount degrees per second. Timer mode rebuilds the local rotation
 * from the starting Euler angles plus elapsed time, while Incremental mode adds each frame's step
 * to the current rotation.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
	public class RotationAnimator : MonoBehaviour
	{
		private enum Mode
		{
			Timer,
			Incremental
		}

		[SerializeField]
		private Mode mode;

		[SerializeField, Tooltip("The amount the transform will rotate every second (in degrees)")]
		private Vector3 spinAmount;

		private Vector3 baseOffset;
		private float timer;

		private void Start()
		{
			baseOffset = transform.localRotation.eulerAngles;
		}

		private void Update()
		{
			switch (mode)
			{
				case Mode.Timer:
					timer += Time.deltaTime;
					// Each frame this overwrites the local rotation, so rotation applied by other
					// code does not accumulate in Timer mode.
					transform.localRotation = Quaternion.Euler(baseOffset + spinAmount * timer);
					break;

				case Mode.Incremental:
					transform.Rotate(spinAmount * Time.deltaTime, Space.Self);
					break;

				default:
					throw new System.ArgumentOutOfRangeException();
			}
		}
	}
}
