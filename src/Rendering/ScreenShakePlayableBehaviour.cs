/*
 * Data-only playable behaviour carrying a falloff object and curve, a Cinemachine brain and shake
 * settings; it defines no callbacks.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4.Rendering
{
    public class ScreenShakePlayableBehaviour : PlayableBehaviour
    {
        public Transform falloffObject;
        public CinemachineBrain cinemachineBrain;
        public AnimationCurve falloffCurve;
        public ScreenShakeParams screenShakeParams;
    }

}
