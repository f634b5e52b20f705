/*
 * Opens the lost village with a cutscene. A high-priority virtual camera and a cutscene
 * restriction are held from Awake until the frame after the timeline cinematic starts, and Start
 * waits up to one second for the intro video to preload first.
 */
using System.Collections;
using Cinemachine;
using ObraNex.ENA4.Rendering;
using NaughtyAttributes;
using UnityEngine;
using ObraNex.ENA4.UI;

namespace ObraNex.ENA4.Locations
{
	public class LostVillageIntro : MonoBehaviour
	{
		[SerializeField, Required] private CinemachineVirtualCamera virtualCamera;
		[SerializeField, Required] private TimelineCinematic timelineCinematic;
		[SerializeField, Required] private VideoClipBundle introClipPreload;

		private void Awake()
		{
			virtualCamera.Priority = 1024;
			GameContext.SetRestriction(this, GameContext.RestrictContext.Cutscene);
		}
		
		private IEnumerator Start()
		{
			// Preload video and wait a maximum of 1 second.
			ScreenSpaceVideo.Preload(introClipPreload.GetClip());

			float timer = 1f;
			while (!ScreenSpaceVideo.IsClipPreloaded(introClipPreload.GetClip()) && timer > 0)
			{
				timer -= Time.deltaTime;
				yield return null;
			}

			timelineCinematic.PlayCutscene();

			yield return null;
			
			GameContext.RemoveRestriction(this);
			virtualCamera.Priority = int.MinValue;
		}

		private void OnDestroy()
		{
			// Clearing here as well releases the restriction if the object is destroyed before
			// Start reaches its own removal.
			GameContext.RemoveRestriction(this);
		}
	}
}
