using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// Component allows for hooking up quests to succeed or fail with unity events directly from the inspector.
	/// </summary>
	public class QuestFailSuccessEmitter : MonoBehaviour
	{
		/// <summary>
		/// When false, only quests that already have a non-inactive save entry are touched.
		/// Finalized quests still pass the existence check.
		/// </summary>
		[SerializeField] private bool appliesToInactiveQuests;
		[SerializeField] private QuestAsset[] quests;

		public void CompleteQuests()
		{
			// A null slot in the array throws when .Quest is read, which stops the remaining
			// quests from being processed.
			foreach (QuestAsset questAsset in quests)
			{
				if (Quests.DoesQuestExist(questAsset.Quest.Key) || appliesToInactiveQuests)
				{
					Quests.CompleteQuest(questAsset.Quest.Key);
				}
			}
		}

		public void FailQuests()
		{
			foreach (QuestAsset questAsset in quests)
			{
				if (Quests.DoesQuestExist(questAsset.Quest.Key) || appliesToInactiveQuests)
				{
					Quests.FailQuest(questAsset.Quest.Key);
				}
			}
		}
	}
}
