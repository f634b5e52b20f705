/*
 * Runs in the editor and in play, fitting content below the navigation bar inside container every
 * frame.
 */
using UnityEngine;

namespace ObraNex.ENA4.UI {
    [ExecuteInEditMode]
    public class TabGroupLayout : MonoBehaviour {
        [Header("Layout")]
        [SerializeField] private float spacing = 16;
        [SerializeField] private RectTransform container;
        [SerializeField] private RectTransform navigationBar;
        [SerializeField] private RectTransform content;

        private void Update() {
            // If any reference is unassigned, the frame is skipped.
            if (!container || !navigationBar || !content) return;
            float height = container.rect.height;
            float offsetHeight = navigationBar.rect.height;
            content.pivot = new(.5f, 0);
            // Content is anchored to the bottom edge and stretched in width; height is the
            // container minus the bar minus spacing, e.g. 600 - 80 - 16 = 504.
            content.sizeDelta = new(0, height - offsetHeight - spacing);
            content.anchoredPosition = new(0, 0);
            content.anchorMin = new(0, 0);
            content.anchorMax = new(1, 0);
        }
    }
}
