using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// The collectable keys of the collectables collection in Resources, cleansed as the collection
	/// cleanses them and matched ignoring case.
	/// </summary>
	[PublicAPI]
	public static class CollectableLookup
	{
		private const string CollectionPath = "Collections/Collectables";

		private static readonly HashSet<string> Lookup = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private static readonly List<string> OrderedKeys = new List<string>();

		/// <summary>
		/// In the collection's order, each key once.
		/// </summary>
		public static IEnumerable<string> Keys => OrderedKeys;
		public static DropdownList<string> dropdownList;

		static CollectableLookup()
		{
			dropdownList = new DropdownList<string>();
			Rebuild();
		}

		public static void Rebuild()
		{
			CollectableKeyCollection asset = Resources.Load<CollectableKeyCollection>(CollectionPath);

			if (asset == null)
			{
				Debug.LogError("Loading of collectable collection failed");
				return;
			}

			Lookup.Clear();
			OrderedKeys.Clear();
			foreach (string rawKey in asset.Keys)
			{
				// Empty entries are skipped and a repeated key is listed once.
				if (string.IsNullOrWhiteSpace(rawKey))
				{
					continue;
				}
				string key = CollectableKeyCollection.CleanseKey(rawKey);
				if (Lookup.Add(key))
				{
					OrderedKeys.Add(key);
				}
			}

			// A fresh list replaces the old one, so removed keys drop out of the dropdown.
			dropdownList = new DropdownList<string>();
			foreach (string key in OrderedKeys)
			{
				dropdownList.Add(key, key);
			}
		}
	}
}
