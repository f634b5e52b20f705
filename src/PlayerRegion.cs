/*
 * Abstract base for zones that track which IRegionUnit objects are inside them. Units arrive
 * through collision or trigger callbacks when the matching RegionMode flag is set. With
 * PlayerGlobal set, the player's head and body observers are added on enable wherever they are. A
 * set keeps membership unique, so subclasses get EnterRegion once per unit until LeaveRegion.
 * Disabling the component makes every tracked unit leave.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4
{
	public abstract class PlayerRegion : MonoBehaviour
	{
		/// <summary>
		/// Flags combine; the default accepts both physical collisions and trigger overlaps.
		/// </summary>
		[Flags]
		public enum RegionMode
		{
			Collision = 1 << 0,
			Trigger = 1 << 1,
			PlayerGlobal = 1 << 2
		}

		public enum RegionType
		{
			Water,
			SlowZone,
            KnifeLock,
			Poison,
			Unsafe,
			Cosmetic
		}

		[SerializeField]
        protected RegionMode regionMode = RegionMode.Collision | RegionMode.Trigger;
        
        /// <summary>
        /// Because this is a set, a unit reported twice gets only one EnterRegion. A single
        /// matching exit callback removes it.
        /// </summary>
        private readonly HashSet<IRegionUnit> units = new HashSet<IRegionUnit>();

        protected abstract void EnterRegion(IRegionUnit unit);
        
        protected abstract void LeaveRegion(IRegionUnit unit);

        private void OnCollisionEnter(Collision collision)
        {
            if (regionMode.HasFlag(RegionMode.Collision) && collision.gameObject.TryGetComponent(out IRegionUnit unit))
            {
                AddPlayer(unit);
            }
        }
        
        private void OnCollisionExit(Collision collision)
        {
            if (regionMode.HasFlag(RegionMode.Collision) && collision.gameObject.TryGetComponent(out IRegionUnit unit))
            {
                RemovePlayer(unit);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (regionMode.HasFlag(RegionMode.Trigger) && other.TryGetComponent(out IRegionUnit unit))
            {
                AddPlayer(unit);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (regionMode.HasFlag(RegionMode.Trigger) && other.TryGetComponent(out IRegionUnit unit))
            {
                RemovePlayer(unit);
            }
        }
        
        private void OnEnable()
        {
            // PlayerGlobal regions enter the player on enable without needing contact. OnDisable
            // later removes them along with all other units.
            if (regionMode.HasFlag(RegionMode.PlayerGlobal) && PlayerCore.Instance && PlayerCore.Instance.BodyRegionObserver)
            {
                AddPlayer(PlayerCore.Instance.HeadRegionObserver);
                AddPlayer(PlayerCore.Instance.BodyRegionObserver);
            }
        }

        private void OnDisable()
        {
	        RemoveAllPlayers();
        }

        private void AddPlayer(IRegionUnit unit)
        {
	        // HashSet.Add returns false for a unit already present, which keeps EnterRegion from
	        // firing twice.
	        if (units.Add(unit))
	        {
		        EnterRegion(unit);
	        }
        }

        private void RemovePlayer(IRegionUnit unit)
        {
	        if (!units.Contains(unit))
	        {
		        return;
	        }
            units.Remove(unit);
            LeaveRegion(unit);
        }

        private void RemoveAllPlayers()
        {
	        // Every unit gets LeaveRegion before the set is emptied, so subclasses can undo their
	        // per-unit effects.
	        foreach (IRegionUnit unit in units)
	        {
		        LeaveRegion(unit);
	        }
	        units.Clear();
        }

        /// <summary>
        /// Changes the mode at runtime and reconciles only the PlayerGlobal membership. Turning the
        /// flag on while active adds both observers; any already present are ignored by AddPlayer.
        /// Turning it off removes them. Units tracked through collisions or triggers are left
        /// alone.
        /// </summary>
        public void SetRegionMode(RegionMode newValue)
        {
	        bool oldMode = regionMode.HasFlag(RegionMode.PlayerGlobal);
	        bool newMode = newValue.HasFlag(RegionMode.PlayerGlobal);
	        regionMode = newValue;

	        if (PlayerCore.Instance != null && newMode && isActiveAndEnabled)
	        {
		        AddPlayer(PlayerCore.Instance.HeadRegionObserver);
		        AddPlayer(PlayerCore.Instance.BodyRegionObserver);
	        }
	        else if (PlayerCore.Instance != null && oldMode && !newMode)
	        {
		        RemovePlayer(PlayerCore.Instance.HeadRegionObserver);
		        RemovePlayer(PlayerCore.Instance.BodyRegionObserver);
	        }
        }
	}
}
