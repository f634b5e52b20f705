/*
 * Plays a one-off jackpot sequence across several reels. The static Play restarts AnimationRunner,
 * which fires the animator trigger and a sound, spins every reel for ten seconds, sends each one
 * to TripleSeven, and hides the object a second later. Play and Stop act on the one static
 * instance set in Awake, and a dialogue skip calls Stop while the object is enabled.
 */
using System.Collections;
using FMODUnity;
using ObraNex.ENA4.Audio;
using UnityEngine;

namespace ObraNex.ENA4.UI.HUD
{
	[RequireComponent(typeof(Animator))]
	public class HUDSlotMachineGrand : MonoBehaviour
	{
		[SerializeField] private HUDSlotMachine[] slotMachines;
		[SerializeField] private EventReference playEventRef;
		
		private static readonly int PlayAnimID = Animator.StringToHash("Play");
		private Animator animator;

		private static HUDSlotMachineGrand instance;

		private void Awake()
		{
			animator = GetComponent<Animator>();
			instance = this;
			// Starts hidden, and Play is what activates it; Awake has already recorded the
			// instance by then.
			gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			Dialogue.HUDDialogue.DialogueSkipBegin += HUDDialogueOnDialogueSkipBegin;
		}

		private void OnDisable()
		{
			Dialogue.HUDDialogue.DialogueSkipBegin -= HUDDialogueOnDialogueSkipBegin;
		}

		private static void HUDDialogueOnDialogueSkipBegin() => Stop();
		
		[LMirman.VespaIO.VespaCommand("hud_play_grand_job", Cheat =  true)] public static void Play()
		{
			if (instance == null)
			{
				return;
			}

			instance.gameObject.SetActive(true);
			// Clears any sequence already running, so repeated calls begin from the start.
			instance.StopAllCoroutines();
			instance.StartCoroutine(instance.AnimationRunner());
		}
		
		[LMirman.VespaIO.VespaCommand("hud_stop_grand_job", Cheat =  true)] public static void Stop()
		{
			if (instance == null)
			{
				return;
			}
			
			// Snaps the animator back to the start of Idle so the next Play begins from a clean
			// pose.
			instance.animator.Play("Idle", -1, 0f);
			instance.StopAllCoroutines();
			instance.gameObject.SetActive(false);
		}

		private IEnumerator AnimationRunner()
		{
			animator.SetTrigger(PlayAnimID);
			AudioEvent.PlayOneShotIfDefined(playEventRef);
			foreach (HUDSlotMachine slotMachine in slotMachines)
			{
				slotMachine.SetSpinState(true);
			}

			yield return new WaitForSeconds(10f);
			
			foreach (HUDSlotMachine slotMachine in slotMachines)
			{
				// SpinToSpecific sets ShouldSpin again, so the reel keeps spinning until its next
				// drawn symbol is TripleSeven and then lands.
				slotMachine.SetSpinState(false);
				slotMachine.SpinToSpecific(HUDSlotMachineSprites.IconType.TripleSeven);
			}
			
			yield return new WaitForSeconds(1f);
			
			gameObject.SetActive(false);
		}
	}
}
