/*
 * Draws the overlay textures to the screen through one persistent screen-space canvas that holds a
 * full-screen RawImage for each overlay type. Awake keeps a single Instance and builds the canvas
 * and its images. OnEnable then assigns the textures, and the regeneration event assigns them
 * again after a resolution change. Each LateUpdate enables an image only while its overlay is
 * flagged as rendering; the input cameras set those flags in their Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.Rendering
{
    /// <summary>
    ///     Overlay output class, responsible for drawing rendered overlay textures to the screen.
    /// </summary>
    public class CustomRenderOverlayOutput : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake. The data class checks it before creating another
        /// output object.
        /// </summary>
        public static CustomRenderOverlayOutput Instance { get; private set; }

        private readonly Dictionary<CustomRenderOverlayData.OverlayType, RawImage> outputs =
            new Dictionary<CustomRenderOverlayData.OverlayType, RawImage>();

        private Canvas canvas;
        private CanvasScaler canvasScaler;

        private void Awake()
        {
            // A duplicate destroys its whole GameObject and returns before it touches Instance or
            // adds any components.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.pixelPerfect = false;
            // The very low sorting order puts this canvas beneath screen-space overlay canvases
            // that use higher orders.
            canvas.sortingOrder = -16384;

            canvasScaler = gameObject.AddComponent<CanvasScaler>();
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // The images below stretch to their anchors, so they fill the screen whatever this
            // scaling does.
            canvasScaler.referenceResolution = new Vector2(1920, 1080);

            // Creation order sets sibling order, and later siblings draw on top. ViewModel is
            // therefore at the bottom, ViewOverlay is in the middle, and UserInterface is topmost.
            CreateOverlay(CustomRenderOverlayData.OverlayType.ViewModel);
            CreateOverlay(CustomRenderOverlayData.OverlayType.ViewOverlay);
            CreateOverlay(CustomRenderOverlayData.OverlayType.UserInterface);
        }

        private void OnEnable()
        {
            CustomRenderOverlayData.RenderTextureRegenerated += CustomOverlayDataOnRenderTextureRegenerated;
            EstablishRenderTexture();
        }

        private void OnDisable()
        {
            CustomRenderOverlayData.RenderTextureRegenerated -= CustomOverlayDataOnRenderTextureRegenerated;
        }

        private void CustomOverlayDataOnRenderTextureRegenerated()
        {
            EstablishRenderTexture();
        }

        /// <summary>
        ///     Creates objects for each output type.
        /// </summary>
        private void CreateOverlay(CustomRenderOverlayData.OverlayType overlayType)
        {
            GameObject overlayObject = new GameObject($"{overlayType} Output", typeof(RectTransform));
            RectTransform rectTransform = overlayObject.GetComponent<RectTransform>();
            rectTransform.SetParent(transform, false);
            // Anchors spanning 0 to 1, with zero size delta and zero position, stretch the rect
            // exactly over the canvas.
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            rectTransform.sizeDelta = Vector2.zero;
            rectTransform.anchoredPosition = Vector2.zero;

            overlayObject.AddComponent<CanvasRenderer>();

            RawImage rawImage = overlayObject.AddComponent<RawImage>();
            // Add throws on a duplicate key, so each type can be created only once.
            outputs.Add(overlayType, rawImage);
        }

        private void EstablishRenderTexture()
        {
            foreach (KeyValuePair<CustomRenderOverlayData.OverlayType, RawImage> valuePair in outputs)
            {
                valuePair.Deconstruct(out CustomRenderOverlayData.OverlayType overlayType, out RawImage image);

                image.texture = CustomRenderOverlayData.GetRenderTexture(overlayType);
                // A white tint leaves the texture colours unchanged. Turning off raycast and
                // masking keeps the overlay from catching UI raycasts and from being clipped by
                // masks.
                image.color = Color.white;
                image.raycastTarget = false;
                image.maskable = false;
            }
        }

        /// <summary>
        ///     Updates which outputs are actively being rendered based on the output data.
        /// </summary>
        private void LateUpdate()
        {
            foreach (KeyValuePair<CustomRenderOverlayData.OverlayType, RawImage> valuePair in outputs)
            {
                valuePair.Deconstruct(out CustomRenderOverlayData.OverlayType overlayType, out RawImage image);
                // An image whose flag is false is disabled, so a camera that is off leaves no
                // stale texture on screen.
                image.enabled = CustomRenderOverlayData.GetIsRendering(overlayType);
            }
        }
    }
}
