using System.Collections;
using JetBrains.Annotations;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	/// <summary>
	/// Component for swapping to a new player spawn point (usually in a <see cref="Location"/>). Plays a fade effect in
	/// ways suited to making a transition between locations.
	/// </summary>
	[PublicAPI]
	public class BathroomTheodoraTransition : MonoBehaviour
	{
		[Header("Components")]
		[SerializeField, Required] private PlayerRelocator playerRelocator;
		[SerializeField, Required] private GameObject screenEffectFade;

		[Header("Initial Fade Properties")]
		[SerializeField] private UI.FadeScreenEffect.FadeProperties fadeProperties;

		/// <summary>
		/// Set when the coroutine begins, not when it ends, so a second StartTransition is ignored
		/// even if the first one bailed out early.
		/// </summary>
		private bool hasBegunTransition;

		[Header("Sequence Properties")]
		[SerializeField] private string dialogueNode = "Theodora_Remember";
		[SerializeField, Min(0)] private float relocateAfter = 5f;

		/// <summary>
		/// Starts the transition process, if it hasn't started already
		/// </summary>
		public void StartTransition()
		{
			if (hasBegunTransition)
			{
				return;
			}

			StartCoroutine(Transition());
		}

		/// <summary>
		/// Teleports the player to a new location. The player's surroundings will fade out and then fade back in.
		/// </summary>
		private IEnumerator Transition()
		{
			// Read before the flag is set; with no player the transition is still marked as begun
			// and can never run again.
			PlayerCore playerCore = PlayerCore.Instance;
			hasBegunTransition = true;

			if (playerCore == null)
			{
				Debug.LogError("Disappointing");
				yield break;
			}

			// The finally block undoes the restriction, disarm and fade even if the object is
			// destroyed or the coroutine stopped mid-way.
			try
			{
				GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
				playerCore.Equipment.SetDisarm(this, -1);
				
				ScreenSpaceEffect fade = ScreenSpaceEffectManager.FindScreenSpaceEffect(screenEffectFade);
				fade.Play();
				if (fade.TryGetComponent(out UI.FadeScreenEffect fadeScreenEffect))
				{
					fadeScreenEffect.SetProperties(fadeProperties);
				}

				// Waits out the fade's exit duration so dialogue starts once the screen has
				// finished fading.
				yield return new WaitForSeconds(fadeProperties.exit.duration);
				
				HUDDialogue.StartDialogue(dialogueNode, true);
				yield return new WaitForSeconds(relocateAfter);
				playerRelocator.RelocatePlayer();
				
				// Dialogue is killed only after relocation finishes, so it keeps playing through
				// the move.
				yield return new WaitWhile(() => playerRelocator.IsRelocating);
				
				HUDDialogue.KillCurrentDialogue();
			}
			finally
			{
				playerCore.Equipment.UnsetDisarm(this);
				ScreenSpaceEffectManager.DestroyScreenSpaceEffect(screenEffectFade);
				GameContext.RemoveRestriction(this);
			}
		}
	}
}
