/*
 * Relays EventSystem pointer down, up and click events on this object to three separate serialized
 * UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI
{
public class PointerClickButton : MonoBehaviour, IPointerClickHandler, IPointerUpHandler, IPointerDownHandler
{
	[SerializeField] private UnityEvent onPointerClick = null;
	[SerializeField] private UnityEvent onPointerUp = null;
	[SerializeField] private UnityEvent onPointerDown = null;

	/// <summary>
	/// The EventSystem raises a click only when the release lands on the same object that was
	/// pressed, so it follows up rather than replacing it.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		onPointerClick.Invoke();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		onPointerUp.Invoke();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		onPointerDown.Invoke();
	}
}
}
