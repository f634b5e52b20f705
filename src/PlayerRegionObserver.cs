/*
 * Records, for one unit of the player, which regions of each type it is inside. OnRegionEnter and
 * OnRegionExit file a region into one of six Zone lists by its RegionType. The properties and
 * query methods read those lists to derive speed caps, blocked actions, arm visibility, and water,
 * poison, unsafe or knife-lock state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace ObraNex.ENA4
{
	public class PlayerRegionObserver : MonoBehaviour, IRegionUnit
	{
		/// <summary>
		/// A list without duplicates, kept in entry order, so the last element is the most recently
		/// entered region. PlayerStatus relies on that order.
		/// </summary>
		public class Zone<T> where T : PlayerRegion
		{
			public readonly List<T> zones = new List<T>();

			public void Add(T region)
			{
				if (!zones.Contains(region))
				{
					zones.Add(region);
				}
			}

			public void Remove(T region)
			{
				zones.Remove(region);
			}
		}

		/// <summary>
		/// Starting cap for slow-zone speeds; inside any slow zone, walk and sprint speed never
		/// exceed this.
		/// </summary>
		private const float SpeedLimit = 25f;

		public readonly Zone<PlayerRegion> water = new Zone<PlayerRegion>();
		private readonly Zone<PlayerRegion> slow = new Zone<PlayerRegion>();
		private readonly Zone<PlayerRegion> knifeLock = new Zone<PlayerRegion>();
		public readonly Zone<PlayerRegion> poison = new Zone<PlayerRegion>();
		private readonly Zone<PlayerRegion> unsafeZone = new Zone<PlayerRegion>();
		private readonly Zone<PlayerRegion> cosmetic = new Zone<PlayerRegion>();

		public bool InWaterZone => water.zones.Count > 0;
        public bool IsKnifeLocked => knifeLock.zones.Count > 0;
		public bool InPoisonZone => poison.zones.Count > 0;
		public bool InSlowZone => slow.zones.Count > 0;
		public bool InUnsafeZone => unsafeZone.zones.Count > 0;

		public float GetSprintSpeed(PlayerConfig config)
		{
			if (!InSlowZone)
			{
				return config.SprintSpeed;
			}
            float speedLimit = SpeedLimit;
			foreach (PlayerRegion slowZone in slow.zones)
			{
                // Takes the lowest speed over all slow regions. A region that is not a SlowZone
                // falls back to config.SlowSprintSpeed. Zones giving 6 and 4 yield 4.
                speedLimit = Mathf.Min(speedLimit, (slowZone as SlowZone)?.GetSprintSpeed(config) ?? config.SlowSprintSpeed);
			}
			return speedLimit;
		}

		public float GetWalkSpeed(PlayerConfig config)
		{
			if (!InSlowZone)
			{
				return config.WalkSpeed;
			}
            float speedLimit = SpeedLimit;
            foreach (PlayerRegion slowZone in slow.zones)
            {
                // Same minimum as sprint; non-SlowZone regions fall back to config.SlowSpeed.
                speedLimit = Mathf.Min(speedLimit, (slowZone as SlowZone)?.GetWalkSpeed(config) ?? config.SlowSpeed);
            }
            return speedLimit;
        }
		
		public bool GetHasLeftArm()
		{
			// True unless some CosmeticZone hides the left arm. Other region types are ignored,
			// and an empty list gives true.
			return cosmetic.zones.All(region => !(region is CosmeticZone cosmeticZone) || !cosmeticZone.HasNoLeftArm);
		}
		
		public bool GetHasRightArm()
		{
			return cosmetic.zones.All(region => !(region is CosmeticZone cosmeticZone) || !cosmeticZone.HasNoRightArm);
		}
		
		public bool GetHasBothArms()
		{
			return cosmetic.zones.All(region => !(region is CosmeticZone cosmeticZone) || !cosmeticZone.IsMissingAnyArm);
		}

		public bool GetIsJumpRestricted()
		{
			// Any over an empty list is false, so jumping is restricted only when a SlowZone sets
			// PreventJumpAction.
			return slow.zones.Any(region => region is SlowZone slowZone && slowZone.PreventJumpAction);
		}
		
		public bool GetIsSprintRestricted()
		{
			return slow.zones.Any(region => region is SlowZone slowZone && slowZone.PreventSprintAction);
		}
		
		public bool GetIsCrouchRestricted()
		{
			return slow.zones.Any(region => region is SlowZone slowZone && slowZone.PreventCrouchAction);
		}

		public void OnRegionEnter(PlayerRegion region, PlayerRegion.RegionType type)
		{
			switch (type)
			{
				case PlayerRegion.RegionType.Water:
					water.Add(region);
					break;
				case PlayerRegion.RegionType.SlowZone:
					slow.Add(region);
					break;
				case PlayerRegion.RegionType.KnifeLock:
					knifeLock.Add(region);
					break;
				case PlayerRegion.RegionType.Poison:
					poison.Add(region);
					break;
				case PlayerRegion.RegionType.Unsafe:
					unsafeZone.Add(region);
					break;
				case PlayerRegion.RegionType.Cosmetic:
					cosmetic.Add(region);
					break;
				default:
					// Raised for RegionType values outside the six handled cases.
					throw new ArgumentOutOfRangeException();
			}
		}

		public void OnRegionExit(PlayerRegion region, PlayerRegion.RegionType type)
		{
			switch (type)
			{
				case PlayerRegion.RegionType.Water:
					water.Remove(region);
					break;
				case PlayerRegion.RegionType.SlowZone:
					slow.Remove(region);
					break;
				case PlayerRegion.RegionType.KnifeLock:
					knifeLock.Remove(region);
					break;
				case PlayerRegion.RegionType.Poison:
					poison.Remove(region);
					break;
				case PlayerRegion.RegionType.Unsafe:
					unsafeZone.Remove(region);
					break;
				case PlayerRegion.RegionType.Cosmetic:
					cosmetic.Remove(region);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
