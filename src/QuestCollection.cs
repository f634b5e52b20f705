/*
 * Presents a list of QuestAsset references as the Quest entries of a lookup collection, converting
 * each asset through QuestAsset's implicit operator.
 */
using System.Collections.Generic;
using System.Linq;
using LMirman.Utilities.LookupTable;
using UnityEngine;

namespace ObraNex.ENA4
{
	[CreateAssetMenu(fileName = "Quests", menuName = "ENA Dream BBQ/Collections/Quest Collection")]
	public class QuestCollection : LookupCollectionAsset<Quest>
	{
		public override IEnumerable<Quest> Entries
			=> GetEnumerable();

		/// <summary>
		/// Lazy: each enumeration converts the current list again, and a null asset yields a null
		/// entry.
		/// </summary>
		private IEnumerable<Quest> GetEnumerable()
			=> quests.Select(asset => (Quest)asset);
		
		[SerializeField] private List<QuestAsset> quests = new List<QuestAsset>();
	}
}
