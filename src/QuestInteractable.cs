/*
 * Changes quest state when interacted with. Depending on the serialized behavior, it activates the
 * quest, sets the named objective's progress to 1, or completes the quest, each through the
 * quest's key. Any other value does nothing.
 */
using System;
using ObraNex.ENA4.UI.HUD.Dialogue;
using UnityEngine;

namespace ObraNex.ENA4
{
	[Obsolete("This component is really old and unmaintained, please use a regular Interactable and a QuestEmitter instead.")]
	public class QuestInteractable : Interactable
	{
		[SerializeField] private QuestAsset quest;
		[SerializeField] private string objective;
		[SerializeField] private Behavior behavior;

		private Quest Quest => quest;

		protected override void OnTrigger()
		{
			switch (behavior)
			{
				case Behavior.StartQuest:
					Quests.ActivateQuest(Quest.Key);
					break;
				case Behavior.SetObjective:
					Quests.SetObjectiveProgress(Quest.Key, objective, 1f);
					break;
				case Behavior.SetComplete:
					Quests.CompleteQuest(Quest.Key);
					break;
				default:
					break;
			}
			
		}

		public enum Behavior
		{
			StartQuest,
			SetObjective,
			SetComplete
		}
	}
}
