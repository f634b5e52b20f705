/*
 * Fades out a barrier's mesh once the player enters its trigger: the first entry fires onFade and
 * starts a coroutine that lowers the colour's alpha each frame through a property block, then pins
 * it at zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Rendering
{
    [RequireComponent(typeof(MeshRenderer))]
    public class BarrierFade : MonoBehaviour
    {
        private static readonly int ColorID = Shader.PropertyToID("_Color");

        [SerializeField] private float timeToFade = 3f;
        [SerializeField] private AnimationCurve fadeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] private UnityEvent onFade;
        
        private bool fading;
        private MeshRenderer renderer;
        private MaterialPropertyBlock mpb;
        private Material mat;

        private void Start()
        {
            renderer = GetComponent<MeshRenderer>();
            mat = renderer.material;
            mpb = new MaterialPropertyBlock();
        }

        private void OnTriggerEnter(Collider other)
        {
            // fading is set at the start of FadeOut and never cleared, so any entry after the
            // first does nothing.
            if (!other.CompareTag("Player") || fading)
                return;
            
            onFade.Invoke();
            StartCoroutine(FadeOut());
        }

        private IEnumerator FadeOut()
        {
            fading = true;
            // t counts down from timeToFade, so t / timeToFade runs from 1 to 0 and the curve is
            // sampled backwards; with the default linear curve, alpha is 0.5 halfway through.
            float t = timeToFade;
            Vector4 color = mat.GetColor(ColorID);
            while (t > 0)
            {
                color.w = fadeCurve.Evaluate(t / timeToFade);
                mpb.SetVector(ColorID, color);
                renderer.SetPropertyBlock(mpb);
        
                t -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            color.w = 0;
            mpb.SetVector(ColorID, color);
            renderer.SetPropertyBlock(mpb);
            
            yield return null;
        }
        
    }
}
