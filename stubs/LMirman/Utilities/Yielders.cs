// Stand-in for Yielders (LMirman.Utilities): cached yield instructions.
using System.Collections.Generic;
using UnityEngine;

namespace LMirman.Utilities
{
	public static class Yielders
	{
		private static readonly Dictionary<float, WaitForSeconds> WaitCache = new Dictionary<float, WaitForSeconds>();

		public static WaitForSeconds WaitForSeconds(float seconds)
		{
			if (!WaitCache.TryGetValue(seconds, out WaitForSeconds wait))
			{
				wait = new WaitForSeconds(seconds);
				WaitCache.Add(seconds, wait);
			}
			return wait;
		}
	}
}
