using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	[PublicAPI]
	public class CoreHumanBoardAchievement : MonoBehaviour
	{
		private const string AchievementKey = "ACH_CORE_CROSS_W_BOARD";
		private const string EquipmentKey = "equip_board";

		private bool hasPlacedHumanBoard;
		
		public void MarkHumanBoardAsPlaced()
		{
			hasPlacedHumanBoard = true;
		}

		/// <summary>
		/// Unlocks only once the board has been marked as placed; before MarkHumanBoardAsPlaced it
		/// does nothing.
		/// </summary>
		public void EvaluateAchievement()
		{
			if (!hasPlacedHumanBoard)
			{
				return;
			}
			
			Achievements.UnlockAchievement(AchievementKey);
		}
	}
}
