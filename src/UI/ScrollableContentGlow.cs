/*
 * Fades an Image between two colours according to how far a scroll view's vertical scrollbar has
 * moved.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{

[RequireComponent(typeof(Image))]
public class ScrollableContentGlow : MonoBehaviour
{
    [SerializeField]
    private Color minColor = Color.clear;

    [SerializeField]
    private Color maxColor = new (1f, 1f, 1f, 0.35f);

    [SerializeField]
    private bool invertColor;

    [SerializeField]
    [Required]
    private ScrollRect scrollRect;

    private Image image;

    private void Awake()
    {
        image = GetComponent<Image>();
        image.color = Color.clear;
    }

    private void Update()
    {
        var scrollBar = scrollRect.verticalScrollbar;

        // Content that nearly fits, or has no scrollbar, shows minColor.
        if (scrollBar == null || scrollBar.size > 0.99f)
        {
            image.color = minColor;
            return;
        }

        var value = invertColor ? 1f - scrollBar.value : scrollBar.value;
        
        // Color.Lerp clamps t, so values up to 0.2 give minColor and 1 gives maxColor. Example:
        // 0.6 gives t = 0.5.
        image.color = Color.Lerp(minColor, maxColor, (value - 0.2f) * 1.25f);
    }
}
}
