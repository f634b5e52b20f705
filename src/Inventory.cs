/*
 * Static entry points for the player inventory stored in the current save, resolved against the
 * Items database. Grant, revoke and purge are also registered as cheat console commands. Each
 * looks the key up in Items.Lookup first, and if the key is unknown it logs an error and does
 * nothing. Query helpers read quantities from the save's inventory lookup, and one shared autofill
 * handler suggests item keys for the console commands.
 */
using LMirman.VespaIO;
using Console = LMirman.VespaIO.Console;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    ///     General framework for item-based behaviour and the player inventory
    /// </summary>
    public static class Inventory
    {
        [VespaCommand("item_grant", Cheat = true)]
        public static void GrantItem(string key, int quantity = 1)
        {
            // Zero or negative quantities are raised to 1.
            quantity = Mathf.Max(quantity, 1);
            if (!Items.Lookup.TryGetValue(key, out Item item))
            {
                DevConsole.Log($"No item found in database with name: {key}", Console.LogStyling.Error);
                return;
            }

            if (!ItemHasVacantSpace(item, 1))
            {
                DevConsole.Log($"Inventory at capacity of item: {key}", Console.LogStyling.Error);
                return;
            }

            SaveFile.CurrentSave.Inventory.GrantItem(item, quantity);
        }

        public static bool HasItem(string itemID)
        {
            // An entry whose quantity is 0 or below counts as not held.
            return SaveFile.CurrentSave.Inventory.Lookup.TryGetValue(itemID, out SaveDataPlayerInventory.Entry savedEntry) && savedEntry.Quantity > 0;
        }

        public static int GetItemCount(string itemID)
        {
            // Unknown IDs report 0 instead of failing.
            if (!SaveFile.CurrentSave.Inventory.Lookup.TryGetValue(itemID, out SaveDataPlayerInventory.Entry savedEntry))
            {
                return 0;
            }

            return savedEntry.Quantity;
        }

        public static bool ItemHasVacantSpace(string itemID, int quantity = 1)
        {
            // False when the ID is not in the Items database.
            return Items.Lookup.TryGetValue(itemID, out Item item) && ItemHasVacantSpace(item, quantity);
        }

        public static bool ItemHasVacantSpace(Item item, int quantity = 1)
        {
            // An item not currently held always has room. Otherwise, holding 2 with a carry limit
            // of 3 allows adding 1 (3 is not over 3) but not 2 (4 > 3).
            return !HasItem(item.Key) || !(SaveFile.CurrentSave.Inventory.Lookup[item.Key].Quantity + quantity > item.CarryLimit);
        }

        [VespaCommand("item_revoke", Cheat = true)]
        public static void RevokeItem(string itemID, int count = 1)
        {
            if (!Items.Lookup.TryGetValue(itemID, out Item item))
            {
                DevConsole.Log($"No item found in database with name: {itemID}", Console.LogStyling.Error);
                return;
            }
            
            SaveFile.CurrentSave.Inventory.RevokeItem(item, count);
        }

        [VespaCommand("item_purge", Cheat = true)]
        public static void PurgeItem(string itemID)
        {
            if (!Items.Lookup.TryGetValue(itemID, out Item item))
            {
                DevConsole.Log($"No item found in database with name: {itemID}", Console.LogStyling.Error);
                return;
            }
            
            SaveFile.CurrentSave.Inventory.PurgeItem(item);
        }

        [CommandAutofill("item_grant")]
        [CommandAutofill("item_revoke")]
        [CommandAutofill("item_purge")]
        [CommandAutofill("local_equipment_grant")]
        [CommandAutofill("local_equipment_revoke")]
        private static AutofillValue GetItemAutofill(AutofillBuilder builder)
        {
            // Only the first argument, the item key, is completed; other positions get no
            // suggestion.
            if (builder.RelevantParameterIndex != 0)
            {
                return null;
            }
            
            string inputText = builder.GetRelevantWordText();
            // Returns the first key in dictionary enumeration order that starts with the typed
            // text, ignoring case, and is not excluded by the builder.
            foreach (string itemID in Items.Lookup.Keys)
            {
                if (itemID.StartsWith(inputText, System.StringComparison.OrdinalIgnoreCase) && !builder.Exclusions.Contains(itemID))
                {
                    return builder.CreateAutofill(itemID);
                }
            }

            return null;
        }
    }
}
