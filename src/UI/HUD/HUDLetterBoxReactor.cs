/*
 * Resizes its RectTransform each frame to follow the letterbox bars, based on the size of the
 * topmost parent canvas. Initialize finds the canvas and transforms once. InternalEvaluate then
 * asks LetterboxFilter for an output size and strength and turns them into a negative sizeDelta.
 */
using UnityEngine;

namespace ObraNex.ENA4.UI.HUD {
    [RequireComponent(typeof(RectTransform))]
    public class HUDLetterBoxReactor : MonoBehaviour {
        [SerializeField] private bool ignoreInset;

        private Canvas canvas;
        private RectTransform canvasRect;
        private RectTransform rectTransform;
        private Vector2 outputSize;
        private bool isInitialized;

        private void Awake() {
            Initialize();
        }

        private void LateUpdate() {
            //Evaluates every frame to keep sync
            InternalEvaluate();
        }

        /// <summary>
        /// Outside play mode Awake may not have run, so this initializes on demand before
        /// evaluating.
        /// </summary>
        public void Evaluate() {
            if (!Application.isPlaying) {
                Initialize();
            }

            InternalEvaluate();
        }

        private void Initialize() {
            // isInitialized is never reset, so the first canvas found is kept even if the
            // hierarchy changes later.
            if (isInitialized) {
                return;
            }

            canvas = GetHighestParentCanvas();
            canvasRect = canvas.GetComponent<RectTransform>();
            rectTransform = GetComponent<RectTransform>();
            isInitialized = true;
        }

        private void InternalEvaluate() {
            // The previous outputSize is passed back in along with the canvas rect.
            outputSize = LetterboxFilter.GetOutputSize(canvasRect.rect, outputSize, ignoreInset);
            // A negative sizeDelta shrinks the rect. If outputSize times strength is 20 on an
            // axis, sizeDelta is -40, which is 20 from each edge when the pivot is centred.
            rectTransform.sizeDelta = outputSize * LetterboxFilter.GetStrengthValues() * -2f;
        }

        private Canvas GetHighestParentCanvas() {
            Canvas highestCanvas = null;
            Transform parent = transform;
            // Starts from the parent, skipping this object, and keeps overwriting the result, so
            // the canvas nearest the root wins. With no canvas above, it returns null.
            while (parent.parent != null) {
                parent = parent.parent;
                if (parent.TryGetComponent(out Canvas c)) {
                    highestCanvas = c;
                }
            }

            return highestCanvas;
        }
    }
}
