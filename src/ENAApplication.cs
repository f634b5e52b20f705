using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
	[PublicAPI]
	public static class ENAApplication
	{
		public const string IncludeFutureContentDefinition = "FUTURE_CONTENT";
		public const int SaveFileCount = 3;
		public const bool IncludesFutureContent =
		#if FUTURE_CONTENT
			true;
		#else
			false;
		#endif

		
		public static void ResetAllUserDataAndQuit()
		{
			ResetAllSaveData();
			
			Preferences.ResetToDefaults();
			
			CloseGame();
		}
		
		public static void ResetAllSaveData()
		{
			for (int i = 0; i < SaveFileCount; i++)
			{
				SaveFile.ResetSave(i);
				SaveFile.DeleteSave(i);
			}
			
			MetaSaveFile.ResetSaveFile();
			MetaSaveFile.DeleteSave();
		}

		public static void CloseGame()
		{
			Application.Quit();
		}
	}
}
