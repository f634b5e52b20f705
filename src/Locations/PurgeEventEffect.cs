/*
 * Runs a purge effect once (an event, the goo cutscene, then a named state on every effect
 * animator). Separately, it asks a scene gateway to teleport.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace ObraNex.ENA4.Locations
{
	public class PurgeEventEffect : MonoBehaviour
	{
		[SerializeField] private Animator[] effectAnimators;
		[SerializeField] private PlayableDirector gooCutscene;
		[SerializeField] private UnityEvent onEffectTriggered;
		[SerializeField] private UnityEvent onTeleportStart;
		
		[Header("Force Teleport")] 
		[SerializeField] private SceneGateway sceneGateway;
		[SerializeField] private string _eventAnimationName = "VomitOpen_PurgeOFF";

		private bool hasInvoked;
		
		public void Invoke()
		{
			if (hasInvoked)
			{
				return;
			}

			// Set before any work and never cleared, so later calls on this instance do nothing.
			hasInvoked = true;
			
			onEffectTriggered.Invoke();
			gooCutscene.Play();
			
			foreach (Animator animator in effectAnimators)
			{
				animator.Play(_eventAnimationName);
			}
		}

		public void Teleport()
		{
			onTeleportStart.Invoke();
			sceneGateway.Teleport();
			// The cutscene restriction is registered with this component as its owner after the
			// teleport is requested.
			GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
		}
	}
}
