// Stand-in for the layout helpers (LMirman.Utilities.UI): nothing is laid out here.
using UnityEngine;

namespace LMirman.Utilities.UI
{
	public class AspectRatioCalculator : MonoBehaviour
	{
		public void RecalculateAspect()
		{
		}
	}

	public class AutoScroll : MonoBehaviour
	{
		/// <summary>Asks for the scroll to follow the selection for that many frames.</summary>
		public void SetDirty(int frames)
		{
		}
	}
}
