/*
 * Positions a knob along its track each frame from the scrollbar's value.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{

public class ScrollbarKnobVisual : MonoBehaviour
{
    [SerializeField]
    [Required]
    private Scrollbar scrollbar;

    private RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    private void LateUpdate()
    {
        // LateUpdate may needed to override scrollbar anchoring

        var scrollAmount = Mathf.Lerp(0f, 1f, scrollbar.value);
        // Pivot and anchor share the same y, so at 0 the knob sits flush with the bottom and at 1
        // flush with the top. The Lerp clamps the value to 0 to 1.
        rectTransform.pivot = new Vector2(0.5f, scrollAmount);

        var relativePosition = Mathf.Lerp(0f, 1f, (float) scrollbar.value);
        rectTransform.anchorMin = new Vector2(0.5f, relativePosition);
        rectTransform.anchorMax = new Vector2(0.5f, relativePosition);
        rectTransform.anchoredPosition = Vector2.zero;
    }
}
}
