using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// Sends the player to walk to a transform and to look at another, and takes them back again,
	/// for scripted moments.
	/// </summary>
	[AddComponentMenu("ENA/ Emitters/Move And Look Target Emitter")]
	public class MoveAndLookTargetEmitter : MonoBehaviour
	{
		[Header("Move")]
		[SerializeField]
		private Transform moveTarget;
		[SerializeField, Range(0.1f, 25f), Tooltip("How quickly the player is brought to the move target: 2 arrives in half a second.")]
		private float moveSpeed = 2f;
		[SerializeField, Tooltip("When true the player stays on the ground while moving; when false they are carried straight to the target.")]
		private bool groundingChecks = true;

		[Header("Look")]
		[SerializeField]
		private Transform lookTarget;
		[SerializeField, Range(0f, 2f), Tooltip("The time the view takes to turn toward the look target.")]
		private float lookSmoothing = 0.14f;

		public void SetMoveTarget()
		{
			if (PlayerCore.Instance != null && moveTarget != null)
			{
				PlayerCore.Instance.Mover.SetMoveTarget(moveTarget, moveSpeed, groundingChecks);
			}
		}

		public void SetLookTarget()
		{
			if (PlayerCore.Instance != null && lookTarget != null)
			{
				PlayerCore.Instance.Viewer.SetLookTarget(lookTarget, lookSmoothing);
			}
		}

		/// <summary>
		/// Clears the move target only if it is still this emitter's.
		/// </summary>
		public void ClearMoveTarget()
		{
			if (PlayerCore.Instance != null && moveTarget != null)
			{
				PlayerCore.Instance.Mover.ClearMoveTarget(moveTarget);
			}
		}

		/// <summary>
		/// Clears the look target only if it is still this emitter's.
		/// </summary>
		public void ClearLookTarget()
		{
			if (PlayerCore.Instance != null && lookTarget != null)
			{
				PlayerCore.Instance.Viewer.ClearLookTarget(lookTarget);
			}
		}
	}
}
