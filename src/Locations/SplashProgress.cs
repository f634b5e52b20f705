/*
 * Raises a shader "progress" value from 0 to 1 over splashTime seconds on this object's mesh
 * material, then destroys the object.
 */
using System.Collections;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class SplashProgress : MonoBehaviour
    {
        [SerializeField] private float splashTime;
        private Material material;

        private static readonly int ProgressID = Shader.PropertyToID("progress");

        void Start()
        {
            if(GetComponent<MeshRenderer>()!= null)
            {
                // Reading .material gives this renderer its own material instance, so other
                // objects sharing the material are not changed.
                material = GetComponent<MeshRenderer>().material;
            }
            
            StartCoroutine(SplashCoroutine(splashTime));
        }

        IEnumerator SplashCoroutine(float splashTime)
        {
            float progress = 0f;
            
            while (progress < 1)
            {
                // For example, a splashTime of 2 adds about 0.0083 per frame at 60 fps, so the
                // loop runs about 120 frames. The last value written can slightly exceed 1.
                progress += Time.deltaTime / splashTime;

                if (material != null)
                {
                    material.SetFloat(ProgressID, progress);    
                }
                
                yield return null;
            }
            Destroy(gameObject); //This line is used to destroy splash object at conclusion 
            yield break;
        }
    }
}
