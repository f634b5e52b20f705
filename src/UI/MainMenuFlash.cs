/*
 * Fades an image's alpha toward zero every LateUpdate, scaled by decayStrength and frame time. A
 * frame where another component called ControlAlpha skips the decay and keeps the controlled
 * value, and the image is disabled once alpha falls below 0.001.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(Image))]
    public class MainMenuFlash : MonoBehaviour
    {
        [SerializeField] private float decayStrength = 8f;
        
        private Image image;
        private Color color;
        private bool hasBeenControlled;

        private void Awake()
        {
            image = GetComponent<Image>();
            color = image.color;
        }

        private void LateUpdate()
        {
            // To hold a value, ControlAlpha must be called every frame. The flag suppresses the
            // decay for only the next LateUpdate and is then cleared.
            if (hasBeenControlled)
            {
                hasBeenControlled = false;
                return;
            }
            
            SetAlpha(MathExtensions.ExponentialDecay(color.a, 0, decayStrength, Time.deltaTime));
            image.color = color;
            image.enabled = color.a > 0.001f;
        }

        public void ControlAlpha(float alpha)
        {
            hasBeenControlled = true;
            SetAlpha(alpha);
        }

        private void SetAlpha(float alpha)
        {
            color.a = alpha;
            image.color = color;
            image.enabled = color.a > 0.001f;
        }
    }
}
