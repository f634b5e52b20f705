/*
 * Base for objects the launch relocator places at the impact point and fires on each launch.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public abstract class LaunchRelocatorLauncher : MonoBehaviour
    {
        public abstract void TriggerLaunch();
    }
}
