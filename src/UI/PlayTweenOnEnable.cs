/*
 * On every enable, restarts each assigned DOTween animation, building its tween first when none
 * exists and skipping empty slots. After all animations have restarted, it invokes the extra
 * UnityEvent.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.UI
{
public class PlayTweenOnEnable : MonoBehaviour
{
	[Header("Animations to Play On Enable")]
	[SerializeField] private DOTweenAnimation[] animations = null;

	[Header("Generic Event for Extra Functionality")]
	[SerializeField] private UnityEvent onEnable = null;

	private void OnEnable()
	{
		foreach (DOTweenAnimation animation in animations)
		{
			if (animation == null)
				continue;
			
			if (animation.tween == null)
				animation.CreateTween(false, false);
			animation.DORestart();
		}
		onEnable.Invoke();
	}
}
}
