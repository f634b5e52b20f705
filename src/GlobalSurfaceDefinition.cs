using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Indicates a global fallback surface definition when no colliders are found for a given environment
    /// Only one of these should exist across the game
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("ENA/ Surface Definition/Surface (Global)")]
    public class GlobalSurfaceDefinition : MonoBehaviour
    {
        [SerializeField]
        private SurfaceDefinition surface;

        /// <summary>
        /// Only the first instance to wake is kept; later ones log an error and are ignored, and
        /// this field is never cleared.
        /// </summary>
        private static GlobalSurfaceDefinition instance;

        private void Awake()
        {
            if (instance != null)
            {
                Debug.LogError(
                    "There are multiple \"GlobalSurfaceDefinition\" components loaded! This may cause footstep audio to behave unexpectedly.\nPlease remove instances until there is at most one present.");
                return;
            }

            instance = this;
        }

        [NotNull]
        public static SurfaceDefinition GetGlobalSurface()
        {
            // A missing instance or an unassigned surface both yield SurfaceDefinition.Default.
            return instance != null ? instance.surface ?? SurfaceDefinition.Default : SurfaceDefinition.Default;
        }
    }
}
