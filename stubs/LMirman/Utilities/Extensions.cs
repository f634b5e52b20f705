// Stand-in for the extension methods (LMirman.Utilities) that the game calls.
using System.Collections.Generic;
using UnityEngine;

namespace LMirman.Utilities
{
	public static class ColorExtensions
	{
		public static Color SetA(this Color color, float alpha)
		{
			color.a = alpha;
			return color;
		}

		/// <summary>Moves each channel toward the target by at most maxDelta.</summary>
		public static Color MoveTowards(this Color color, Color target, float maxDelta)
		{
			return new Color(
				Mathf.MoveTowards(color.r, target.r, maxDelta),
				Mathf.MoveTowards(color.g, target.g, maxDelta),
				Mathf.MoveTowards(color.b, target.b, maxDelta),
				Mathf.MoveTowards(color.a, target.a, maxDelta));
		}

		public static Color MoveTowardsAlpha(this Color color, float alpha, float maxDelta)
		{
			color.a = Mathf.MoveTowards(color.a, alpha, maxDelta);
			return color;
		}
	}

	public static class CollectionExtensions
	{
		public static bool InBounds<T>(this IList<T> list, int index) => list != null && index >= 0 && index < list.Count;

		public static bool InBounds<T>(this int index, IList<T> list) => list.InBounds(index);
	}

	public static class VectorExtensions
	{
		/// <summary>The vector turned counter-clockwise by the given degrees.</summary>
		public static Vector2 Rotate(this Vector2 vector, float degrees)
		{
			float radians = degrees * Mathf.Deg2Rad;
			float sin = Mathf.Sin(radians);
			float cos = Mathf.Cos(radians);
			return new Vector2(vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos);
		}
	}
}
