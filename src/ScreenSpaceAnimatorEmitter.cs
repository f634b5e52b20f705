/*
 * Forwards event calls to the static ScreenSpaceAnimator: Play and Stop take a specific
 * controller, while StopAny calls the parameterless Stop.
 */
using JetBrains.Annotations;
using ObraNex.ENA4.UI;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// A simple component for emitting ScreenSpaceAnimator events
    /// </summary>
    [PublicAPI]
    public class ScreenSpaceAnimatorEmitter : MonoBehaviour
    {
        public void Play(RuntimeAnimatorController controller) => ScreenSpaceAnimator.Play(controller);
        public void Stop(RuntimeAnimatorController controller) => ScreenSpaceAnimator.Stop(controller);
        public void StopAny() => ScreenSpaceAnimator.Stop();
    }
}
