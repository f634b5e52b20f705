/*
 * Animates one slot of a radial equipment menu. SetEquipment binds the equipment and its item and
 * resets the animation state, and SetSelection toggles the highlight. LateUpdate eases the slot's
 * scale, moves the item toward the overlay's select node while it is highlighted, and picks the
 * frame sprite.
 */
using DG.Tweening;
using LMirman.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
	public class EquipmentRadialSelectItemUI : MonoBehaviour
	{
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private Image itemImage;
		[SerializeField] private Image frameImage;
		[SerializeField] private Sprite inactiveSprite;
		[SerializeField] private Sprite selectedSprite;
		[SerializeField] private Sprite[] activeSprites;
		[SerializeField] private RectTransform itemRect;
		private float followT;
		private float selectedTimer;
		private bool isCurrentEquipment;
		private bool selected;
		private Item item;
		private EquipmentRadialSelectOverlay overlay;

		public string Name => this.item != null ? this.item.Title : "INVALID";

		public string Description => this.item != null ? this.item.ShortDescription : string.Empty;

		public bool IsValid { get; private set; }

		public Equipment Equipment { get; private set; }

		public Vector2 InputPosition { get; private set; }

		public RectTransform MainRect { get; private set; }

		private void Awake()
		{
			this.MainRect = GetComponent<RectTransform>();
		}

		private void LateUpdate()
		{
			// Highlight wins over being equipped: 1.8 when highlighted, 1.3 when equipped,
			// otherwise 1.
			float GetScaleGoal() => this.selected ? 1.8f : (this.isCurrentEquipment ? 1.3f : 1f);
			// Frames change every 0.25 s: a timer of 0.6 gives round(2.4) = 2, which is index 2 of
			// 3 sprites.
			Sprite GetSprite() => this.selected ? this.activeSprites[Mathf.RoundToInt(this.selectedTimer / 0.25f) % this.activeSprites.Length] : (this.isCurrentEquipment ? this.selectedSprite : this.inactiveSprite);
			this.itemRect.localScale = this.itemRect.localScale.ExponentialDecay(Vector3.one * GetScaleGoal(), 30f, Time.deltaTime);
			this.followT = this.followT.ExponentialDecay(this.selected ? 1f : 0f, 20f, Time.deltaTime);
			// The world position is converted into the parent's local space so followT can lerp
			// the item from the slot centre toward it.
			Vector2 goalPoint = this.overlay != null ? (Vector2)this.itemRect.parent.InverseTransformPoint(this.overlay.SelectNode.position) : Vector2.zero;
			this.itemRect.localPosition = Vector2.Lerp(Vector2.zero, goalPoint, this.followT);
			this.frameImage.sprite = GetSprite();
			// The timer is reset only by SetEquipment, so highlighting the slot again resumes the
			// animation.
			if (this.selected)
				this.selectedTimer += Time.deltaTime;
		}

		public void SetEquipment(Equipment equipment, Vector2 inputPos, EquipmentRadialSelectOverlay selectOverlay)
		{
			this.item = null;
			this.overlay = selectOverlay;
			bool validEquipment = equipment != null && Items.Lookup.TryGetValue(equipment.ItemReference, out this.item);
			this.Equipment = equipment;
			this.InputPosition = inputPos;
			// Depends only on equipment being non-null, not on whether the item lookup succeeded.
			this.IsValid = equipment != null;
			this.canvasGroup.alpha = equipment == null ? 0f : 1f;
			this.isCurrentEquipment = equipment != null && PlayerCore.Instance != null && PlayerCore.Instance.Equipment.GetIsCurrentEquipment(equipment.Key);
			this.itemRect.localScale = Vector3.one;
			this.itemRect.localPosition = Vector2.zero;
			this.followT = 0;
			this.selectedTimer = 0;
			if (equipment != null)
			{
				if (!validEquipment)
				{
					Debug.LogError(equipment.Key + " does not have a valid item reference");
					// Returns before the icon is assigned, so the image keeps its previous sprite.
					return;
				}
				this.itemImage.sprite = this.item.Icon;
			}
		}

		public void SetSelection(bool value)
		{
			this.selected = value;
		}
	}
}
