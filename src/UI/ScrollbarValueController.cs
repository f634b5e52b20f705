/*
 * Resets a Scrollbar to a set value, 1 by default, every time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{

[RequireComponent(typeof(Scrollbar))]
public class ScrollbarValueController : MonoBehaviour
{
    [SerializeField]
    [Range(0f, 1f)]
    private float value = 1f;

    private bool hasScrollbar;
    private Scrollbar scrollbar;

    private void OnEnable()
    {
        SetScrollbarValue();
    }

    private void SetScrollbarValue()
    {
        // The Scrollbar is looked up once and then cached.
        if (!hasScrollbar)
        {
            scrollbar = GetComponent<Scrollbar>();
            hasScrollbar = true;
        }

        scrollbar.value = value;
    }

}
}
