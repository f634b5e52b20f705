/*
 * Lazily creates one GameObject with a SlowZone set to cover the player globally, with no speed
 * values or preventions, and returns that same instance until it is destroyed.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    public class GlobalSlowZone
    {
        [CanBeNull] private SlowZone slowZone;

        [NotNull]
        public SlowZone GetSlowZone()
        {
            if (slowZone != null)
                return slowZone;
            
            var go = new GameObject("Global Slow Zone");
            slowZone = go.AddComponent<SlowZone>();
            
            if(slowZone == null)
                throw new System.Exception("An error occurred trying to create global SlowZone");
            
            //Configure as global
            slowZone.SetRegionMode(PlayerRegion.RegionMode.PlayerGlobal);
            slowZone.RemoveSlowZoneSpeedValues();
            slowZone.SetPreventionValues(false, false, false);
            return slowZone;
        }

        public void DestroySlowZone()
        {
            if (slowZone == null)
                return;
            
            // The field is not reset; once Unity finishes the destroy, its overloaded null check
            // makes the next GetSlowZone call build a new zone.
            Object.Destroy(slowZone.gameObject);
        }
    }
}
