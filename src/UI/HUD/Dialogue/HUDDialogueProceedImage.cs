/*
 * Sets the proceed indicator's color every frame from the dialogue's advance mode and state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	public class HUDDialogueProceedImage : MonoBehaviour
	{
		private static readonly Color WhiteColor = new Color(1, 1, 1, 1);
		private static readonly Color GrayColor = new Color(1, 1, 1, 0.1f);
		private static readonly Color DisabledColor = new Color(1, 1, 1, 0);

		[SerializeField] private Image image;
		[SerializeField] private HUDDialogue dialogue;

		private float timer;
		private const float ShowAfterTime = 0.7f;

		private void Update()
		{
			if (dialogue.CurrentAdvanceMode is HUDDialogue.AdvanceMode.Continue)
			{
				// In Continue mode the image appears only after CanContinue has stayed true for
				// 0.7 s, for example seven frames at 0.1 s, and any false frame restarts the wait.
				timer = dialogue.CanContinue ? Mathf.MoveTowards(timer, ShowAfterTime, Time.deltaTime) : 0;
				image.color = timer >= ShowAfterTime ? WhiteColor : DisabledColor;
				return;
			}
			
			// Resetting here means a switch into Continue mode always starts a fresh wait.
			timer = 0;
			image.color = dialogue.CanContinue ? WhiteColor : dialogue.DisplayGraySkip ? GrayColor : DisabledColor;
		}
	}
}
