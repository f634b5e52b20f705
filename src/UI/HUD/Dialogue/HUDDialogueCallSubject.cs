/*
 * Holds one call portrait's components. On Awake its canvas group stops taking input and blocking
 * raycasts so clicks pass through, and ResetComponents blanks it to a black background with no
 * character sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	public class HUDDialogueCallSubject : MonoBehaviour
	{
		[SerializeField, Required] private RectTransform rectTransform;
		[SerializeField, Required] private Animator animator;
		[SerializeField, Required] private Image backgroundImage;
		[SerializeField, Required] private Image characterImage;
		[SerializeField, Required] private CanvasGroup canvasGroup;

		public RectTransform RectTransform => rectTransform;
		public Animator Animator => animator;

		

		private void Awake()
		{
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
		}

		public void ResetComponents()
		{
			backgroundImage.color = Color.black;
			characterImage.sprite = null;
		}
	}
}
