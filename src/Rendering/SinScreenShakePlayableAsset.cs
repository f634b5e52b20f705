/*
 * Timeline clip asset that exposes its serialized SinScreenShake settings as the clip's shake
 * parameters.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    public class SinScreenShakePlayableAsset : ScreenShakePlayableAsset
    {
        public SinScreenShake screenShakeParams = new SinScreenShake();
        public override ScreenShakeParams ShakeParams => screenShakeParams;
    }
}
