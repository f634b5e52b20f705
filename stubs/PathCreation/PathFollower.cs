// Stand-in for Path Creator's example PathFollower (PathCreation.Examples): moves along a path at a speed each frame.
using UnityEngine;

namespace PathCreation.Examples
{
	public class PathFollower : MonoBehaviour
	{
		public PathCreator pathCreator;
		public EndOfPathInstruction endOfPathInstruction;
		public float speed = 5f;
		public float distanceTravelled;
		/// <summary>Where along the path (0..1 of its length) the follower starts.</summary>
		public float startingTValue;
		/// <summary>Euler angles applied on top of the path's rotation.</summary>
		public Vector3 rotationOffset;

		private PathCreator following;

		private void Update()
		{
			if (pathCreator == null)
			{
				return;
			}
			if (following != pathCreator)
			{
				if (following != null)
				{
					following.pathUpdated -= OnPathChanged;
				}
				following = pathCreator;
				following.pathUpdated += OnPathChanged;
				distanceTravelled = startingTValue * pathCreator.path.length;
			}
			distanceTravelled += speed * Time.deltaTime;
			VertexPath path = pathCreator.path;
			transform.position = path.GetPointAtDistance(distanceTravelled, endOfPathInstruction);
			transform.rotation = path.GetRotationAtDistance(distanceTravelled, endOfPathInstruction) * Quaternion.Euler(rotationOffset);
		}

		private void OnPathChanged()
		{
			distanceTravelled = pathCreator.path.GetClosestDistanceAlongPath(transform.position);
		}
	}
}
