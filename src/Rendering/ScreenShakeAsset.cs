/*
 * The base for shake assets. The implicit conversion lets an asset be passed wherever shake
 * parameters are expected, returning its ScreenShake.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    public abstract class ScreenShakeAsset : ScriptableObject
    {
        public abstract ScreenShakeParams ScreenShake { get; }

        public static implicit operator ScreenShakeParams(ScreenShakeAsset asset)
        {
            return asset.ScreenShake;
        }
    }
}
