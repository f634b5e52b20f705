/*
 * Keeps a case-insensitive map from internal key to AchievementData, built from the database asset
 * loaded from Resources, plus a display-name-to-key dropdown list. The static constructor builds
 * both once, and asset validation rebuilds them. Unknown keys get the asset's default entry.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
	[PublicAPI]
	public static class AchievementsLookup
	{
		private static AchievementData defaultData;

		private static readonly Dictionary<string, AchievementData> Lookup = new Dictionary<string, AchievementData>(StringComparer.OrdinalIgnoreCase);

		public static IEnumerable<string> Keys => Lookup.Keys;
		public static DropdownList<string> dropdownList;

		
		static AchievementsLookup()
		{
			dropdownList = new DropdownList<string>();
			Rebuild();
		}


		[NotNull]
		public static AchievementData GetAchievementDataOrDefault(string internalKey) => Lookup.GetValueOrDefault(internalKey, defaultData);

		public static void Rebuild()
		{
			AchievementsDatabaseAsset asset = Resources.Load<AchievementsDatabaseAsset>("Collections/Achievements");
			
			// On a failed load the earlier map, default and dropdown stay as they were.
			if (asset == null)
			{
				Debug.LogError("Loading of achievement database failed");
				return;
			}
			
			defaultData = asset.DefaultData;
			
			Lookup.Clear();
			foreach (AchievementData definition in asset.Definitions)
			{
				// Add throws on a repeated key (case ignored), which ends the rebuild with the map
				// only partly filled.
				Lookup.Add(definition.InternalKey, definition);
			}
			
			dropdownList = new DropdownList<string>();
			foreach (KeyValuePair<string, AchievementData> pair in Lookup)
			{
				dropdownList.Add(pair.Value.DisplayName, pair.Key);
			}
		}
	}
}
