/*
 * Shows an input glyph and the name of the action the emitter holds for functionID, sizes its own
 * width to fit both, and invokes that action when pressed. It re-runs the base glyph update
 * whenever the emitter reports changed actions. When the emitter has no action for the ID, it
 * hides itself and collapses its width.
 */
using LMirman.RewiredGlyphs;
using LMirman.RewiredGlyphs.Components;
using LMirman.Utilities.UI;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI {
    public class SpecialFunctionButton : GlyphDisplay, IPointerDownHandler {
        [Header("Function Reference")]
        [SerializeField] private ActionEmitter uiActionEmitter;
        [SerializeField] private int functionID;
        [Header("Auto Layout")]
        [SerializeField] private float spacing;
        [SerializeField] private float padding;
        [Header("Component Reference")]
        [SerializeField] private Image image;
        [SerializeField] private TextMeshProUGUI textMesh;
        [SerializeField] private RectTransform rectTransform;

        /// <summary>
        /// Fetched in Awake from the same object; SetGlyph uses it to show or hide the whole
        /// button.
        /// </summary>
        private CanvasGroup canvasGroup;
        
        protected override void Awake() {
            base.Awake();
            
            canvasGroup = GetComponent<CanvasGroup>();
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Paired with the removal in OnDisable, so a disabled button does not react to emitter
            // changes.
            uiActionEmitter.ActionsUpdated += OnActionsUpdated;
        }

        protected override void OnDisable() {
            base.OnDisable();

            uiActionEmitter.ActionsUpdated -= OnActionsUpdated;
        }

        private void OnActionsUpdated() {
            UpdateGlyph();
        }

        /// <summary>
        /// Outside play mode only the layout part runs, so the button still sizes in the editor
        /// without querying the emitter. Any exception is logged and swallowed, leaving the button
        /// as the failed step left it.
        /// </summary>
        public override void SetGlyph(Glyph glyph, AxisRange axisRange) {
            try {
                if (Application.isPlaying) {
                    image.sprite = glyph.GetSprite(axisRange);
                    var action = uiActionEmitter.GetAction(functionID);
                    if (action == null) {
                        // With no action the width drops to zero and the canvas group hides the
                        // button and stops it taking clicks, so the surrounding layout closes the
                        // gap.
                        rectTransform.sizeDelta = new(0, rectTransform.sizeDelta.y);
                        canvasGroup.alpha = 0;
                        canvasGroup.blocksRaycasts = false;
                        canvasGroup.interactable = false;
                        return;
                    }
                    textMesh.text = action.name;
                    canvasGroup.alpha = 1;
                    canvasGroup.blocksRaycasts = true;
                    canvasGroup.interactable = true;
                }

                var textWidth = textMesh.preferredWidth;
                var imageWidth = image.rectTransform.rect.width;
                // The width is text, image, padding and spacing added together: text 80, image 24,
                // padding 8 and spacing 4 give 116.
                rectTransform.sizeDelta = new(textWidth + imageWidth + padding + spacing, rectTransform.sizeDelta.y);
                image.rectTransform.anchoredPosition = new(padding, 0);
                textMesh.rectTransform.sizeDelta = new(textWidth + padding, textMesh.rectTransform.sizeDelta.y);
                // Queues a layout rebuild so parent layout groups pick up the new width.
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            } catch (System.Exception e) {
                Debug.LogError(e);
            }
        }
        
        /// <summary>
        /// Fires on press rather than on release.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData) {
            uiActionEmitter.InvokeAction(functionID);
        }
    }
}
