/*
 * Sets the Animator's PointType integer once at start from the chosen enum value, cast to int. The
 * enum order must therefore match the integers used by the controller.
 */
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	[RequireComponent(typeof(Animator))]
	public class Core_WalkerController : MonoBehaviour
	{
		private static readonly int PointTypeID = Animator.StringToHash("PointType");

		public enum PointType
		{
			Idle,
			PointBehindLeft,
			PointBehindRight,
			PointForwardRight,
			PointForwardLeft,
			Sulk,
			Delerium
		}

		[SerializeField] private PointType anim;
		
		private void Start()
		{
			GetComponent<Animator>().SetInteger(PointTypeID, (int)anim);
		}
	}
}
