// Stand-in for Path Creator's PathCreator component (PathCreation): holds a Bézier path and its sampled vertex path.
using System;
using UnityEngine;

namespace PathCreation
{
	public class PathCreator : MonoBehaviour
	{
		/// <summary>Serialized path data; none gives a default curve.</summary>
		public BezierPath bezierPath;

		private BezierPath builtFrom;
		private VertexPath vertexPath;

		public event Action pathUpdated;

		/// <summary>The Bézier path sampled into vertices, in this object's space.</summary>
		public VertexPath path
		{
			get
			{
				if (bezierPath == null)
				{
					bezierPath = new BezierPath(Vector3.zero);
				}
				if (vertexPath == null || !ReferenceEquals(builtFrom, bezierPath))
				{
					builtFrom = bezierPath;
					vertexPath = new VertexPath(bezierPath, transform);
				}
				return vertexPath;
			}
		}
	}
}
