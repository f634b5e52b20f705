/*
 * Shows the selected inventory entry in the overlay's preview area. A 3D model is rendered by a
 * separately instantiated InventoryPreviewBox into a RenderTexture; otherwise a sprite icon is
 * shown. An optional video clip, title and description appear alongside, and an exposure fade
 * reflects whether anything is selected. EnablePreview (re)creates the textures sized to the
 * on-screen image and clears the selection, and SetTabInfo places the preview per panel.
 * UpdateInput combines stick input and mouse dragging into rotation passed to the box.
 */
using ObraNex.ENA4.Rendering;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using ActionID = RewiredConsts.ActionID;

namespace ObraNex.ENA4.UI
{
    public class InventoryOverlayPreview : MonoBehaviour
    {
        [SerializeField]
        private Vector2 noPreviewExposureRange = new Vector2(1f, 0.1f);
        [SerializeField]
        private InterfaceExposureAnimator[] exposureAnimators = new InterfaceExposureAnimator[0];

        [Header("Preview"), SerializeField, Required]
        private GameObject previewBox;
        [SerializeField, Required]
        private RawImage previewImage;
        [SerializeField, Required]
        private RawImage videoImage;
        [SerializeField, Required]
        private VideoPlayer videoPlayer;
        [SerializeField, Required]
        private Image previewIcon;
        [SerializeField, Required]
        private TMP_Text previewHeaderText;
        [SerializeField, Required]
        private TMP_Text previewDescriptionText;
        [SerializeField, Required]
        private GameObject previewContainer;
        [SerializeField]
        private InterfaceExposureAnimator noPreviewExposure;
        [SerializeField, Required]
        private GameObject previewVisual;


        [SerializeField]
        private Vector2[] previewPositions;
        [SerializeField]
        private Vector3[] previewRotations;

        [SerializeField, Required]
        private RectTransform previewRect;

        [SerializeField, Required]
        private InventoryNoItemVisualSelector noItemVisualSelector;

        private RenderTexture renderTexture;
        private RenderTexture videoTexture;
        private InventoryPreviewBox preview;
        private Rewired.Player player;
        private bool isDragging;

        [Header("Rotate Values"), SerializeField]
        private float joystickRotateSensitivity = 360f;
        [SerializeField]
        private float mouseRotateSensitivity = 0.5f;

        private void Awake()
        {
            // The box is spawned once at the world origin and kept hidden until EnablePreview.
            preview = Instantiate(previewBox, Vector3.zero, Quaternion.identity).GetComponent<InventoryPreviewBox>();
            preview.gameObject.SetActive(false);

            if (noPreviewExposure)
            {
                noPreviewExposure.SetDesiredAlpha(noPreviewExposureRange.x);
            }
            previewVisual.gameObject.SetActive(false);

            previewHeaderText.text = string.Empty;
            previewDescriptionText.text = string.Empty;
            player = Rewired.ReInput.players.GetPlayer(0);
        }

        private void OnEnable()
        {
            isDragging = false;
        }

        public void SetTabInfo(InventoryOverlay.PanelName panelName)
        {
            previewContainer.SetActive(panelName == InventoryOverlay.PanelName.ItemsAndTools
                                    || panelName == InventoryOverlay.PanelName.DialogueHistory);
            // The panel enum value indexes both arrays. It is clamped, so panels past the end
            // reuse the last entry.
            previewRect.anchoredPosition = previewPositions[Mathf.Clamp((int) panelName, 0, previewPositions.Length - 1)];
            previewRect.localEulerAngles = previewRotations[Mathf.Clamp((int) panelName, 0, previewRotations.Length - 1)];
            if (panelName == InventoryOverlay.PanelName.DialogueHistory)
            {
                // The dialogue history panel never shows an item, so the preview is cleared.
                SetPreviewItem(null);
            }
            noItemVisualSelector.SetSpriteByIndex(panelName == InventoryOverlay.PanelName.ItemsAndTools ? 2 : 3);
        }

