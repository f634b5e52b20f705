/*
 * A ScriptableObject asset holding the achievement definitions and a fallback entry, which
 * AchievementsLookup loads from Resources and indexes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4
{
	[CreateAssetMenu(fileName = "New Achievements Database", menuName = "ENA Dream BBQ/Achievements Database")]
	public class AchievementsDatabaseAsset : ScriptableObject
	{
		[SerializeField] private AchievementData[] dataDefinitions = new AchievementData[0];
		[SerializeField] private AchievementData defaultData;
		
		public IEnumerable<AchievementData> Definitions => dataDefinitions;
		public AchievementData DefaultData => defaultData;


		/// <summary>
		/// Editing in the inspector rebuilds the lookup from the Resources copy.
		/// </summary>
		private void OnValidate()
		{
			AchievementsLookup.Rebuild();
		}
	}
}
