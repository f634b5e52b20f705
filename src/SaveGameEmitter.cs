/*
 * Lets scene events save the game. SaveGame always writes, while SoftSaveGame writes only when the
 * player has control and enough engine time has passed since the last save.
 */
using ObraNex.ENA4.UI.HUD;
using ObraNex.ENA4.UI.HUD.Dialogue;
using UnityEngine;

namespace ObraNex.ENA4
{
	[AddComponentMenu("ENA/ Emitters/Save Game Emitter")]
	public class SaveGameEmitter : MonoBehaviour
	{
		[SerializeField][Tooltip("The amount of time, in seconds, since the last save required for SoftSaveGame to actually write the save")][Min(0f)] 
		private float softSaveAgeRequirement = 60f;
		
		public void SaveGame(string entranceFlag)
		{
			SaveFile.WriteSaveWithEntrance(entranceFlag);
		}

		public void SoftSaveGame(string entranceFlag)
		{
			if (!GameContext.CanControlPlayer || GameContext.InCutscene || HUDDialogue.IsRunning)
			{
				return;
			}
			
			// With the default of 60 s, a call 45 s after the last save is skipped, and a call at
			// 61 s writes.
			if (SaveFile.EngineTimeSinceLastSave < softSaveAgeRequirement)
			{
				return;
			}

			SaveFile.WriteSaveWithEntrance(entranceFlag);
		}

		public void UnsetSaveNotification()
		{
			HUDSaveNotificationValue.ShouldShowSaveAnimation = false;
		}
	}
}
