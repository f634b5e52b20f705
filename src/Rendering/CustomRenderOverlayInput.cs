/*
 * Routes one camera into the shared render texture for its overlay type, and reports each frame
 * whether that camera is drawing, so the output canvas can show or hide the matching image. On
 * enable, and again whenever the textures are regenerated, the camera is set up as a base camera
 * that clears to transparent and targets the current texture. Update first checks the screen
 * resolution, which may regenerate every texture and so rerun that setup on every input.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace ObraNex.ENA4.Rendering
{
    [RequireComponent(typeof(Camera), typeof(UniversalAdditionalCameraData))]
    public class CustomRenderOverlayInput : MonoBehaviour
    {
        /// <summary>
        /// The type is locked in play mode because the rendering flag and texture lookup are keyed
        /// by it.
        /// </summary>
        [SerializeField]
        [DisableIf(nameof(IsPlaying))]
        private CustomRenderOverlayData.OverlayType overlayType;

        private bool IsPlaying => Application.isPlaying;

        private Camera cameraComponent;
        private UniversalAdditionalCameraData additionalCameraData;

        private void Awake()
        {
            additionalCameraData = GetComponent<UniversalAdditionalCameraData>();
            cameraComponent = GetComponent<Camera>();
            // The camera is forced on here, and Update reports its enabled state each frame as the
            // rendering flag.
            cameraComponent.enabled = true;
        }

        private void OnEnable()
        {
            CustomRenderOverlayData.RenderTextureRegenerated += CustomOverlayOutputOnRenderTextureRegenerated;
            UpdateCameraValues();
        }

        private void OnDisable()
        {
            CustomRenderOverlayData.RenderTextureRegenerated -= CustomOverlayOutputOnRenderTextureRegenerated;
            // Clearing the flag hides this type's image, so the output does not keep showing the
            // last frame rendered.
            CustomRenderOverlayData.SetIsRendering(overlayType, false);
        }

        private void OnDestroy()
        {
            CustomRenderOverlayData.SetIsRendering(overlayType, false);
        }

        private void Update()
        {
            CustomRenderOverlayData.CheckForTextureUpdate();
            CustomRenderOverlayData.SetIsRendering(overlayType, cameraComponent.isActiveAndEnabled);
        }

        private void CustomOverlayOutputOnRenderTextureRegenerated()
        {
            UpdateCameraValues();
        }

        private void UpdateCameraValues()
        {
            additionalCameraData.renderType = CameraRenderType.Base;
            // This must be reassigned after regeneration because the old texture is released and
            // replaced with a new one.
            cameraComponent.targetTexture = CustomRenderOverlayData.GetRenderTexture(overlayType);
            cameraComponent.backgroundColor = Color.clear;
            cameraComponent.clearFlags = CameraClearFlags.SolidColor;
        }
    }
}
