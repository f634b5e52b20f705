/*
 * On Start, this collects the materials on this MeshRenderer that use the EuclidCurtainGraph
 * shader. It then writes the screen's aspect to each one's _ScaleOffset property as a unit-length
 * Vector2.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    /// <summary>
    /// Updates the euclid curtain with a new scale on the required material
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class EuclidCurtain : MonoBehaviour
    {
        private static readonly int ScaleOffsetID = Shader.PropertyToID("_ScaleOffset");
        private readonly List<Material> euclidMats = new();
        private Vector2 rect;

        private void Start()
        {
            MeshRenderer renderer = GetComponent<MeshRenderer>();
            foreach (Material material in renderer.sharedMaterials)
            {
                if (material.shader == Shader.Find("Shader Graphs/EuclidCurtainGraph"))
                {
                    euclidMats.Add(material);
                }
            }

            UpdateSize();
        }

        private void UpdateSize()
        {
            rect = new Vector2(Screen.width, Screen.height);
            // Normalizing keeps only the aspect. A 1920×1080 screen gives about (0.872, 0.490).
            rect = rect.normalized;

            for (int i = 0; i <= euclidMats.Count - 1; i++)
            {
                // These are shared materials, so the value applies to every renderer using them,
                // not only this one.
                euclidMats[i].SetVector(ScaleOffsetID, rect);
            }
        }
    }
}
