/*
 * Plays the cold-open logo sound before the splash screen in built players, then, when the boot
 * scene starts, either continues the current save into the cold open or moves to the Menu scene.
 * Which one runs depends on whether the meta save records the cold open as cleared.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class BootDirector : MonoBehaviour
	{
		private readonly SceneChanger menuSceneChanger = new SceneChanger("Menu", SceneChanger.NotifyType.None);

		private IEnumerator Start()
		{
			// Waits one frame, so the save check and scene change run after every other object's
			// Start in the boot scene's first frame.
			yield return null;
			if (!MetaSaveFile.Current.HasClearedColdOpen)
				SaveFile.CurrentSave.ContinueGame(true, 1f, 1f);
			else
				menuSceneChanger.GoToDestination();
		}

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
		private static void PlayBootSound()
		{
			// The logo sound is skipped when running in the editor.
			if (Application.isEditor) return;
			
			var instance = RuntimeManager.CreateInstance("event:/Misc/Logos and Menus/ColdOpenLogos");
			instance.start();
			// Releasing right after start does not cut the sound off: FMOD frees a released
			// instance only once it has stopped playing.
			instance.release();
			
			// Kick the FMOD update to ensure music sources spawn immediately as intended
			RuntimeManager.StudioSystem.update();
		}
	}
}
