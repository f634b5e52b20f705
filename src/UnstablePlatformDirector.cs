/*
 * Coordinates the UnstablePlatform children under this object. It gathers them once on awake and
 * holds the shared path-active flag that they set through Fall or Shake and read in Shake. It can
 * drop them all together or reset them all together.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    ///     This component maintains additional coordination logic to correctly apply
    ///     desired behaviors of <see cref="UnstablePlatform"/>s.
    /// </summary>
    [AddComponentMenu("ENA/ Platforming/Unstable Platform Director")]
    public class UnstablePlatformDirector : MonoBehaviour
    {
        public bool IsPathActive { get; private set; }

        private UnstablePlatform[] platforms;

        private void Awake()
        {
            // Gathered once, so platforms added under this object later are not included.
            platforms = GetComponentsInChildren<UnstablePlatform>();
        }

        public void NotifyPathStarted()
        {
            IsPathActive = true;
        }

        public void TriggerAllPlatforms()
        {
            foreach (var item in platforms)
            {
                item.Fall();
            }
        }

        public void ResetPlatforms()
        {
            // Clearing the flag makes every platform ignore Shake until one falls again.
            IsPathActive = false;
            foreach (var item in platforms)
            {
                item.ResetPlatform();
            }
        }
    }
}
