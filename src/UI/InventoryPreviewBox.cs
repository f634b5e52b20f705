/*
 * Holds the spawned 3D preview object under itemHolder and turns it, while a child camera renders
 * into the texture set by SetRenderTarget. Selecting a model replaces the previous copy and
 * applies a selection rotation offset that decays to zero over selectionDuration. The holder's
 * final rotation is always the clamped user rotation plus that offset.
 */
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public class InventoryPreviewBox : MonoBehaviour
    {
        [BoxGroup("References"), SerializeField, Required]
        private Transform itemHolder;

        [BoxGroup("Selection Values"), SerializeField, Min(0.05f)]
        private float selectionDuration = 0.5f;
        [BoxGroup("Selection Values"), SerializeField]
        private Ease selectionEase = Ease.OutBack;
        [BoxGroup("Selection Values"), SerializeField]
        private Vector2 selectionRotationOffset;

        private GameObject currentGameObject;
        private Camera previewCamera;
        private Vector2 holderRotation;
        private float selectionT;

        private float SelectedEasedT => DOVirtual.EasedValue(0f, 1f, selectionT, selectionEase);
        /// <summary>
        /// The interpolation is unclamped, so an ease that overshoots 1 pushes the offset past
        /// selectionRotationOffset.
        /// </summary>
        private Vector2 SelectionRotation => Vector2.LerpUnclamped(Vector2.zero, selectionRotationOffset, SelectedEasedT);
        private Quaternion HolderRotation => Quaternion.Euler(holderRotation.x + SelectionRotation.x,
                                                              holderRotation.y + SelectionRotation.y,
                                                              0f);

        private void Awake()
        {
            previewCamera = GetComponentInChildren<Camera>();
        }

        private void LateUpdate()
        {
            // Decays from 1 to 0 at a rate of one per selectionDuration, so 0.5 s brings 1 to 0 in
            // half a second.
            selectionT = Mathf.MoveTowards(selectionT, 0f, Time.deltaTime / selectionDuration);
        }

        public void SetPreviewItem(InventoryPreviewModel model)
        {
            // The old copy is removed even when the new model is empty, which leaves the holder
            // empty.
            if (currentGameObject)
            {
                Destroy(currentGameObject);
            }

            if (model == null || model.GameObject == null)
            {
                return;
            }
            selectionT = 1f;

            // The holder is reset to identity before spawning, so the model's position and
            // rotation are taken with the holder unrotated.
            itemHolder.rotation = Quaternion.identity;
            currentGameObject = Instantiate(model.GameObject, model.Position, model.Rotation, itemHolder);
            holderRotation = model.InitialRotation;
            itemHolder.rotation = HolderRotation;
            currentGameObject.transform.localScale = model.Scale;

            currentGameObject.layer = 5;
            // This includes the root object itself, so every object ends up on the holder's layer,
            // which is presumably what the preview camera renders.
            foreach (var transform in currentGameObject.GetComponentsInChildren<Transform>(true))
            {
                transform.gameObject.layer = itemHolder.gameObject.layer;
            }
        }

        public void SetRenderTarget(RenderTexture texture)
        {
            previewCamera.targetTexture = texture;
        }

        public void RotateItem(Vector2 rotationAmount)
        {
            // Horizontal input turns around y within ±120 degrees and vertical input turns around
            // x within ±60 degrees. The selection offset is added after clamping.
            holderRotation.y = Mathf.Clamp(holderRotation.y - rotationAmount.x, -120f, 120f);
            holderRotation.x = Mathf.Clamp(holderRotation.x + rotationAmount.y, -60f, 60f);
            itemHolder.rotation = HolderRotation;
        }
    }
}
