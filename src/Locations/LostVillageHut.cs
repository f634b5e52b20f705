/*
 * Plays a timeline on this hut when it is interacted with. It takes a one-time special animation
 * from the parent director if any remain and the default one otherwise, and holds the player under
 * a cutscene restriction until playback ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using ObraNex.ENA4.Rendering;

namespace ObraNex.ENA4.Locations
{
	[RequireComponent(typeof(PlayableDirector))]
	public class LostVillageHut : MonoBehaviour
	{
		[SerializeField] private TimelineAsset defaultAnim;

		private PlayableDirector playableDirector;
		private LostVillageHutDirector hutDirector;

		private void Awake()
		{
			playableDirector = GetComponent<PlayableDirector>();
			hutDirector = GetComponentInParent<LostVillageHutDirector>();
		}

		public void Interact()
		{
			hutDirector.OnHutInteracted();

			bool specialExecuted = hutDirector.TryPopRandomAnimation(out TimelineAsset specialAnimation);
			TimelineAsset playableAsset = specialExecuted ? specialAnimation : defaultAnim;

			playableDirector.playableAsset = playableAsset;
            
            // Only the first track named exactly Cinemachine Track is bound to the main camera
            // brain.
            foreach (TrackAsset trackAsset in playableAsset.GetOutputTracks())
            {
                if (trackAsset.name.Equals("Cinemachine Track"))
                {
                    playableDirector.SetGenericBinding(trackAsset, CameraController.MainBrain);
                    break;
                }
            }
            
			playableDirector.Play();
			StartCoroutine(LockPlayer());
		}

		private IEnumerator LockPlayer()
		{
			GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
			
			// Waiting a frame first lets the director enter its playing state before the stop
			// check runs.
			yield return null;

			yield return new WaitUntil(() => playableDirector.state != PlayState.Playing || playableDirector.time >= playableDirector.duration);
			
			GameContext.RemoveRestriction(this);
		}
	}
}
