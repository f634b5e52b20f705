using JetBrains.Annotations;
using Steamworks;
using UnityEngine;

namespace ObraNex.ENA4
{
	[PublicAPI]
	public static class Achievements
	{
		[PublicAPI]
		public enum UnlockState
		{
			Uninitialized   = -1,
			Locked          =  0,
			Unlocked        =  1,
		}

		private static readonly Callback<UserStatsReceived_t> UserStatsReceivedCallback;


		#region Initialization

		private static void OnUserStatsReceived(UserStatsReceived_t pCallback)
		{
			if (pCallback.m_eResult != EResult.k_EResultOK)
			{
				Debug.LogError($"An error occurred when requesting Steam Achievement data! Error code: {pCallback.m_eResult}");
				return;
			}
			
			Debug.Log($"Successfully loaded Steam Achievements for \"{pCallback.m_steamIDUser}\"");
		}
		
		static Achievements()
		{
			if (SteamManager.Initialized && SteamUserStats.RequestCurrentStats())
			{
				UserStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
			}
			else if (SteamManager.ShouldInitialize)
			{
				Debug.LogError("Failed to request Steam Achievement data!");
			}
		}
		

#if UNITY_EDITOR
		[UnityEditor.InitializeOnLoadMethod]
#endif
		[RuntimeInitializeOnLoadMethod]
		private static void InitializeOnLoad() { }
		
		#endregion
		

		[Pure]
		public static UnlockState GetUnlockState(string internalKey)
		{
			if (!SteamManager.Initialized)
			{
				return UnlockState.Uninitialized;
			}

			string steamworksKey = AchievementsLookup.GetAchievementDataOrDefault(internalKey).SteamworksKey;

			return !SteamUserStats.GetAchievement(steamworksKey, out bool unlockStatus) ? UnlockState.Uninitialized : unlockStatus ? UnlockState.Unlocked : UnlockState.Locked;
		}

		[Pure]
		public static bool GetIsUnlocked(string internalKey) => GetUnlockState(internalKey) == UnlockState.Unlocked;

		
		private static void SetAchievementUnlockStatus(string internalKey, bool unlockValue)
		{
			string steamworksKey = AchievementsLookup.GetAchievementDataOrDefault(internalKey).SteamworksKey;
			UnlockState unlockState = GetUnlockState(internalKey);
			
			// Achievement did not exist or was not ready
			if (unlockState == UnlockState.Uninitialized)
			{
				if (SteamManager.ShouldInitialize)
				{
					Debug.LogError($"Tried to set Steam achievement \"{steamworksKey}\" to [{unlockValue}] but the achievement did not exist or the API was not ready");
				}
				return;
			}

			if (unlockValue)
			{
				SteamUserStats.SetAchievement(steamworksKey);
				
				// If previously locked, store new unlock status
				if (unlockState == UnlockState.Locked)
				{
					SteamUserStats.StoreStats();
				}
			}
			else
			{
				SteamUserStats.ClearAchievement(steamworksKey);
				
				// If previously unlocked, store new unlock status
				if (unlockState == UnlockState.Unlocked)
				{
					SteamUserStats.StoreStats();
				}
			}
		}

		/// <summary>
		/// Unlock the requested achievement using Steamworks API.
		/// </summary>
		/// <param name="internalKey">The internal reference key for the achievement</param>
		public static void UnlockAchievement(string internalKey) => SetAchievementUnlockStatus(internalKey, true);
		
		/// <summary>
		/// Resets the requested achievement using Steamworks API. Relocks the achievement and requires it to be granted again.
		/// </summary>
		/// <param name="internalKey">The internal reference key for the achievement</param>
		private static void ResetAchievement(string internalKey) => SetAchievementUnlockStatus(internalKey, false);
	}
}
