/*
 * Toggles the player's transformation: with none active it applies transformationConfig, otherwise
 * it clears whichever transformation is active, and it does nothing when no PlayerCore instance
 * exists.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Emitters/Player Transformation Emitter")]
    public class TransformationEmitter : MonoBehaviour
    {
        [SerializeField] private Transformation transformationConfig;
        
        public void ApplyTransformation()
        {
            if (PlayerCore.Instance == null)
                return;

            var playerTransformation = PlayerCore.Instance.Transformation;
            if (!playerTransformation.Active)
                playerTransformation.SetTransformation(transformationConfig); // Forever
            else
                playerTransformation.ClearTransformation();
        }
    }
}
