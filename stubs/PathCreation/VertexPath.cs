// Stand-in for Path Creator's VertexPath (PathCreation): a Bézier path sampled into vertices, queried by real math.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
	/// <summary>
	/// Vertices are kept in the path's local space and turned into world space through the
	/// transform at each query, so moving the path object moves the path. Times run 0..1 by
	/// distance along the path.
	/// </summary>
	public class VertexPath
	{
		private const float SampleSpacing = 0.05f;

		public readonly Vector3[] localPoints;
		public readonly Vector3[] localTangents;
		public readonly Vector3[] localNormals;
		public readonly float[] times;
		public readonly float[] cumulativeLengthAtEachVertex;
		public readonly float length;
		public readonly bool isClosedLoop;
		private readonly Transform transform;

		public VertexPath(BezierPath bezierPath, Transform transform)
		{
			this.transform = transform;
			isClosedLoop = bezierPath.IsClosed;
			int segments = Math.Max(1, bezierPath.NumSegments);
			List<Vector3> points = new List<Vector3>();
			List<Vector3> tangents = new List<Vector3>();
			for (int s = 0; s < segments; s++)
			{
				Vector3[] p = bezierPath.GetPointsInSegment(s);
				float estimate = (p[1] - p[0]).magnitude + (p[2] - p[1]).magnitude + (p[3] - p[2]).magnitude;
				// Vertices here are spaced by the control polygon's length, about SampleSpacing
				// apart, with 10 to 1000 steps per segment; an estimate of 2 gives 40 steps. Path
				// Creator's VertexPath instead adds vertices where the curve turns past an angle
				// error.
				int steps = Math.Min(1000, Math.Max(10, (int)Math.Ceiling(estimate / SampleSpacing)));
				for (int i = s == 0 ? 0 : 1; i <= steps; i++)
				{
					float t = i / (float)steps;
					points.Add(BezierPath.Evaluate(p, t));
					Vector3 tangent = BezierPath.Derivative(p, t);
					if (tangent.sqrMagnitude < 1e-12f)
					{
						tangent = p[3] - p[0];
					}
					tangents.Add(tangent.normalized);
				}
			}
			localPoints = points.ToArray();
			localTangents = tangents.ToArray();
			localNormals = new Vector3[localPoints.Length];
			cumulativeLengthAtEachVertex = new float[localPoints.Length];
			times = new float[localPoints.Length];
			for (int i = 0; i < localPoints.Length; i++)
			{
				// Each normal is built from its own tangent and world up, or world forward when
				// the tangent is vertical, so no twist is carried along the path. In the xyz
				// space, Path Creator uses rotation-minimising normals instead.
				localNormals[i] = NormalOf(localTangents[i]);
				if (i > 0)
				{
					cumulativeLengthAtEachVertex[i] = cumulativeLengthAtEachVertex[i - 1] + (localPoints[i] - localPoints[i - 1]).magnitude;
				}
			}
			length = cumulativeLengthAtEachVertex[localPoints.Length - 1];
			for (int i = 0; i < times.Length; i++)
			{
				times[i] = length > 0f ? cumulativeLengthAtEachVertex[i] / length : i / (float)Math.Max(1, times.Length - 1);
			}
		}

		public Vector3 GetPoint(int index) => ToWorld(localPoints[index]);

		public Vector3 GetPointAtDistance(float dst, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop) => GetPointAtTime(dst / Safe(length), endOfPathInstruction);

		public Quaternion GetRotationAtDistance(float dst, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop) => GetRotation(dst / Safe(length), endOfPathInstruction);

		public Vector3 GetPointAtTime(float t, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
		{
			Locate(t, endOfPathInstruction, out int a, out int b, out float f);
			return ToWorld(Lerp(localPoints[a], localPoints[b], f));
		}

		public Vector3 GetDirection(float t, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
		{
			Locate(t, endOfPathInstruction, out int a, out int b, out float f);
			return DirectionToWorld(Lerp(localTangents[a], localTangents[b], f));
		}

		public Vector3 GetNormal(float t, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
		{
			Locate(t, endOfPathInstruction, out int a, out int b, out float f);
			return DirectionToWorld(Lerp(localNormals[a], localNormals[b], f));
		}

		public Quaternion GetRotation(float t, EndOfPathInstruction endOfPathInstruction = EndOfPathInstruction.Loop)
		{
			return Quaternion.LookRotation(GetDirection(t, endOfPathInstruction), GetNormal(t, endOfPathInstruction));
		}

		public Vector3 GetClosestPointOnPath(Vector3 worldPoint)
		{
			return GetPointAtTime(GetClosestTimeOnPath(worldPoint), EndOfPathInstruction.Stop);
		}

		/// <summary>The time (0..1) of the point of the path nearest to a world point.</summary>
		public float GetClosestTimeOnPath(Vector3 worldPoint)
		{
			if (localPoints.Length < 2)
			{
				return 0f;
			}
			float bestDistance = float.MaxValue;
			float bestTime = 0f;
			Vector3 previous = GetPoint(0);
			for (int i = 1; i < localPoints.Length; i++)
			{
				Vector3 current = GetPoint(i);
				Vector3 segment = current - previous;
				float sqr = segment.sqrMagnitude;
				float f = sqr > 0f ? Mathf.Clamp01(Vector3.Dot(worldPoint - previous, segment) / sqr) : 0f;
				float distance = (previous + segment * f - worldPoint).sqrMagnitude;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					bestTime = times[i - 1] + (times[i] - times[i - 1]) * f;
				}
				previous = current;
			}
			return bestTime;
		}

		public float GetClosestDistanceAlongPath(Vector3 worldPoint)
		{
			return GetClosestTimeOnPath(worldPoint) * length;
		}

		private void Locate(float t, EndOfPathInstruction endOfPathInstruction, out int a, out int b, out float f)
		{
			switch (endOfPathInstruction)
			{
				case EndOfPathInstruction.Loop:
					if (t < 0f)
					{
						t += (float)Math.Ceiling(Math.Abs(t));
					}
					t %= 1f;
					break;
				case EndOfPathInstruction.Reverse:
					t = Mathf.PingPong(t, 1f);
					break;
				default:
					t = Mathf.Clamp01(t);
					break;
			}
			int last = times.Length - 1;
			if (last <= 0)
			{
				a = b = 0;
				f = 0f;
				return;
			}
			int low = 0;
			int high = last;
			while (high - low > 1)
			{
				int middle = (low + high) / 2;
				if (times[middle] <= t)
				{
					low = middle;
				}
				else
				{
					high = middle;
				}
			}
			a = low;
			b = high;
			float span = times[b] - times[a];
			f = span > 0f ? Mathf.Clamp01((t - times[a]) / span) : 0f;
		}

		private static Vector3 NormalOf(Vector3 tangent)
		{
			Vector3 right = Vector3.Cross(Vector3.up, tangent);
			if (right.sqrMagnitude < 1e-8f)
			{
				right = Vector3.Cross(Vector3.forward, tangent);
			}
			return Vector3.Cross(tangent, right.normalized).normalized;
		}

		private static Vector3 Lerp(Vector3 a, Vector3 b, float f) => a + (b - a) * f;

		private static float Safe(float value) => value > 0f ? value : 1f;

		private Vector3 ToWorld(Vector3 local) => transform != null ? transform.TransformPoint(local) : local;

		private Vector3 DirectionToWorld(Vector3 local) => transform != null ? transform.TransformDirection(local) : local;
	}
}
