/*
 * Counts visits per dialogue node name, matching names case-insensitively, and flags the save as
 * dirty on every change.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine.Assertions;

namespace ObraNex.ENA4
{
	[System.Serializable]
	public class SaveDataNodeTraversalHistory {
		[JsonProperty]
		private Dictionary<string, int> historyLookup = new(StringComparer.OrdinalIgnoreCase);


		public int GetNodeVisitCount(string nodeName) {
			if (string.IsNullOrWhiteSpace(nodeName)) {
				// -1 marks a null or blank name, which keeps it apart from 0 for a node never
				// visited.
				return -1;
			}

			return historyLookup.GetValueOrDefault(nodeName, 0);
		}


		public void MarkNodeVisit(string nodeName) {
			if (string.IsNullOrWhiteSpace(nodeName)) {
				return;
			}

			if (!historyLookup.TryAdd(nodeName, 1)) {
				historyLookup[nodeName]++;
			}

			SaveFileUpdated.NotifyDirty(SaveMutationTarget.DialogueNodeVisits);
		}

		public void ResetNode(string nodeName) {
			if (string.IsNullOrWhiteSpace(nodeName)) {
				return;
			}

			// Stores 0 instead of removing the key, so GetNodeVisitCount reads the same as it does
			// for an unvisited node.
			historyLookup[nodeName] = 0;
			SaveFileUpdated.NotifyDirty(SaveMutationTarget.DialogueNodeVisits);
		}

		public void ResetAllNodes() {
			historyLookup.Clear();
			SaveFileUpdated.NotifyDirty(SaveMutationTarget.DialogueNodeVisits);
		}
	}
}
