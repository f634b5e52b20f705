/*
 * On enable, gathers inventory entries whose category shares a flag with itemCategory, then adds
 * matching equipped entries. It fills pooled slots with them and pads up to minimumItems with
 * placeholders. It then sets the empty-list overlay's alpha and selects the first slot a frame
 * later. With nothing to show, it hides every slot and clears the selection and the preview
 * instead.
 */
#nullable enable
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI
{
	public class InventoryItemTab : MonoBehaviour
	{
		[SerializeField]
		private Item.Category itemCategory;
		[SerializeField]
		private GameObject? itemTemplate;
		[SerializeField]
		private RectTransform? layoutGroup;
		[SerializeField]
		private List<InventoryItemElement> items = new();
		[Range(0, 32)]
		[SerializeField]
		private int minimumItems = 12;
		[SerializeField]
		private UnityEngine.Vector2 emptyListExposureRange = new(1.0f, 0.1f);
		[SerializeField]
		private InterfaceExposureAnimator? emptyListExposure;
		[SerializeField]
		[NaughtyAttributes.Required]
		private InventoryOverlayPreview? inventoryPreview;

		private void OnEnable()
		{
			var itemsToDisplay = new List<SaveDataPlayerInventory.Entry>();
			itemsToDisplay.AddRange(SaveFile.CurrentSave!.Inventory.Lookup.Values.Where(entry =>
			{
				// Bitwise AND against the mask: any shared flag counts as a match.
				Item.Category category = entry.Item.ItemCategory & itemCategory;
				return !itemsToDisplay.Contains(entry) && (int) category != 0;
			}));
			
			// Include any items which have been flagged as appearing when equipped even if it's not listed in the Inventory
			if (PlayerCore.Instance != null)
			{
				itemsToDisplay.AddRange(PlayerCore.Instance.Equipment.LocalEntries.Values.Where(entry =>
				{
					Item.Category category = entry.Item.ItemCategory & itemCategory;
					// Contains skips an equipped entry that the inventory pass already added.
					return !itemsToDisplay.Contains(entry) && (int) category != 0;
				}));
			}
			
			int itemsToDisplayCount = itemsToDisplay.Count;

			if (itemsToDisplayCount <= 0)
			{
				for (var index = 0; index < items.Count; index++)
				{
					items[index].SetAppearance(null, false);
				}
				EventSystem.current.SetSelectedGameObject(null);
				inventoryPreview!.SetPreviewItem(null);

				if (emptyListExposure)
				{
					// The x component of emptyListExposureRange is the overlay alpha for an empty
					// list; y is used when items exist.
					emptyListExposure!.SetDesiredAlpha(emptyListExposureRange.x);
					emptyListExposure.Restart();
				}

				return;
			}
			
			if (emptyListExposure)
			{
				emptyListExposure!.SetDesiredAlpha(emptyListExposureRange.y);
				emptyListExposure.Restart();
			}
			
			// With 5 entries and minimumItems 12 there are 12 slots, 7 of them placeholders; with
			// 20 entries the pool grows to 20. The pool never shrinks.
			int itemCount = Mathf.Max(itemsToDisplayCount, minimumItems);
			for (var index = items.Count; index < itemCount; index++)
			{
				GameObject entry = Instantiate(itemTemplate!, layoutGroup!);
				items.Add(entry.GetComponent<InventoryItemElement>());
			}

			int currentGlobalIndex = 0;

			foreach (SaveDataPlayerInventory.Entry entry in itemsToDisplay)
			{
				items[currentGlobalIndex].SetAppearance(entry, false);
				++currentGlobalIndex;
			}

			for (; currentGlobalIndex < items.Count; ++currentGlobalIndex)
			{
				// Leftover slots below minimumItems stay visible as placeholders; those beyond it,
				// left from an earlier longer list, are hidden.
				items[currentGlobalIndex].SetAppearance(null, (currentGlobalIndex < minimumItems));
			}

			StartCoroutine(SelectFirst());
		}

		private IEnumerator SelectFirst()
		{
			// Clearing the selection and waiting a frame makes the next call a real change even if
			// items[0] was already selected, so its OnSelect runs and refreshes the preview.
			EventSystem.current.SetSelectedGameObject(null);
			yield return null;
			EventSystem.current.SetSelectedGameObject(items[0].gameObject);
		}
	}
}
