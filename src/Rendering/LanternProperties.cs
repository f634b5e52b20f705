using System;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
	/// <summary>
	/// Where the lantern's light is and how it shines, shared by everything the light affects.
	/// Each kind of location is reported active or not with its position; the light sits at the
	/// highest active kind, so a thrown lantern wins over the one in hand.
	/// </summary>
	public static class LanternProperties
	{
		private static readonly LanternLocationType[] LocationPriority =
		{
			LanternLocationType.Explicit,
			LanternLocationType.Interactable,
			LanternLocationType.Equipment
		};

		private static readonly bool[] LocationActive = new bool[LocationPriority.Length];
		private static readonly Vector3[] LocationPosition = new Vector3[LocationPriority.Length];

		/// <summary>
		/// The radius of the light, blended by the scene's lantern property director.
		/// </summary>
		public static float radius = 2f;
		/// <summary>
		/// How strongly the light shows, from 0 (off) to 1.
		/// </summary>
		public static float strength;

		/// <summary>
		/// Raised with the previous and the new location whenever the light moves to another kind of
		/// location.
		/// </summary>
		public static event Action<LanternLocationType, LanternLocationType> LanternLocationUpdated;

		public static LanternLocationType Location { get; private set; } = LanternLocationType.Inactive;

		public static Vector3 LightPosition => Location == LanternLocationType.Inactive ? Vector3.zero : LocationPosition[(int)Location];

		/// <summary>
		/// In hand the light follows the equipment toggle; a thrown lantern shines once it glows;
		/// an explicit location always shines.
		/// </summary>
		public static bool LightActive
		{
			get
			{
				switch (Location)
				{
					case LanternLocationType.Equipment:
						return LanternEquipment.EquipmentToggled;
					case LanternLocationType.Interactable:
						return LanternInteractable.LanternActive;
					case LanternLocationType.Explicit:
						return true;
					default:
						return false;
				}
			}
		}

		public static void SetLocationActive(LanternLocationType type, bool value)
		{
			if (type == LanternLocationType.Inactive)
			{
				return;
			}

			LocationActive[(int)type] = value;
			UpdateLocation();
		}

		public static bool GetLocationActive(LanternLocationType type)
		{
			return type != LanternLocationType.Inactive && LocationActive[(int)type];
		}

		public static void SetLocationPosition(LanternLocationType type, Vector3 position)
		{
			if (type != LanternLocationType.Inactive)
			{
				LocationPosition[(int)type] = position;
			}
		}

		private static void UpdateLocation()
		{
			LanternLocationType next = LanternLocationType.Inactive;
			foreach (LanternLocationType type in LocationPriority)
			{
				if (LocationActive[(int)type])
				{
					next = type;
					break;
				}
			}

			if (next == Location)
			{
				return;
			}

			LanternLocationType previous = Location;
			Location = next;
			LanternLocationUpdated?.Invoke(previous, next);
		}
	}
}
