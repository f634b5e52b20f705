using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    /// <summary>
    ///     Class to contain data shared between input cameras and the output overlay cameras,
    ///     as well as texture output.
    /// </summary>
    public static class CustomRenderOverlayData
    {
        /// <summary>
        /// A resolution of -1 by -1 can never match the screen, so the first check always builds
        /// the textures.
        /// </summary>
        private static Vector2Int lastResolutionUsed = new Vector2Int(-1, -1);

        /// <summary>
        ///     Output type for this overlay.
        /// </summary>
        [PublicAPI]
        public enum OverlayType
        {
            ViewModel,
            UserInterface,
            ViewOverlay,
        }

        public static event Action RenderTextureRegenerated = delegate { };

        /// <summary>
        ///     Internal dictionary for identifying whether certain custom overlays should be rendering.
        /// </summary>
        private static readonly Dictionary<OverlayType, bool> IsActiveLookup;

        /// <summary>
        ///     Internal dictionary containing all generated render textures for each overlay type.
        ///     Generated once on static load, and regenerated as necessary when screen resolution is different.
        /// </summary>
        private static readonly Dictionary<OverlayType, RenderTexture> RenderTextureLookup;

        /// <summary>
        ///     Internal array of each OverlayType.
        /// </summary>
        private static readonly Array OverlayTypes;

        /// <summary>
        /// Every overlay type must have a key in both lookups before the getters run, or indexing
        /// them throws.
        /// </summary>
        static CustomRenderOverlayData()
        {
            IsActiveLookup = new Dictionary<OverlayType, bool>();
            RenderTextureLookup = new Dictionary<OverlayType, RenderTexture>();

            OverlayTypes = Enum.GetValues(typeof(OverlayType));
            foreach (OverlayType overlayType in OverlayTypes)
            {
                IsActiveLookup.Add(overlayType, false);
                RenderTextureLookup.Add(overlayType, null);
            }

            // Textures are built before the output object exists, so its first setup already has
            // valid textures to assign.
            CheckForTextureUpdate();
            CreateOutput();
        }

        /// <summary>
        ///     Compares the current screen resolution with that used to generate all of the overlay render textures.
        ///     If this is different, will regenerate all render textures for the new resolution.
        /// </summary>
        public static void CheckForTextureUpdate()
        {
            // Textures are rebuilt only when the screen size changes; at an unchanged size this
            // returns at once.
            Vector2Int currentResolution = new Vector2Int(Screen.width, Screen.height);
            if (currentResolution == lastResolutionUsed)
            {
                return;
            }

            lastResolutionUsed = currentResolution;

            foreach (OverlayType overlayType in OverlayTypes)
            {
                RenderTexture oldTexture = RenderTextureLookup[overlayType];
                if (oldTexture != null)
                {
                    // The old texture is released, but the RenderTexture object itself is not
                    // destroyed.
                    oldTexture.Release();
                }

                // Textures are full screen size with no depth buffer, e.g. 1920 by 1080 at 0 depth
                // bits.
                RenderTextureLookup[overlayType] = new RenderTexture(lastResolutionUsed.x,
                    lastResolutionUsed.y, 0, RenderTextureFormat.Default);
            }

            // This fires after every texture has been replaced, so listeners always read the new
            // ones.
            RenderTextureRegenerated();
        }

        private static void CreateOutput()
        {
            // The guard stops a second output object being made while the existing one is still
            // alive.
            if (CustomRenderOverlayOutput.Instance != null)
            {
                return;
            }

            GameObject obj = new GameObject("Custom Overlay Output", typeof(CustomRenderOverlayOutput));
            UnityEngine.Object.DontDestroyOnLoad(obj);
        }

        /// <summary>
        ///     Gets the output render texture for the given overlay type.
        /// </summary>
        public static RenderTexture GetRenderTexture(OverlayType overlayType)
        {
            return RenderTextureLookup[overlayType];
        }

        /// <summary>
        ///     Gets whether the overlay camera should be active for the provided overlay type.
        ///     This essentially means whether output display data should be drawn.
        /// </summary>
        public static bool GetIsRendering(OverlayType overlayType)
        {
            return IsActiveLookup[overlayType];
        }

        /// <summary>
        ///     Sets whether the overlay camera of the provided type should be drawing.
        /// </summary>
        public static void SetIsRendering(OverlayType overlayType, bool value)
        {
            IsActiveLookup[overlayType] = value;
        }
    }
}
