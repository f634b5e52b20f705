/*
 * A creatable asset that holds a serialized sine shake configuration and exposes it through
 * ScreenShake as generic shake parameters.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    [CreateAssetMenu(fileName = "New Sin Shake", menuName = "ENA Dream BBQ/Screen Shake/Sin Shake")]
    public class SinShakeAsset : ScreenShakeAsset
    {
        [SerializeField]
        private SinScreenShake screenShake;
        
        public override ScreenShakeParams ScreenShake => screenShake;
    }
}
