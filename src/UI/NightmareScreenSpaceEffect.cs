/*
 * Each frame moves a progress value toward 1 while the sibling ScreenSpaceEffect is active and
 * toward 0 otherwise. The value is written to the image material's _Power, and twice the value to
 * _Vignette. Awake sets both to zero so the effect starts hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(ScreenSpaceEffect))]
    public class NightmareScreenSpaceEffect : MonoBehaviour
    {
        [SerializeField]
        private Image image;
        
        public float TransitionTime;
        
        private static readonly int PowerID = Shader.PropertyToID("_Power");

        private static readonly int VignetteID = Shader.PropertyToID("_Vignette");
        
        private float progress;

        private ScreenSpaceEffect screenSpaceEffect;

        private void Awake()
        {
            screenSpaceEffect = GetComponent<ScreenSpaceEffect>();

            image.material.SetFloat(PowerID, 0.0f);
            image.material.SetFloat(VignetteID, 0.0f);
        }

        private void Update()
        {
            UpdateEffect(screenSpaceEffect.CurrentState == ScreenSpaceEffect.State.Active);
        }

        private void UpdateEffect(bool isActive)
        {
            // Rising from 0 to 1 takes TransitionTime seconds, but falling from 1 to 0 always
            // takes 0.5 seconds whatever TransitionTime is.
            if (isActive)
                progress = Mathf.MoveTowards(progress, 1f, Time.deltaTime / TransitionTime);
            else
                progress = Mathf.MoveTowards(progress, 0f, Time.deltaTime / 0.5f);

            image.material.SetFloat(PowerID, progress);
            image.material.SetFloat(VignetteID, progress * 2);
        }
    }
}
