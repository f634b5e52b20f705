// Stand-in for the lookup tables (LMirman.Utilities.LookupTable): keyed entries of a collection asset in Resources.
using System.Collections.Generic;
using UnityEngine;

namespace LMirman.Utilities.LookupTable
{
	public interface ILookupCollectionEntry
	{
		string Key { get; }
	}

	public abstract class LookupCollectionAsset<T> : ScriptableObject where T : ILookupCollectionEntry
	{
		public abstract IEnumerable<T> Entries { get; }

		public virtual void InsertEntry(T entry)
		{
			Debug.LogError($"{GetType().Name} does not accept new entries.");
		}
	}

	public class LookupTable<T> where T : ILookupCollectionEntry
	{
		private readonly string resourcePath;

		public LookupTable(string resourcePath, bool autoUpdateOnAssetBundleInit = false, IEqualityComparer<string> comparer = null)
		{
			this.resourcePath = resourcePath;
			Lookup = new Dictionary<string, T>(comparer ?? EqualityComparer<string>.Default);
		}

		public Dictionary<string, T> Lookup { get; }
		public List<T> List { get; } = new List<T>();

		/// <summary>Rebuilds the table from the collection asset at the resource path.</summary>
		public void ReloadResource()
		{
			Lookup.Clear();
			List.Clear();
			LookupCollectionAsset<T> asset = Resources.Load<LookupCollectionAsset<T>>(resourcePath);
			if (asset == null)
			{
				Debug.LogError($"No lookup collection at Resources/{resourcePath}");
				return;
			}

			foreach (T entry in asset.Entries)
			{
				if (entry == null || string.IsNullOrEmpty(entry.Key))
				{
					continue;
				}
				if (Lookup.ContainsKey(entry.Key))
				{
					Debug.LogWarning($"Duplicate key \"{entry.Key}\" in Resources/{resourcePath}");
					continue;
				}

				Lookup.Add(entry.Key, entry);
				List.Add(entry);
			}
		}
	}
}
