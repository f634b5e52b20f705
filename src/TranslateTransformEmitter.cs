using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// A simple component for emitting translation events to a transform based on another transform
    /// </summary>
    [AddComponentMenu("ENA/ Emitters/Translate Transform Emitter")]
    public class TranslateTransformEmitter : MonoBehaviour
    {
        /// <summary>
        /// Copies world position and rotation only. Scale and parent are left unchanged.
        /// </summary>
        public void MoveAndRotateTo([NotNull] Transform target)
        {
            // Null is still checked at runtime because UnityEvents can pass a missing or destroyed
            // transform.
            if (target == null)
            {
                Debug.LogWarning("TransformPositionEmitter attempt to move to null transform target.", this);
                return;
            }
            
            transform.position = target.position;
            transform.rotation = target.rotation;
        }
    }
}
