using System;
using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// A first-person rotation: the yaw of the body and the pitch of the camera, in degrees.
	/// Quaternion.Euler(cameraAngle, playerRotation, 0) gives the look rotation back.
	/// </summary>
	[Serializable]
	public struct RotationValue
	{
		public float playerRotation;
		public float cameraAngle;

		public static RotationValue Zero => new RotationValue(0f, 0f);

		public RotationValue(float playerRotation, float cameraAngle)
		{
			this.playerRotation = playerRotation;
			this.cameraAngle = cameraAngle;
		}

		/// <summary>
		/// Roll can't be expressed, so a forward that was rolled gives only its yaw and pitch.
		/// Looking straight up or down keeps a yaw of 0.
		/// </summary>
		public static RotationValue GetRotationValueFromForward(Vector3 forward)
		{
			forward = forward.normalized;
			// Positive pitch looks down in Unity, so a forward with y = -1 gives 90.
			float cameraAngle = -Mathf.Asin(Mathf.Clamp(forward.y, -1f, 1f)) * Mathf.Rad2Deg;
			return new RotationValue(GetPlayerRotationFromForward(forward), cameraAngle);
		}

		/// <summary>
		/// The yaw of a direction: 0 along +z, 90 along +x.
		/// </summary>
		public static float GetPlayerRotationFromForward(Vector3 forward)
		{
			return Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
		}
	}
}
