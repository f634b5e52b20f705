// Stand-in for Path Creator's BezierPath (PathCreation): anchors and control points of a cubic Bézier path.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathCreation
{
	public enum EndOfPathInstruction
	{
		Loop,
		Reverse,
		Stop
	}

	/// <summary>
	/// Serialized as { "points": [...], "isClosed": bool }. points run anchor, control, control, anchor, …
	/// (3n+1 points when open, 3n when closed); a list of any other length is taken as anchors only and
	/// the control points are placed automatically.
	/// </summary>
	[Serializable]
	public class BezierPath
	{
		private const float AutoControlLength = 0.3f;

		[SerializeField] private List<Vector3> points = new List<Vector3>();
		[SerializeField] private bool isClosed;

		public BezierPath()
			: this(Vector3.zero)
		{
		}

		/// <summary>A default three-anchor curve around the centre.</summary>
		public BezierPath(Vector3 centre, bool isClosed = false)
			: this(new[] { centre + new Vector3(-2f, 0f, 0f), centre + new Vector3(0f, 0f, 2f), centre + new Vector3(2f, 0f, 0f) }, isClosed)
		{
		}

		public BezierPath(IEnumerable<Vector3> anchors, bool isClosed = false)
		{
			this.isClosed = isClosed;
			points = AutoControls(new List<Vector3>(anchors), isClosed);
		}

		public bool IsClosed => isClosed;

		public int NumSegments => Math.Max(0, isClosed ? Full.Count / 3 : (Full.Count - 1) / 3);

		/// <summary>The four points of one cubic segment.</summary>
		public Vector3[] GetPointsInSegment(int segmentIndex)
		{
			List<Vector3> full = Full;
			int i = segmentIndex * 3;
			return new[] { full[i], full[i + 1], full[i + 2], full[(i + 3) % full.Count] };
		}

		private List<Vector3> Full
		{
			get
			{
				if (points == null)
				{
					points = new List<Vector3>();
				}
				bool complete = points.Count > 0 && (isClosed ? points.Count % 3 == 0 : points.Count % 3 == 1) && points.Count > 1;
				if (!complete)
				{
					points = AutoControls(points, isClosed);
				}
				return points;
			}
		}

		internal static Vector3 Evaluate(Vector3[] p, float t)
		{
			float u = 1f - t;
			return p[0] * (u * u * u) + p[1] * (3f * u * u * t) + p[2] * (3f * u * t * t) + p[3] * (t * t * t);
		}

		internal static Vector3 Derivative(Vector3[] p, float t)
		{
			float u = 1f - t;
			return (p[1] - p[0]) * (3f * u * u) + (p[2] - p[1]) * (6f * u * t) + (p[3] - p[2]) * (3f * t * t);
		}

		/// <summary>Interleaves anchors with control points set along each anchor's mean direction.</summary>
		private static List<Vector3> AutoControls(List<Vector3> anchors, bool closed)
		{
			if (anchors.Count == 0)
			{
				anchors.Add(Vector3.zero);
			}
			if (anchors.Count == 1)
			{
				anchors.Add(anchors[0] + Vector3.forward);
			}
			int count = anchors.Count;
			Vector3[] before = new Vector3[count];
			Vector3[] after = new Vector3[count];
			for (int i = 0; i < count; i++)
			{
				Vector3 anchor = anchors[i];
				bool hasPrevious = closed || i > 0;
				bool hasNext = closed || i < count - 1;
				Vector3 previous = hasPrevious ? anchors[(i - 1 + count) % count] : anchor;
				Vector3 next = hasNext ? anchors[(i + 1) % count] : anchor;
				Vector3 direction = Vector3.zero;
				if (hasPrevious)
				{
					direction -= (previous - anchor).normalized;
				}
				if (hasNext)
				{
					direction += (next - anchor).normalized;
				}
				direction = direction.normalized;
				before[i] = anchor - direction * ((previous - anchor).magnitude * AutoControlLength);
				after[i] = anchor + direction * ((next - anchor).magnitude * AutoControlLength);
			}
			List<Vector3> result = new List<Vector3>();
			for (int i = 0; i < count; i++)
			{
				if (i > 0)
				{
					result.Add(before[i]);
				}
				result.Add(anchors[i]);
				if (i < count - 1 || closed)
				{
					result.Add(after[i]);
				}
			}
			if (closed)
			{
				result.Add(before[0]);
			}
			return result;
		}
	}
}
