/*
 * Holds one clip's motor strength for the vibration mixer.
 */
using UnityEngine.Playables;

namespace ObraNex.ENA4 {
	public class VibrationPlayableBehaviour : PlayableBehaviour {
		public float motorStrength;
	}
}
