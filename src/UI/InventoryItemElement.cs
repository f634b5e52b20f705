/*
 * One inventory slot: it shows an entry's icon, title and quantity, or falls back to an empty,
 * non-interactable slot. While the EventSystem has it selected it shows the item's selected icon.
 * Selecting it also sends its item to the preview found among its parents.
 */
#nullable enable
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
	public class InventoryItemElement : MonoBehaviour, ISelectHandler, IDeselectHandler
	{
		[NaughtyAttributes.BoxGroup("References")]
		[SerializeField]
		[NaughtyAttributes.Required]
		private Image? itemIcon;
		[NaughtyAttributes.BoxGroup("References")]
		[SerializeField]
		[NaughtyAttributes.Required]
		private TMP_Text? titleText;
		[NaughtyAttributes.BoxGroup("References")]
		[SerializeField]
		[NaughtyAttributes.Required]
		private TextMeshProUGUI? countText;
		[NaughtyAttributes.BoxGroup("References")]
		[SerializeField]
		[NaughtyAttributes.Required]
		private CustomButton? customButton;
		[NaughtyAttributes.BoxGroup("References")]
		[SerializeField]
		[NaughtyAttributes.Required]
		private ComponentVisuals? componentVisuals;

		private bool isSelected;
		private Sprite? standardSprite;
		private Sprite? selectedSprite;
		private Item? item;
		/// <summary>
		/// Looked up once here; SetPreview relies on an InventoryOverlayPreview existing among the
		/// parents.
		/// </summary>
		private InventoryOverlayPreview? preview;

		private void Awake()
		{
			preview = GetComponentInParent<InventoryOverlayPreview>();
		}

		private void OnEnable()
		{
			// Restores the selected icon when the slot is re-enabled while still being the
			// selected object.
			SetSelectedState(EventSystem.current.currentSelectedGameObject == gameObject);
		}

		public void SetAppearance(SaveDataPlayerInventory.Entry? entry, bool revealWhenNull)
		{
			if (entry != null)
			{
				gameObject.SetActive(true);
				itemIcon!.enabled = true;
			
				standardSprite = entry.Item.Icon;
				selectedSprite = entry.Item.SelectedIcon;
			
				countText!.enabled = true;
				// A quantity of 1 shows no number; only 2 or more is displayed.
				countText.text = entry.Quantity > 1 ? entry.Quantity.ToString() : string.Empty;

				titleText!.enabled = true;
				titleText.text = entry.Item.Title;

				item = entry.Item;
			
				customButton!.interactable = true;

				componentVisuals!.SetDesign(ComponentVisuals.Design.Plain);
			}
			else
			{
				// With no entry, the slot stays visible only when revealWhenNull is set, as a
				// dark, empty placeholder with no item.
				gameObject.SetActive(revealWhenNull);
				itemIcon!.enabled = false;
				
				standardSprite = null;
				selectedSprite = null;
				
				countText!.enabled = false;
				countText.text = string.Empty;

				titleText!.enabled = false;
				titleText.text = string.Empty;
				
				item = null;
				
				customButton!.interactable = false;
				
				componentVisuals!.SetDesign(ComponentVisuals.Design.DarkBackground);
			}
			
			// The sprites were just replaced, so the icon is reapplied for the current selection
			// state.
			SetSelectedState(isSelected);
		}

		public void OnSelect(BaseEventData eventData)
		{
			// On an empty slot this sends null, clearing the preview.
			SetPreview();
			SetSelectedState(true);
		}

		public void OnDeselect(BaseEventData eventData)
		{
			SetSelectedState(false);
		}

		private void SetPreview()
		{
			preview!.SetPreviewItem(item);
		}

		private void SetSelectedState(bool value)
		{
			isSelected = value;
			itemIcon!.sprite = value ? selectedSprite : standardSprite;
		}
	}
}
