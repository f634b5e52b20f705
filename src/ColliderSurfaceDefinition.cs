/*
 * Maps colliders and rigidbodies to surface definitions so other code can ask what a collider is
 * made of. Each component registers every Collider and any Rigidbody on its own GameObject in two
 * static dictionaries during Awake, and removes them in OnDestroy. GetSurface checks the collider
 * first and then its attached rigidbody, so colliders on child objects of a registered rigidbody
 * resolve to that rigidbody's surface. DetermineSurface adds the global fallback on top of that
 * lookup.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Indicates a <see cref="Collider"/> has a <see cref="SurfaceType"/>
    /// </summary>
    [PublicAPI]
    [DisallowMultipleComponent]
    [AddComponentMenu("ENA/ Surface Definition/Surface (Collider)")]
    public class ColliderSurfaceDefinition : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances; if two components register the same key, the later Awake
        /// overwrites the earlier entry.
        /// </summary>
        private static readonly Dictionary<Collider, ColliderSurfaceDefinition> ColliderLookup =
            new Dictionary<Collider, ColliderSurfaceDefinition>();

        private static readonly Dictionary<Rigidbody, ColliderSurfaceDefinition> RigidbodyLookup =
            new Dictionary<Rigidbody, ColliderSurfaceDefinition>();

        [SerializeField]
        private SurfaceDefinition surface;

        private Collider[] colliderComponents;
        private Rigidbody rigidbodyComponent;

        private void Awake()
        {
            if (TryGetComponent(out rigidbodyComponent))
            {
                RigidbodyLookup[rigidbodyComponent] = this;
            }

            colliderComponents = GetComponents<Collider>();
            foreach (Collider col in colliderComponents)
            {
                ColliderLookup[col] = this;
            }
        }

        private void OnDestroy()
        {
            // Unity's bool conversion is false when no Rigidbody was found in Awake, so only a
            // registered body is removed.
            if (rigidbodyComponent)
            {
                RigidbodyLookup.Remove(rigidbodyComponent);
            }

            foreach (Collider col in colliderComponents)
            {
                ColliderLookup.Remove(col);
            }
        }

        /// <summary>
        /// Returns the definition for a given collider, or <c>null</c> if no definition exists for the provided <see cref="Collider"/>
        /// </summary>
        /// <param name="collider">The collider being checked</param>
        [CanBeNull]
        public static SurfaceDefinition GetSurface([CanBeNull] Collider collider)
        {
            // Unity's overloaded equality also treats a destroyed collider as null here.
            if (collider == null)
            {
                return null;
            }

            if (ColliderLookup.TryGetValue(collider, out ColliderSurfaceDefinition val))
            {
                return val.surface;
            }

            // Covers colliders that carry no component of their own but belong to a registered
            // rigidbody.
            if (collider.attachedRigidbody && RigidbodyLookup.TryGetValue(collider.attachedRigidbody, out val))
            {
                return val.surface;
            }

            return null;
        }

        [NotNull]
        public static SurfaceDefinition DetermineSurface([CanBeNull] Collider collider)
        {
            // Never null, because GetGlobalSurface falls back to SurfaceDefinition.Default.
            return GetSurface(collider) ?? GlobalSurfaceDefinition.GetGlobalSurface();
        }

        public static bool TryGetSurface([CanBeNull] Collider collider, out SurfaceDefinition definition)
        {
            definition = GetSurface(collider);
            return definition != null;
        }
    }
}
