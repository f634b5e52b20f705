/*
 * Serializable description of one selectable equipment item: its key, how ownership is checked,
 * its prefab and its radial wheel slot. The prefab is instantiated under the player's equipment
 * transform on first activation, toggled on later calls and destroyed by Delete. DeepCopy makes a
 * copy bound to a given PlayerEquipment, which the Local ownership check reads.
 */
using System;
using JetBrains.Annotations;
using ObraNex.ENA4.Rendering;
using UnityEngine;
using UnityEngine.Serialization;

namespace ObraNex.ENA4
{
	[Serializable]
	public class Equipment
	{
		public enum ValidateType
		{
			Innate,
			Inventory,
			Local
		}

		/// <summary>
		/// Stays null until SetActive(true) first instantiates the prefab.
		/// </summary>
		public GameObject GameObject { get; private set; } = null!;
		public PlayerEquipment Player { get; private set; } = null!;

		public bool Disabled { get; set; } = false;

		public string Key => key;
		public string ItemReference => itemReference;
		public GameObject Prefab => prefab;
		public bool CanEquip => !Disabled && GetHasItem();
		public int SelectionGroup => selectionGroup;
		public int ReservedRadialLocation => reservedRadialLocation;

		[SerializeField]
		private string key = null!;

		/// <summary>
		/// FormerlySerializedAs keeps values saved under the old field name loading into
		/// validateType.
		/// </summary>
		[FormerlySerializedAs("checkInventory")]
		[SerializeField]
		private ValidateType validateType;

		[SerializeField]
		private string itemReference = null!;
		[SerializeField]
		private GameObject prefab = null!;
		[SerializeField, Range(0, 9), Tooltip("When the user inputs this number will select the next equipment from this selection group.")]
		private int selectionGroup;

		[SerializeField, Range(-1, 9), Tooltip("An exclusive index by which this equipment will be located on the radial wheel. Value of -1 fills after reserved locations.")]
		private int reservedRadialLocation = -1;
		
		private static readonly int SelectedAnimTrigger = Animator.StringToHash("Selected");

		public void SetActive(bool value, PlayerEquipment playerEquipment)
		{
			// Deactivating equipment that was never instantiated creates nothing and returns
			// below.
			if (value && GameObject == null)
			{
				GameObject = UnityEngine.Object.Instantiate(Prefab, playerEquipment.EquipmentTransform);
			}

			if (GameObject == null)
			{
				return;
			}

			GameObject.SetActive(value);
			// The parameter check fires Selected only on animators that declare it as a trigger.
			if (value && GameObject.TryGetComponent(out Animator animator) && animator.HasParameter(SelectedAnimTrigger, AnimatorControllerParameterType.Trigger))
			{
				animator.SetTrigger(SelectedAnimTrigger);
			}
		}

		private bool GetHasItem()
		{
			return validateType switch
			{
				ValidateType.Innate => true,
				ValidateType.Inventory => Inventory.HasItem(itemReference),
				ValidateType.Local => Player.HasLocalEquipment(itemReference),
				_ => throw new ArgumentOutOfRangeException()
			};
		}
		
		[PublicAPI]
		public Equipment DeepCopy(PlayerEquipment playerEquipment)
		{
			// Disabled and GameObject are not copied, so the copy starts enabled and
			// uninstantiated.
			return new Equipment
			{
				key = key,
				validateType = validateType,
				itemReference = itemReference,
				prefab = prefab,
				Player = playerEquipment,
				selectionGroup = selectionGroup,
				reservedRadialLocation = reservedRadialLocation
			};
		}
		
		public void Delete()
		{
			if (GameObject != null)
			{
				UnityEngine.Object.Destroy(GameObject);
			}
		}
	}
}
