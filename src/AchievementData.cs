/*
 * A serializable record of three inspector-set strings for one achievement: a label, the internal
 * key AchievementsLookup indexes by, and the Steam API name that Achievements reads and writes.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
	[System.Serializable]
	public class AchievementData
	{
		[Header("General")]
		[Tooltip("Internal name used for identifying this achievement. Does NOT have to match the display name in Steamworks API but really should for usability."), SerializeField]
		private string displayName = null;
		
		[Tooltip("The key used to identify this achievement on the application side. If we were to deploy to multiple platforms this will enable a translation layer depending on runtime."), SerializeField]
		private string internalKey = null;
		
		[Header("Steamworks")]
		[Tooltip("The external `API Name` used to access this achievement on Steam through the Steamworks API"), SerializeField]
		private string steamworksKey = null;
		
		public string DisplayName => displayName;
		/// <summary>
		/// Keys are matched ignoring case, so two entries that differ only in case clash when the
		/// lookup is built.
		/// </summary>
		public string InternalKey => internalKey;
		public string SteamworksKey => steamworksKey;
	}
}
