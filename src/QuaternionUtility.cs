/*
 * Damps a quaternion toward a target by smoothing its four components as a 4D vector and
 * renormalizing the result. It then strips the part of the velocity that points along the result,
 * so the velocity stays tangent to the unit sphere.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
	public static class QuaternionUtility
	{
		public static Quaternion SmoothDamp(Quaternion current, Quaternion target, ref Quaternion derivative, float time)
		{
			// While time is stopped, the rotation and the velocity are left as they are.
			if (Time.deltaTime < Mathf.Epsilon) return current;
			
			// q and −q are the same rotation; flipping the target into the current rotation's
			// hemisphere makes the damping take the shorter arc.
			var dot = Quaternion.Dot(current, target) > 0.0 ? 1f : -1f;
			target.x *= dot;
			target.y *= dot;
			target.z *= dot;
			target.w *= dot;
			var result = new Vector4(
				MathExtensions.SmoothDamp(current.x, target.x, ref derivative.x, time),
				MathExtensions.SmoothDamp(current.y, target.y, ref derivative.y, time),
				MathExtensions.SmoothDamp(current.z, target.z, ref derivative.z, time),
				MathExtensions.SmoothDamp(current.w, target.w, ref derivative.w, time)).normalized;
			// Removing the derivative's projection onto the normalized result leaves only the
			// motion along the sphere's surface.
			var vector4 = Vector4.Project(new Vector4(derivative.x, derivative.y, derivative.z, derivative.w), result);
			derivative.x -= vector4.x;
			derivative.y -= vector4.y;
			derivative.z -= vector4.z;
			derivative.w -= vector4.w;
			
			return new Quaternion(result.x, result.y, result.z, result.w);
		}
	}
}
