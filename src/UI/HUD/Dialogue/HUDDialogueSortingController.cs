/*
 * Each frame, lets the dialogue canvas override sorting only while the letterbox is active, no
 * game overlay is showing, and the HUD dialogue is absent or using the Default style.
 */
using UnityEngine;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	[RequireComponent(typeof(Canvas))]
	public class HUDDialogueSortingController : MonoBehaviour
	{
		private Canvas canvas;

		private void Awake()
		{
			canvas = GetComponent<Canvas>();
		}

		private void Update()
		{
			bool isDefault = HUDDialogue.Instance == null || HUDDialogue.Instance.CurrentDialogueStyle == HUDDialogue.DialogueStyle.Default;
			canvas.overrideSorting = LetterboxFilter.GetIsActive() && !GameOverlays.OverlayActive && isDefault;
		}
	}
}
