/*
 * Drives an out-of-bounds image overlay. The ScreenSpaceEffect's play and stop events show and
 * hide the Image. Each frame, the assigned OOBController's percentage is written to the
 * _OOBStrength shader property until the player is back in bounds and the value has faded, at
 * which point the effect stops itself.
 */
using ObraNex.ENA4.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4
{
    [RequireComponent(typeof(ScreenSpaceEffect))]
    public class OOBScreenEffect : MonoBehaviour
    {
        private static readonly int OobStrengthPropertyID = Shader.PropertyToID("_OOBStrength");

        private Image image;
        private Material screenEffectMaterial;
        private OOBController oobController;
        private ScreenSpaceEffect screenSpaceEffect;

        private void Awake()
        {
            screenSpaceEffect = GetComponent<ScreenSpaceEffect>();
            image = GetComponent<Image>();
            // A per-instance copy, so setting the strength does not change the shared material
            // that other images use.
            screenEffectMaterial = new Material(image.material);
            image.material = screenEffectMaterial;

            screenSpaceEffect.OnPlay.AddListener(Play);
            screenSpaceEffect.OnStop.AddListener(Stop);
        }

        private void OnDestroy()
        {
            screenSpaceEffect.OnPlay.RemoveListener(Play);
            screenSpaceEffect.OnStop.RemoveListener(Stop);
        }

        private void Play()
        {
            image.enabled = true;
        }

        private void Stop()
        {
            image.enabled = false;
        }

        private void Update()
        {
            // Nothing happens until an OOBController calls SetOOBController.
            if (!oobController) return;

            screenEffectMaterial.SetFloat(OobStrengthPropertyID, oobController.OutOfBoundsPercentage);

            if (!oobController.IsOutOfBounds && oobController.OutOfBoundsPercentage <= 0.0001f)
            {
                screenEffectMaterial.SetFloat(OobStrengthPropertyID, 0);
                screenSpaceEffect.Stop();
            }
        }

        public void SetOOBController(OOBController controller)
        {
            oobController = controller;
        }
    }
}
