/*
 * Keeps the lantern's light radius in step with the trigger volumes the player stands in.
 * ActivateVolume and SetDefaultValue create a director GameObject on first use. The most recently
 * activated volume still in the list sets the target radius; with none active, the default radius
 * and the last stored timing apply. Each frame, Update eases the shared LanternProperties.radius
 * toward that target.
 */
using System.Collections.Generic;
using ObraNex.ENA4.Rendering;
using UnityEngine;

namespace ObraNex.ENA4
{
    /// <summary>
    /// Controls the property when interacting with property volumes in the world.
    /// </summary>
    public class LanternPropertyDirector : MonoBehaviour
    {
        private static LanternPropertyDirector instance;

        /// <summary>
        /// Kept free of duplicates, so one Remove takes a volume fully out; the last entry is the
        /// current one.
        /// </summary>
        private readonly List<LanternPropertyVolume> activeVolumes = new List<LanternPropertyVolume>();

        private float defaultRadius = 2f;

        private float lastTiming = 1f;

        private float radiusVelocity;

        public static void ActivateVolume(LanternPropertyVolume volume)
        {
            VerifyInstance();

            if (!instance.activeVolumes.Contains(volume))
            {
                instance.activeVolumes.Add(volume);
            }
        }

        public static void DeactivateVolume(LanternPropertyVolume volume)
        {
            // Does not create a director, so a volume disabled while none exists does nothing.
            if (instance == null)
            {
                return;
            }

            // Stored even when the volume was not in the list, so the next return to the default
            // radius uses this volume's timing.
            instance.lastTiming = volume.InterpolationTime;
            bool isRemoved = instance.activeVolumes.Remove(volume);
            if (isRemoved && volume.KeepRadius)
            {
                instance.defaultRadius = volume.Radius;
            }
        }

        public static void SetDefaultValue(LanternPropertyVolume volume)
        {
            VerifyInstance();
            instance.lastTiming = volume.InterpolationTime;
            instance.defaultRadius = volume.Radius;
        }

        private static void VerifyInstance()
        {
            if (instance == null)
            {
                GameObject gameObject = new GameObject("Lantern Property Director");
                instance = gameObject.AddComponent<LanternPropertyDirector>();
            }
        }

        /// <summary>
        /// Example: entering A and then B makes B current. Leaving B falls back to A, and leaving
        /// both falls back to defaultRadius.
        /// </summary>
        private LanternPropertyVolume CurrentVolume
        {
            get
            {
                if (activeVolumes.Count <= 0)
                {
                    return null;
                }

                List<LanternPropertyVolume> list = activeVolumes;
                int index = list.Count - 1;
                return list[index];
            }
        }

        private void Update()
        {
            LanternPropertyVolume volume = CurrentVolume;

            float inRadius = volume != null ? volume.Radius : defaultRadius;
            float timing = (volume != null ? volume.InterpolationTime : lastTiming);

            // radiusVelocity carries the easing speed from frame to frame for the SmoothDamp
            // extension.
            LanternProperties.radius = LanternProperties.radius.SmoothDamp(inRadius, ref radiusVelocity, timing);
        }

        private void OnDestroy()
        {
            // Set back to 2, the same value as the initial defaultRadius.
            LanternProperties.radius = 2f;
        }
    }
}
