/*
 * ScriptableObject holding the timing and curves shared by every InterfaceExposureAnimator that
 * references it. The default curves are constant over 0..1: alpha 1, exposure 0, offset 0 and
 * gamma 1. An untouched asset therefore keeps the graphic at its full desired alpha for the
 * 0.35-second duration.
 */
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [CreateAssetMenu(fileName = "UI Exposure Properties", menuName = "ENA Dream BBQ/UI Exposure Properties", order = 0)]
    public class InterfaceExposureAnimatorProperties : ScriptableObject
    {
        /// <summary>
        /// When true, the animator advances with unscaled delta time, so it keeps running while the
        /// time scale is 0.
        /// </summary>
        [SerializeField]
        private bool useUnscaledTime;
        [SerializeField][Min(0.01f)]
        private float duration = 0.35f;

        [SerializeField]
        [Header("Animation Curves")]
        private AnimationCurve alphaCurve = AnimationCurve.Constant(0, 1, 1);

        [SerializeField]
        private AnimationCurve exposureCurve = AnimationCurve.Constant(0, 1, 0);

        [SerializeField]
        private AnimationCurve offsetCurve = AnimationCurve.Constant(0, 1, 0);

        [SerializeField]
        private AnimationCurve gammaCorrectionCurve = AnimationCurve.Constant(0, 1, 1);

        public bool UseUnscaledTime => useUnscaledTime;
        public float Duration => duration;
        public AnimationCurve ExposureCurve => exposureCurve;
        public AnimationCurve OffsetCurve => offsetCurve;
        public AnimationCurve GammaCorrectionCurve => gammaCorrectionCurve;

        public AnimationCurve AlphaCurve => alphaCurve;
    }
}
