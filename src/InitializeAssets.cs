/*
 * Runs startup work through Unity's load hooks. AfterAssembliesLoaded fires before
 * BeforeSceneLoad, so audio banks, the dialogue project and the video/audio preferences are set up
 * before the text-animation database is cached.
 */
using FMODUnity;
using ObraNex.ENA4.Audio;
using ObraNex.ENA4.UI.HUD.Dialogue;
using LMirman.VespaIO;
using UnityEngine;

namespace ObraNex.ENA4
{
	public static class InitializeAssets
	{
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
		private static void InitializeAfterAssembliesLoad()
		{
			AudioBankManager.LoadDefaultBanks();
			AudioBankManager.LoadAllChapterBanks();
			
			HUDDialogueProjectManager.Initialize();

			// Only screen, quality and audio are applied this early. Input-related categories are
			// handled by the Preferences update events.
			Preferences.EstablishExpensivePreferences(PreferenceCategory.VideoScreen | PreferenceCategory.VideoQuality | PreferenceCategory.Audio);
		}

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void CacheAssets()
		{
			Febucci.UI.Core.TAnimBuilder.InitializeGlobalDatabase();
		}
	}
}
