/*
 * Shows arrow hints for the witch quest puzzle and drives an animator from the overlay's move
 * events. Each frame, every arrow's graphics turn white when the overlay reports that direction as
 * valid and the hide timer is back at zero; otherwise they turn clear. Move start hides the hints
 * and plays the input animation for the direction; move stop ends it and brings the hints back
 * after 0.2 s.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI.HUD
{
	[RequireComponent(typeof(Animator))]
	public class WitchQuestControlGuide : MonoBehaviour
	{
		[SerializeField] private Graphic[] upImage;
		[SerializeField] private Graphic[] downImage;
		[SerializeField] private Graphic[] leftImage;
		[SerializeField] private Graphic[] rightImage;
		[SerializeField] private WitchQuestPuzzleOverlay witchQuest;
		
		private static readonly int AnimRestID = Animator.StringToHash("Reset");
		private static readonly int AnimIsInputtingID = Animator.StringToHash("Is Inputting");
		private static readonly int AnimDirectionID = Animator.StringToHash("Direction");

		private float showControlsTimer;
		private Animator animator;

		private void Awake()
		{
			animator = GetComponent<Animator>();
			// The static event keeps this handler until OnDestroy removes it, so that removal must
			// stay paired with this line.
			WitchQuestPuzzleOverlay.OverlayOpened += WitchQuestPuzzleOverlayOnOverlayOpened;
			witchQuest.PlayerMoveStart += WitchQuestOnPlayerMoveStart;
			witchQuest.PlayerMoveStop += WitchQuestOnPlayerMoveStop;
		}

		private void OnDestroy()
		{
			WitchQuestPuzzleOverlay.OverlayOpened -= WitchQuestPuzzleOverlayOnOverlayOpened;
			witchQuest.PlayerMoveStart -= WitchQuestOnPlayerMoveStart;
			witchQuest.PlayerMoveStop -= WitchQuestOnPlayerMoveStop;
		}

		private void WitchQuestPuzzleOverlayOnOverlayOpened()
		{
			animator.SetTrigger(AnimRestID);
            animator.SetBool(AnimIsInputtingID, false);
            animator.SetInteger(AnimDirectionID, (int)WitchQuestPuzzleOverlay.Direction.None);
		}
		
		private void WitchQuestOnPlayerMoveStart(WitchQuestPuzzleOverlay.Direction direction)
		{
			// Negative values hide the hints, and Update counts up at one per second, so this
			// hides them for up to 10 s unless a move stop shortens the wait.
			showControlsTimer = -10f;
			animator.SetTrigger(AnimRestID);
			animator.SetBool(AnimIsInputtingID, true);
			animator.SetInteger(AnimDirectionID, (int)direction);
		}

		private void WitchQuestOnPlayerMoveStop()
		{
			// Hints return 0.2 s after the player stops moving.
			showControlsTimer = -.2f;
            animator.SetBool(AnimIsInputtingID, false);
            animator.SetInteger(AnimDirectionID, (int)WitchQuestPuzzleOverlay.Direction.None);
		}

		private void Update()
		{
			// Clamps at zero, so once the wait ends the hints depend only on whether each
			// direction is valid.
			showControlsTimer = Mathf.MoveTowards(showControlsTimer, 0f, Time.deltaTime);
			
			UpdateImage(upImage, WitchQuestPuzzleOverlay.Direction.Up);
			UpdateImage(downImage, WitchQuestPuzzleOverlay.Direction.Down);
			UpdateImage(leftImage, WitchQuestPuzzleOverlay.Direction.Left);
			UpdateImage(rightImage, WitchQuestPuzzleOverlay.Direction.Right);
		}

		private void UpdateImage(Graphic[] graphics, WitchQuestPuzzleOverlay.Direction direction)
		{
			Color targetColor = witchQuest.GetDirectionValid(direction) && showControlsTimer >= 0f ? Color.white : Color.clear;
			foreach (Graphic graphic in graphics)
			{
				graphic.color = targetColor;
			}
		}
	}
}
