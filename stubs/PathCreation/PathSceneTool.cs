// Stand-in for Path Creator's PathSceneTool (PathCreation): a behaviour that rebuilds its content from a path.
using System;
using UnityEngine;

namespace PathCreation
{
	/// <summary>
	/// In the editor the tool regenerates whenever the path is edited. Scenes are not written here,
	/// so the tool also generates once in Start (when autoUpdate), and again on each pathUpdated.
	/// </summary>
	public abstract class PathSceneTool : MonoBehaviour
	{
		public PathCreator pathCreator;
		public bool autoUpdate = true;

		private PathCreator subscribed;

		public event Action onDestroyed;

		public void TriggerUpdate()
		{
			PathUpdated();
		}

		protected virtual void Start()
		{
			Subscribe();
			if (autoUpdate && pathCreator != null)
			{
				TriggerUpdate();
			}
		}

		protected virtual void OnDestroy()
		{
			if (subscribed != null)
			{
				subscribed.pathUpdated -= OnPathModified;
			}
			onDestroyed?.Invoke();
		}

		protected abstract void PathUpdated();

		private void Subscribe()
		{
			if (subscribed == pathCreator)
			{
				return;
			}
			if (subscribed != null)
			{
				subscribed.pathUpdated -= OnPathModified;
			}
			subscribed = pathCreator;
			if (subscribed != null)
			{
				subscribed.pathUpdated += OnPathModified;
			}
		}

		private void OnPathModified()
		{
			if (autoUpdate)
			{
				TriggerUpdate();
			}
		}
	}
}
