using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI.HUD.Dialogue;

namespace ObraNex.ENA4.UI
{
	public partial class DialogueSkipperOverlay
	{
		/// <summary>
		/// What a skip would do now, with the text the overlay shows for it. A dialogue that allows
		/// cancelling comes first (with its own description), then a playing timeline cinematic,
		/// then a dialogue cinematic that can be skipped. Any other running dialogue or cutscene
		/// can only be paused; with neither, the overlay is unavailable.
		/// </summary>
		private static (SkipCandidate, string) GetSkipCandidate()
		{
			HUDDialogue dialogue = HUDDialogue.IsRunning ? HUDDialogue.Instance : null;
			if (dialogue != null && dialogue.CancelState.canCancel)
			{
				return (SkipCandidate.DialogueCancel, dialogue.CancelState.cancelDescription);
			}

			if (TimelineCinematic.AnyCinematicActive)
			{
				return (SkipCandidate.TimelineSkip, DefaultSkipText);
			}

			if (dialogue != null && dialogue.CanSkipCinematic)
			{
				return (SkipCandidate.DialogueSkip, DefaultSkipText);
			}

			if (dialogue != null || GameContext.InCutscene)
			{
				return (SkipCandidate.PauseOnly, DefaultCantSkipText);
			}

			return (SkipCandidate.Unavailable, DefaultCantSkipText);
		}
	}
}
