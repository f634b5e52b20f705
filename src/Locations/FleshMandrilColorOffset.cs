using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    /// <summary>
    /// Assigns a random offset to the Flesh Mandril's texture, randomizing their
    /// color.
    /// </summary>
    public class FleshMandrilColorOffset : MonoBehaviour
    {
        [SerializeField] private Renderer mandrilMesh;
        private Material mandrilMat;
        void Start()
        {
            // Assigns material offset to Flesh Mandrils based on random
            // integers between 0 and -9.
            if (mandrilMesh != null)
            {
                // Copying the material keeps the offset from affecting other mandrils that share
                // it.
                mandrilMesh.material = new Material(mandrilMesh.material);
                mandrilMat = mandrilMesh.material;
                // The offset moves only along V, in whole steps scaled by the constants.
                float matOffset = (int)Random.Range(0f, -9f) * 0.1f * 0.46875f;
                mandrilMat.SetTextureOffset("_MainTex", new Vector2(0f, matOffset));
            }
        }
    }
}
