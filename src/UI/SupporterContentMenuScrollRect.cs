/*
 * Keeps the supporter menu's scroll view gliding toward the selected collection. A collection
 * change, and the first frame once a collection set exists, sets a flag. LateUpdate turns that
 * flag into a normalized scroll goal and a weight. Update then eases the vertical position toward
 * the goal while the weight decays to zero. Any scroll event from the user zeroes the weight, so
 * their own scrolling cancels the glide.
 */
using DG.Tweening;
using LMirman.Utilities;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    public class SupporterContentMenuScrollRect : MonoBehaviour, IScrollHandler
    {
        [SerializeField, Required] private ScrollRect scrollRect;
        [SerializeField, Required] private SupporterContentMenu contentMenu;

        private bool shouldAutoScroll;
        private float autoScrollWeight;
        private float autoScrollGoal;

        private void Awake()
        {
            contentMenu.CollectionChanged += ContentMenuOnCollectionChanged;
            // Starts true so the first frame with a loaded collection set scrolls to the current
            // index even if no change event has fired yet.
            shouldAutoScroll = true;
        }

        private void Update()
        {
            if (autoScrollWeight <= 0) return;
            scrollRect.verticalNormalizedPosition = MathExtensions.ExponentialDecay(scrollRect.verticalNormalizedPosition, autoScrollGoal, autoScrollWeight, Time.deltaTime);
            // The weight starts at 16 and loses 16 per second, so each glide lasts about one
            // second and slows as the decay rate shrinks.
            autoScrollWeight = Mathf.MoveTowards(autoScrollWeight, 0.0f, Time.deltaTime * 16);
        }

        private void LateUpdate()
        {
            // The flag stays set until a collection set exists, so the pending scroll is deferred
            // rather than lost.
            if (!shouldAutoScroll || contentMenu.CollectionSet == null) return;
            AutoScrollToIndex(contentMenu.Index, contentMenu.CollectionSet.Collections.Count);
            shouldAutoScroll = false;
        }

        private void ContentMenuOnCollectionChanged()
        {
            shouldAutoScroll = true;
        }

        private void AutoScrollToIndex(int index, int count)
        {
            autoScrollWeight = 16.0f;
            float height = scrollRect.viewport.rect.height;
            float contentHeight = scrollRect.content.rect.height;
            // Mathf.Max(1, count - 1) avoids division by zero for a single collection; e.g. index
            // 2 of 5 gives 2 / 4 = 0.5.
            float percentage = Mathf.Clamp01((float)index / Mathf.Max(1, count - 1));
            // The range overshoots by half a viewport at each end so the first and last items land
            // past the clamp. Example: viewport 200, content 1000, percentage 0.5 gives 500, and
            // 500 / 1000 inverted gives goal 0.5. Percentage 0 gives -100, which clamps to 0, so
            // the goal is 1 (the top).
            float lerpPosition = Mathf.Lerp(-height / 2.0f, contentHeight + height / 2.0f, percentage);
            // Inverted because a verticalNormalizedPosition of 1 is the top of the content while
            // the lerp runs top to bottom.
            autoScrollGoal = 1.0f - Mathf.Clamp01(lerpPosition / contentHeight);
        }

        public void OnScroll(PointerEventData eventData)
        {
            autoScrollWeight = 0;
        }
    }
}