        public void EnablePreview()
        {
            preview.gameObject.SetActive(true);
            var rect = previewImage.rectTransform.rect;
            var scaleFactor = previewImage.canvas.scaleFactor;
            // Size in pixels is the rect size times the canvas scale factor: a 400x300 rect at 1.5
            // gives 600x450.
            var width = Mathf.RoundToInt(rect.width * scaleFactor);
            var height = Mathf.RoundToInt(rect.height * scaleFactor);
            // Textures from an earlier enable are destroyed before replacing them, so repeated
            // enables do not keep extra render targets alive.
            if (renderTexture != null)
            {
                Destroy(renderTexture);
            }
            if (videoTexture != null)
            {
                Destroy(videoTexture);
            }
            renderTexture = new RenderTexture(width, height, 0, RenderTextureFormat.Default);
            previewImage.texture = renderTexture;
            preview.SetRenderTarget(renderTexture);

            // The video target has a fixed 426x240 size, independent of the on-screen image.
            videoTexture = new RenderTexture(426, 240, 0, RenderTextureFormat.Default);
            videoImage.texture = videoTexture;
            videoPlayer.targetTexture = videoTexture;

            SetPreviewItem(null);
        }

        public void DisablePreview() => preview.gameObject.SetActive(false);

        public void SetPreviewItem(IInventoryPreview item)
        {
            // A null item yields a null model, and the null checks below then fall back to the
            // empty state.
            var model = item?.PreviewModel;

            if (noPreviewExposure)
            {
                noPreviewExposure.SetDesiredAlpha(item == null ? noPreviewExposureRange.x : noPreviewExposureRange.y);
                noPreviewExposure.Restart();
            }

            previewVisual.SetActive(item != null);

            // The box is only called with a model; when there is none, the render image is hidden
            // further down instead.
            if (model != null)
            {
                preview.SetPreviewItem(model);
            }

            var cinematicClip = item?.PreviewCinematic;
            if (cinematicClip != null)
            {
                videoImage.gameObject.SetActive(true);
                videoPlayer.clip = cinematicClip;
                videoPlayer.Play();
            }
            else
            {
                videoImage.gameObject.SetActive(false);
                videoPlayer.Stop();
            }

            previewHeaderText.text = item != null ? item.PreviewTitle : string.Empty;
            previewDescriptionText.text = item != null ? item.PreviewDescription : string.Empty;

            // The render image is shown only for a model with a prefab. The icon is shown only
            // without one, and only when a sprite exists.
            var shouldShowPreviewImage = model != null && model.GameObject != null;
            previewImage.enabled = shouldShowPreviewImage;
            previewIcon.enabled = !shouldShowPreviewImage && item != null && item.PreviewSprite != null;
            previewIcon.sprite = item != null ? item.PreviewSprite : null;

            foreach (var exposureAnimator in exposureAnimators)
            {
                // With a null item the loop exits on its first pass, so the exposure animators
                // keep their previous targets.
                if (item == null)
                {
                    break;
                }
                exposureAnimator.SetTarget(item.IconValueTarget, item.IconReferenceMaterial);
                exposureAnimator.Restart();
            }
        }

        public void UpdateInput()
        {
            var mouse = player.controllers.Mouse;
            // The stick gives degrees per second: full deflection at 360 and 60 fps adds 6 per
            // frame.
            var controllerRotate = player.GetAxis2D(ActionID.LookH, ActionID.LookV)
                * Time.deltaTime * joystickRotateSensitivity;

            if (isDragging)
            {
                // Releasing the button ends the drag, but this frame's movement is still applied.
                if (!mouse.GetButton(0))
                {
                    isDragging = false;
                }
                // The delta is divided by screen height so drag speed does not depend on
                // resolution. For example, 108 px on a 1080 px screen is 0.1, and 0.1 times 0.5
                // adds 0.05.
                var normalized = mouse.screenPositionDelta / Screen.height;
                controllerRotate += normalized * mouseRotateSensitivity;
            }
            else if (GetPointerDownInRect())
            {
                // A drag starts on the press frame, and mouse rotation begins on the following
                // frame.
                isDragging = true;
            }

            preview.RotateItem(controllerRotate);
        }

        private bool GetPointerDownInRect()
        {
            var mouse = player.controllers.Mouse;
            // Only a fresh press with a mouse present can start a drag.
            if (!player.controllers.hasMouse || !mouse.GetButtonDown(0))
            {
                return false;
            }

            var rect = previewIcon.rectTransform;
            var rayHit = mouse.screenPosition;
            // The hit test uses the icon's rect, projected through the world interface camera.
            return RectTransformUtility.RectangleContainsScreenPoint(rect, rayHit, CameraController.WorldInterfaceCamera);
        }
    }
}
