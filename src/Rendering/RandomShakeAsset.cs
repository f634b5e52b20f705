/*
 * A creatable asset that holds a serialized random shake configuration and exposes it as generic
 * shake parameters.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    [CreateAssetMenu(fileName = "New Random Shake", menuName = "ENA Dream BBQ/Screen Shake/Random Shake")]
    public class RandomShakeAsset : ScreenShakeAsset
    {
        [SerializeField]
        private RandomizeScreenShake screenShake;

        public override ScreenShakeParams ScreenShake => screenShake;
    }
}
