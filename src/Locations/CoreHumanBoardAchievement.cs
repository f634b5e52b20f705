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
		/// Unlocks only when the board was never marked as placed; calling MarkHumanBoardAsPlaced
		/// first blocks it permanently for this instance.
		/// </summary>
		public void EvaluateAchievement()
		{
			if (hasPlacedHumanBoard)
			{
				return;
			}
			
			Achievements.UnlockAchievement(AchievementKey);
		}
	}
}
