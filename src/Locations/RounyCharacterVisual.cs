/*
 * Swaps a character's top sprite based on the player's distance, checked on a timer rather than
 * every frame. Thresholds are sorted once, so the smallest radius that contains the player wins.
 * With no player, or outside every radius, the default sprite is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class RounyCharacterVisual : MonoBehaviour
    {
        [Serializable]
        private class ProximitySprite
        {
            [SerializeField] private float distance;
            [SerializeField] private Sprite sprite;

            public float Distance => distance;
            public Sprite Sprite => sprite;
        }
        
        [Header("References")]
        [SerializeField, NaughtyAttributes.Required] private SpriteRenderer topSpriteRenderer;
        [SerializeField, NaughtyAttributes.Required] private Sprite defaultTopSprite;

        [Header("Values")]
        [SerializeField, Range(0.02f, 5)] private float evaluationRate = 1;
        [SerializeField] private ProximitySprite[] proximitySprites = new ProximitySprite[0];

        private Mesh gizmoMesh;
        private List<ProximitySprite> sortedProximity = new List<ProximitySprite>();
        private float timer;
        
        void Awake()
        {
            // Sorting happens only here, so edits to proximitySprites after Awake do not change
            // the lookup.
            sortedProximity = proximitySprites.OrderBy(sprite => sprite.Distance).ToList();

            UpdateTopSprite();
        }

        void Update()
        {
            timer += Time.deltaTime;
            if (timer > evaluationRate)
            {
                // Keeping the remainder instead of resetting to zero holds the average interval at
                // evaluationRate. For example, rate 1 and timer 1.02 leave 0.02.
                timer = timer % evaluationRate;
                UpdateTopSprite();
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (gizmoMesh == null)
            {
                // A temporary cylinder primitive is created only to borrow its built-in mesh and
                // is then destroyed. The mesh is cached for later gizmo draws.
                GameObject primitive = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                gizmoMesh = primitive.GetComponent<MeshFilter>().sharedMesh;
                DestroyImmediate(primitive);
            }
            
            Gizmos.color = new Color(0.8f, 0.8f, 0.8f, 0.6f);
            foreach (ProximitySprite proximitySprite in proximitySprites)
            {
                // The primitive cylinder has radius 0.5, so scaling x and z by twice the distance
                // draws a ring at the threshold radius.
                Gizmos.DrawWireMesh(gizmoMesh, transform.position, Quaternion.identity, new Vector3(proximitySprite.Distance * 2, 5, proximitySprite.Distance * 2));
            }
        }

        private void UpdateTopSprite()
        {
            topSpriteRenderer.sprite = GetTopSprite();
        }

        [Pure]
        private Sprite GetTopSprite()
        {
            if (PlayerCore.Instance == null) return defaultTopSprite;

            float distance = PlayerCore.Instance.Mover.Position.GetHorizontalVectorDifference(transform.position).magnitude;
            foreach (ProximitySprite proximitySprite in sortedProximity)
            {
                // With thresholds 2 and 5, a player 3 units away gets the sprite for 5, and one 6
                // units away falls through to the default.
                if (distance <= proximitySprite.Distance)
                {
                    return proximitySprite.Sprite;
                }
            }

            return defaultTopSprite;
        }
    }
}
