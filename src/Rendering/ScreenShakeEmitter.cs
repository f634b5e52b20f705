using System.Collections.Generic;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    /// <summary>
    ///     Script to create screen shakes, which fade to nothing if they are out of range of the camera.
    /// </summary>
    [PublicAPI]
    [AddComponentMenu("ENA/ Screen Shake/Screen Shake Emitter")]
    public class ScreenShakeEmitter : MonoBehaviour
    {
        [SerializeField]
        private List<ScreenShakeAsset> screenShakes = new List<ScreenShakeAsset>();

        [HeaderAttribute("Source Falloff")]
        [SerializeField]
        private bool applySourceFalloff;
        [ShowIf(nameof(applySourceFalloff))]
        [SerializeField]
        private bool infiniteDuration;
        [SerializeField]
        [Tooltip("Override the source of falloff to a different transform. When null uses the transform this component is attached to.")]
        private Transform falloffSourceOverride;
        
        /// <summary>
        /// The falloff curve maps distance in world units to strength: 1 at 0, down to 0 at 10.
        /// </summary>
        [SerializeField]
        private AnimationCurve falloffCurve = new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(10.0f, 0.0f));

        public void PlayShake(int index)
        {
            // An index out of range, or no player present, logs an error and does nothing.
            if (index >= 0 && index < screenShakes.Count && PlayerCore.Instance != null)
            {
                PlayerCore.Instance.Viewer.ApplyScreenShake(CreateInstance(screenShakes[index]));
            }
            else
            {
                Debug.LogError($"Unable to play screen shake asset of index {index} on {gameObject.name}");
            }
        }

        public void CancelShake(int index)
        {
            if (index >= 0 && index < screenShakes.Count && PlayerCore.Instance != null)
            {
                // The asset is passed through the implicit conversion, so the viewer receives its
                // parameter object.
                PlayerCore.Instance.Viewer.CancelScreenShake(screenShakes[index]);
            }
            else
            {
                Debug.LogError($"Unable to cancel screen shake asset of index {index} on {gameObject.name}");
            }
        }
        
        private ScreenShakeInstance CreateInstance(ScreenShakeAsset shakeParams)
        {
            // Use the falloff transform override if it's been set, otherwise default to the transform attached to this component.
            Transform falloffTransform = falloffSourceOverride != null ? falloffSourceOverride : transform;
            
            // Don't use falloff if it hasn't been explicitly enabled for this component.  
            if (!applySourceFalloff)
            {
                return new ScreenShakeInstance(shakeParams);
            }

            // With the falloff enabled, use the infinite wrapper if it's been enabled. 
            if (infiniteDuration)
            {
                return ScreenShakeInstance.InfiniteInstance(shakeParams, falloffTransform, falloffCurve);
            }
            
            // By default use the component falloff implementation.   
            return new ScreenShakeInstance(shakeParams, falloffTransform, falloffCurve);
        }
    }
}
