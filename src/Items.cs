/*
 * Static access to the item database, built once in the static constructor from the
 * Collections/Items resource. An OrdinalIgnoreCase comparer is passed to the lookup table.
 */
using System;
using System.Collections.Generic;
using LMirman.Utilities.LookupTable;

namespace ObraNex.ENA4
{
    public static class Items
    {
        private static readonly LookupTable<Item> ItemLookup;
        
        public static Dictionary<string, Item> Lookup => ItemLookup.Lookup;
        public static IEnumerable<Item> ItemList => ItemLookup.List;
        
        static Items()
        {
            ItemLookup = new LookupTable<Item>(
                "Collections/Items", 
                false, 
                StringComparer.OrdinalIgnoreCase);
            
            ItemLookup.ReloadResource();
        }
    }
}
