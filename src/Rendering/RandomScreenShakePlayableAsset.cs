/*
 * A Timeline clip asset that supplies its serialized random shake as the shake parameters.
 */
namespace ObraNex.ENA4.Rendering
{
    public class RandomScreenShakePlayableAsset : ScreenShakePlayableAsset
    {
        public RandomizeScreenShake screenShakeParams = new RandomizeScreenShake();

        public override ScreenShakeParams ShakeParams => screenShakeParams;
    }
}
