/*
 * Reports whether the player owns a DLC by asking Steam if the account is subscribed to that DLC's
 * app ID.
 */
using System;
using JetBrains.Annotations;
using Steamworks;

namespace ObraNex.ENA4
{
	[PublicAPI]
	public static class DLCOwnership
	{
		[PublicAPI]
		public enum DLCType
		{
			Undefined,
			SupporterEdition,
		}

		private const uint SupporterEditionSteamAppID = 3416090;
		
		public static bool OwnsSupporterEdition => OwnsContent(DLCType.SupporterEdition);

		public static bool OwnsContent(DLCType dlcType)
		{
			// If Steam is not initialized the result is false; Undefined or any unlisted value
			// throws instead.
			switch (dlcType)
			{
				case DLCType.SupporterEdition:
					if (SteamManager.Initialized && SteamApps.BIsSubscribedApp(new AppId_t(SupporterEditionSteamAppID)))
					{
						return true;
					}
					
					break;
				
				default:
					throw new ArgumentOutOfRangeException(nameof(dlcType), dlcType, null);
			}

			return false;
		}
	}
}
