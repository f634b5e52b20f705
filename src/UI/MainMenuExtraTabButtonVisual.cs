/*
 * Swaps an image between a selected and an unselected sprite whenever the sibling TabButton
 * reports its active state. It starts in the unselected look from Awake until the first evaluation
 * arrives.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(TabButton))]
    public class MainMenuExtraTabButtonVisual : MonoBehaviour
    {
        [SerializeField] private Image selectedImage;
        [SerializeField] private Sprite selectedSprite;
        [SerializeField] private Sprite unselectedSprite;
        
        private TabButton tabButton;

        private void Awake()
        {
            tabButton = GetComponent<TabButton>();
            tabButton.TabActiveStateEvaluated += TabButtonOnTabActiveStateEvaluated;
            TabButtonOnTabActiveStateEvaluated(false);
        }

        private void OnDestroy()
        {
            // Unsubscribing here stops the TabButton from invoking this handler after this
            // component is gone.
            tabButton.TabActiveStateEvaluated -= TabButtonOnTabActiveStateEvaluated;
        }

        private void TabButtonOnTabActiveStateEvaluated(bool value)
        {
            selectedImage.sprite = value ? selectedSprite : unselectedSprite;
        }
    }
}
