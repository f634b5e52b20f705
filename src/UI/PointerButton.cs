/*
 * Forwards EventSystem pointer clicks on this object to a serialized UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI
{
public class PointerButton : MonoBehaviour, IPointerClickHandler
{
	[SerializeField] private UnityEvent onClick = new UnityEvent();

	public void OnPointerClick(PointerEventData eventData)
	{
		onClick.Invoke();
	}
}
}
