/*
 * Passes play and stop requests to the one screen space effect the manager keeps for
 * effectTemplate, which spawns it on first use. StopThenDestroy stops that instance and destroys
 * it destroyDelay seconds later.
 */
using DG.Tweening;
using LMirman.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [AddComponentMenu("ENA/ Emitters/Fade Effect Emitter")]
    public class FadeEffectEmitter : MonoBehaviour
    {
        [SerializeField]
        [Range(0f, 10f)]
        private float destroyDelay = 3f;

        [SerializeField]
        private GameObject effectTemplate;

        public void Play()
        {
            ScreenSpaceEffectManager.FindScreenSpaceEffect(effectTemplate).Play();
        }

        public void Stop()
        {
            ScreenSpaceEffectManager.FindScreenSpaceEffect(effectTemplate).Stop();
        }

        public void StopThenDestroy()
        {
            ScreenSpaceEffect screenSpaceEffect = ScreenSpaceEffectManager.FindScreenSpaceEffect(effectTemplate);
            screenSpaceEffect.Stop();
            // The manager finds the destroyed entry on its next lookup for this template and
            // spawns a fresh copy.
            Destroy(screenSpaceEffect.gameObject, destroyDelay);
        }
    }
}
