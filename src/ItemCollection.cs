/*
 * Item collection asset whose list backs the item lookup table. Entries are read from the list and
 * new ones are appended to its end.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using LMirman.Utilities.LookupTable;
using UnityEngine;

namespace ObraNex.ENA4
{
    [CreateAssetMenu(menuName = "ENA Dream BBQ/Collections/Item Collection")]
    public class ItemCollection : LookupCollectionAsset<Item>
    {
        public List<Item> items = new List<Item>();
        
        [PublicAPI] public override IEnumerable<Item> Entries => items;
        [PublicAPI] public override void InsertEntry(Item entry) => items.Add(entry);
    }
}
