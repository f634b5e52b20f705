/*
 * Moves a rigidbody platform through a list of nodes, interpolating position and rotation between
 * the current node and the next one each physics step. Start snaps the platform to the first node
 * and fixes the origin that the nodes are offset from. FixedUpdate advances a timer for each
 * segment and steps the node index, wrapping or bouncing at the end. The platform holds at each
 * node it reaches for that node's wait time.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NaughtyAttributes;
using PathCreation;
using UnityEngine;

namespace ObraNex.ENA4
{
	[AddComponentMenu("ENA/ Platforming/Platform Path")]
	public class PlatformPath : MonoBehaviour
	{
		public enum EndBehavior { TravelToFirst, PingPong }

		[Header("Path Properties")]
		[Tooltip("Should the path be smooth rather than linear?")]
		[SerializeField]
		private bool smoothPath;

		[Tooltip("Should path nodes be world space coordinates? If not, node positions are relative to the initial position of the platform.")]
		[SerializeField]
		private bool useWorldSpace;

		[Tooltip("What to do when reaching the final node in the path. Avoid changing this at runtime.")]
		[SerializeField]
		private EndBehavior endBehavior;

		[Header("Path Nodes")]
		[Tooltip("Points to generate a node path along.")]
		[SerializeField]
		private List<PathNode> pathNodes;

		private Vector3 origin;
		private Rigidbody rigidbody;

		private PathNode currentNode, nextNode;
		private int currentIndex, direction = 1;
		private float currentTime;

		/// <summary>
		/// This is the fraction of the current segment completed, clamped to 0..1; the 0.001 floor
		/// keeps a zero travel time from dividing by zero.
		/// </summary>
		private float Progress => Mathf.Clamp01(currentTime / Mathf.Max(currentNode.timeToNextNode, 0.001f));
		/// <summary>
		/// Smoothstep easing, 3p² − 2p³: p = 0.25 gives 0.156 and p = 0.5 gives 0.5, easing in and
		/// out of each node.
		/// </summary>
		private float SmoothProgress => 3f * Mathf.Pow(Progress, 2f) - 2f * Mathf.Pow(Progress, 3f);

		public PlatformPath()
		{
			smoothPath = true;
			pathNodes = new List<PathNode>()
			{
				{ new PathNode() },
				{ new PathNode() }
			};
		}

		private void Start()
		{
			if (pathNodes.Count < 2)
			{
				Debug.LogError($"{gameObject.name}'s platform path doesn't have enough nodes to function.", gameObject);
				Destroy(this);
				return;
			}

			rigidbody = GetComponent<Rigidbody>();

			// Relative paths are anchored at the rigidbody's starting position, so a Rigidbody is
			// expected on the same GameObject.
			origin = useWorldSpace ? Vector3.zero : rigidbody.position;

			currentTime = 0;
			currentIndex = 0;
			currentNode = pathNodes[0];
			nextNode = pathNodes[1];

			rigidbody.position = origin + pathNodes[0];
		}

		private void FixedUpdate()
		{
			currentTime += Time.fixedDeltaTime;
			if (currentTime > currentNode.timeToNextNode)
			{
				currentTime -= currentNode.timeToNextNode;

				// In PingPong mode the direction flips on reaching either end, so with three nodes
				// the index runs 0, 1, 2, 1, 0. In TravelToFirst mode the modulo wraps 2 back to
				// 0.
				currentIndex = (currentIndex + direction) % pathNodes.Count;

				if (endBehavior == EndBehavior.PingPong)
				{
					bool startEnd = currentIndex == pathNodes.Count - 1;
					bool startBegin = currentIndex == 0;
					if (startEnd || startBegin)
					{
						direction *= -1;
					}
				}

				currentNode = pathNodes[currentIndex];
				nextNode = pathNodes[(currentIndex + direction) % pathNodes.Count];

				// Subtracting the reached node's wait time makes currentTime negative, and
				// Progress clamps that to 0, holding the platform in place. With travel 2, wait 1
				// and an overshoot of 0.02, currentTime is −0.98, about one second of waiting.
				currentTime -= currentNode.nodeWaitTime;
			}

			rigidbody.MovePosition(Vector3.Lerp(currentNode + origin, nextNode + origin, smoothPath ? SmoothProgress : Progress));
			rigidbody.MoveRotation(Quaternion.Lerp(currentNode, nextNode, smoothPath ? SmoothProgress : Progress));
		}

		private void OnDrawGizmosSelected()
		{
			if (pathNodes.Count < 2) return;

			// In play mode the gizmos use the origin captured in Start, so they stay on the path
			// while the platform moves.
			Vector3 target = this.useWorldSpace ? Vector3.zero : Application.isPlaying ? origin : transform.position;

			foreach (PathNode node in pathNodes)
			{
				Gizmos.DrawCube(target + node, Vector3.one * 0.15f);
			}

			for (int i = 0; i < pathNodes.Count - 1; i++)
			{
				Gizmos.DrawLine(target + pathNodes[i], target + pathNodes[i + 1]);
			}

			switch (endBehavior)
			{
				case EndBehavior.TravelToFirst:
					{
						Gizmos.DrawLine(target + pathNodes[0], target + pathNodes[pathNodes.Count - 1]);
						break;
					}
				case EndBehavior.PingPong:
					{
						// Return segments are drawn shifted slightly toward the main camera's left
						// so they don't overlap the outbound lines.
						Vector3 camOffset = Camera.main.transform.right * -0.1f;
						for (int i = pathNodes.Count - 1; i > 0; i--)
						{
							Gizmos.DrawLine(target + pathNodes[i] + camOffset, target + pathNodes[i - 1] + camOffset);
						}

						break;
					}
			}
		}

		[System.Serializable]
		public class PathNode
		{
			/// <summary>
			/// PlatformPath uses this value as the travel time, in seconds, of the segment leaving
			/// this node.
			/// </summary>
			[Tooltip("The speed the platform will travel towards the next node, in units per second.")]
			[Range(0, 10)]
			public float timeToNextNode = 2f;

			[Tooltip("How many seconds to wait at this node until progressing to the next node.")]
			[Range(0, 10)]
			public float nodeWaitTime = 1f;

			public PathNode() { }

			/// <summary>
			/// These conversions let a node be used directly as an offset position or as a rotation
			/// in the lerps and gizmos.
			/// </summary>
			public static implicit operator Vector3(PathNode node)
			{
				return node.position;
			}

			public static implicit operator Quaternion(PathNode node)
			{
				return Quaternion.Euler(node.rotation);
			}

			public Vector3 position;

			public Vector3 rotation;
		}
	}
}
