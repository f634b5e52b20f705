/*
 * Keeps a static set of equipment targets that callers add and remove; the HashSet ignores
 * duplicate adds. GetNearestTarget scans the set for the closest target within that target's own
 * RelevantRange. It can optionally keep only targets the player could switch to.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
	[PublicAPI]
	public static class EquipmentTargets
	{
		private static readonly HashSet<IEquipmentTarget> Targets = new();
		
		public static void AddTarget(IEquipmentTarget target)
		    => Targets.Add(target);

		public static void RemoveTarget(IEquipmentTarget target)
		    => Targets.Remove(target);

		[CanBeNull]
		public static IEquipmentTarget GetNearestTarget(PlayerCore playerCore, bool onlySwitchTargets)
		{
			var position = playerCore.Mover.Position;
			var playerEquipment = playerCore.Equipment;
			IEquipmentTarget nearest = null;
			var nearestDistance = float.MaxValue;

			// HashSet iteration order is not defined, so among targets at equal distance the one
			// returned depends on that order.
			foreach (var target in Targets)
			{
				if (target is null) continue;
				if (onlySwitchTargets && !target.PlayerShouldSwitch(playerEquipment)) continue;
				
				var distance = target.GetDistanceToTarget(position);
				// Each target uses its own range; a distance exactly equal to the range still
				// counts.
				if (distance > target.RelevantRange) continue;
				// Strict greater-than lets an equal distance replace the earlier pick.
				if (distance > nearestDistance) continue;
				
				nearest = target;
				nearestDistance = distance;
			}

			return nearest;
		}

		/// <summary>
		/// A switch is worthwhile only when the related equipment can be equipped and is not
		/// already the current equipment.
		/// </summary>
		public static bool PlayerShouldSwitch(this IEquipmentTarget target, PlayerEquipment playerEquipment)
		    => playerEquipment.GetCanEquip(target.RelatedEquipmentKey) && !playerEquipment.GetIsCurrentEquipment(target.RelatedEquipmentKey);
	}
}
