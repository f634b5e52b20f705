/*
 * Tracks a bounded tax currency and item stacks keyed case-insensitively by item key. GrantItem
 * creates an empty entry on the first grant and lets the entry clamp its quantity to the item's
 * carry limit. It then raises OnItemGranted with the quantities before and after. RevokeItem and
 * PurgeItem delete entries once they run out or on request. Item changes flag the inventory part
 * of the save as dirty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Assertions;

namespace ObraNex.ENA4
{
	[Serializable]
	public class SaveDataPlayerInventory {
	    public const int TaxesMaximum = 100;
	    public const int TaxesMinimum = 0;

	    [field: NonSerialized] public Dictionary<string, Entry> Lookup { get; private set; } = new(StringComparer.OrdinalIgnoreCase);

	    static SaveDataPlayerInventory() {
		    // An empty handler lets GrantItem raise the event without a null check even when
		    // nothing has subscribed.
		    OnItemGranted = delegate { };
	    }


	    [NonSerialized] public int lastEquipmentIndex;

		[NonSerialized] private int taxesCurrency;


		public static event Action<SaveDataPlayerInventory, Item, int, int> OnItemGranted;


		[JsonIgnore] public int TaxesCurrency => taxesCurrency;
		[JsonIgnore] public bool TaxesAtLimit => taxesCurrency >= TaxesMaximum;


		public int DepositTaxes(int value = 1) {
			if (TaxesAtLimit) {
				return value;
			}

			// Returns what did not fit. Holding 95 and depositing 10 accepts 5, reaches 100 and
			// returns 5; at 100 the whole value comes back.
			int acceptedAmount = Mathf.Min(value, TaxesMaximum - taxesCurrency);
			taxesCurrency = Mathf.Clamp(taxesCurrency + acceptedAmount, TaxesMinimum, TaxesMaximum);
			return value - acceptedAmount;
		}

		public bool WithdrawTaxes(int value = 1) {
			// Refuses negative amounts and amounts above the balance, leaving the balance
			// untouched.
			if (taxesCurrency < value || value < 0) {
				return false;
			}

			taxesCurrency -= value;
			return true;
		}


		public void GrantItem(Item item, int quantity = 1) {
			if (item.CarryLimit <= 0) {
				// Item has been disabled or removed from the game. Silently ignore errors.
				return;
			}

			if (!Lookup.ContainsKey(item.Key)) {
				Lookup.Add(item.Key, new Entry(item.Key, 0));
			}

			var entry = Lookup[item.Key];
			int previousQuantity = entry.Quantity;
			// Example with carry limit 3 and 2 held: granting 5 clamps to 3, and the event
			// receives previous 2 and new 3.
			entry.GrantQuantity(quantity);
			OnItemGranted(this, item, previousQuantity, entry.Quantity);
			SaveFileUpdated.NotifyDirty(SaveMutationTarget.Inventory);
		}

		public void RevokeItem(Item item, int quantity = 1) {
			if (!Lookup.TryGetValue(item.Key, out var entry)) {
				return;
			}

			entry.RevokeQuantity(quantity);
			// RevokeQuantity floors at -1, so revoking more than is held yields -1, which logs the
			// warning. Any entry at zero or below is deleted.
			if (entry.Quantity <= 0) {
				if (entry.Quantity < 0) {
					Debug.LogWarning($"The item count went negative when removing {item.Key}. The item will still be removed but it is recommended to verify the player has that many items before removing them or use PurgeItem instead.");
				}

				Lookup.Remove(item.Key);
			}

			SaveFileUpdated.NotifyDirty(SaveMutationTarget.Inventory);
		}

		public void PurgeItem(Item item) {
			if (Lookup.ContainsKey(item.Key)) {
				Lookup.Remove(item.Key);
			}

			SaveFileUpdated.NotifyDirty(SaveMutationTarget.Inventory);
		}


		[System.Serializable]
		public class Entry {
			[UnityEngine.SerializeField]
			[JsonProperty]
			private string item;

			[UnityEngine.SerializeField]
			[JsonProperty]
			private int quantity;

			[UnityEngine.SerializeField]
			[JsonProperty]
			private float firstAcquiredTime = float.MaxValue;

			[UnityEngine.SerializeField]
			[JsonProperty]
			private float latestUpdateTime = float.MinValue;


            [JsonIgnore]
			public string ItemKey => item;

			[JsonIgnore]
			public int Quantity => quantity;

            [JsonIgnore]
			public Item Item => Items.Lookup.GetValueOrDefault(item);


            public Entry(string item, int quantity) {
				this.item = item;
				this.quantity = quantity;
            }


			public void GrantQuantity(int value = 1) {
				// Reads the carry limit through Item, which looks the key up in Items.Lookup.
				quantity = Mathf.Clamp(quantity + value, 0, Item.CarryLimit);
				latestUpdateTime = GameTimer.GetTotalGameTime();
				firstAcquiredTime = Mathf.Min(firstAcquiredTime, latestUpdateTime);
				SaveFileUpdated.NotifyDirty(SaveMutationTarget.Inventory);
            }

            public void RevokeQuantity(int value = 1) {
                quantity = Mathf.Clamp(quantity - value, -1, Item.CarryLimit);
                latestUpdateTime = GameTimer.GetTotalGameTime();
				SaveFileUpdated.NotifyDirty(SaveMutationTarget.Inventory);
			}
		}
	}
}
