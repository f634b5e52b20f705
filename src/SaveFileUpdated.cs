using System;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// A monobehaviour responsible for managing events fed to the AnySaveMutated event stream.
	/// It is created in the AfterSceneLoad stage (See the RuntimeInitializeOnLoadMethod call) and persists between scenes through DontDestroyOnLoad.
	/// </summary>
	[DisallowMultipleComponent]
	[PublicAPI]
	public class SaveFileUpdated : MonoBehaviour
	{
		public static event Action<SaveMutationTarget> AnySaveMutated = _ => { };
		public static event Action GameStateMutated = () => { };
		public static event Action InventoryMutated = () => { };
		public static event Action QuestDataMutated = () => { };
		public static event Action GenericDataMutated = () => { };
		public static event Action DialogueDataMutated = () => { };
		public static event Action InputGuideDataMutated = () => { };
		public static event Action DialogueNodeVisitsMutated = () => { };
		
		/// <summary>
		/// Flags gathered since the last LateUpdate; many NotifyDirty calls in one frame produce
		/// one event per target.
		/// </summary>
		private static SaveMutationTarget mutatedTargets;
		private static SaveFileUpdated instance;

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
		private static void CreateSaveFileUpdated()
		{
			DontDestroyOnLoad(new GameObject("Save File Updated Runner", typeof(SaveFileUpdated)));
		}

		private void Awake()
		{
			if (instance != null)
			{
				// Only the component is removed; its runner GameObject stays in the scene.
				Destroy(this);
				return;
			}

			instance = this;
		}

		private void LateUpdate()
		{
			SaveMutationTarget mutations = mutatedTargets;
			// Clear the mutated targets beforehand so we don't get any mutations later on from subscribers independently updating the save during this frame (which would cause mutations on the next frame)
			mutatedTargets = SaveMutationTarget.None;
			
			if (mutations == SaveMutationTarget.None)
			{
				return;
			}

			// The combined event fires first, then one event per flag in a fixed order.
			InvokeSaveMutated(mutations);

			if (mutations.HasFlag(SaveMutationTarget.GameState))
			{
				InvokeEvent(GameStateMutated);
			}

			if (mutations.HasFlag(SaveMutationTarget.Inventory))
			{
				InvokeEvent(InventoryMutated);
			}

			if (mutations.HasFlag(SaveMutationTarget.QuestData))
			{
				InvokeEvent(QuestDataMutated);
			}

			if (mutations.HasFlag(SaveMutationTarget.GenericData))
			{
				InvokeEvent(GenericDataMutated);
			}

			if (mutations.HasFlag(SaveMutationTarget.GenericDialogueData))
			{
				InvokeEvent(DialogueDataMutated);
			}
			
			if (mutations.HasFlag(SaveMutationTarget.GenericInputGuideData))
			{
				InvokeEvent(InputGuideDataMutated);
			}
			
			if (mutations.HasFlag(SaveMutationTarget.DialogueNodeVisits))
			{
				InvokeEvent(DialogueNodeVisitsMutated);
			}
		}

		private static void InvokeEvent(Action action)
		{
			action.Invoke();
		}

		private static void InvokeSaveMutated(SaveMutationTarget mutationTarget) => AnySaveMutated.Invoke(mutationTarget);

		public static void NotifyDirty(SaveMutationTarget mutationTarget)
		{
			// Safe to call at any time; it only ORs in the flag and never invokes subscribers
			// directly.
			mutatedTargets |= mutationTarget;
		}
	}
}
