/*
 * Asset that holds a list of collectable keys. Each edit in the inspector normalizes every key and
 * then rebuilds CollectableLookup.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
	
namespace ObraNex.ENA4
{
	[CreateAssetMenu(fileName = "New Collectable Lookup", menuName = "ENA Dream BBQ/Collections/Collectable Lookup")]
	public class CollectableKeyCollection : ScriptableObject
	{
		[SerializeField]
		private List<string> collectableKeys = new List<string>();
		
		public IEnumerable<string> Keys => collectableKeys;

		[Pure]
		public static string CleanseKey(string key)
		{
			// Lowercases and turns spaces into underscores, e.g. "Red Hat" becomes "red_hat";
			// other characters are left as they are.
			return key.ToLowerInvariant().Replace(' ', '_');
		}

		private void OnValidate()
		{
			for (var i = 0; i < collectableKeys.Count; i++)
			{
				collectableKeys[i] = CleanseKey(collectableKeys[i]);
			}
			// The rebuild comes after the loop, so the lookup reads the keys already cleansed.
			CollectableLookup.Rebuild();
		}
	}
}
