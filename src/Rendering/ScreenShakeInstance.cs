/*
 * Tracks one playing shake: its start time, its parameters and an optional falloff by distance
 * between a source transform and the player. A finite instance expires once its duration has
 * passed. An infinite instance never expires and wraps its elapsed time over the duration, so its
 * Progress repeats from 0 to 1. FalloffScalar is 1 when there is no source; otherwise it is the
 * falloff curve evaluated at the distance between player and source.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    public class ScreenShakeInstance
    {
        public ScreenShakeParams shakeParams;

        private bool infinite;
        private float startTime;
        private Transform source;
        private AnimationCurve falloffCurve;
        
        private Transform player;

        public ScreenShakeInstance(ScreenShakeParams shakeParams)
        {
            this.infinite = false;
            this.startTime = Time.time;
            this.shakeParams = shakeParams;
            
            this.source = null;
            this.falloffCurve = null;
            // Both constructors capture the player's transform when they run, so a player must
            // exist when an instance is made.
            this.player = PlayerCore.Instance.transform;
        }

        public ScreenShakeInstance(ScreenShakeParams shakeParams, Transform source, AnimationCurve falloffCurve)
        {
            this.infinite = false;
            this.startTime = Time.time;
            this.shakeParams = shakeParams;
            
            this.source = source;
            this.falloffCurve = falloffCurve;
            this.player = PlayerCore.Instance.transform;
        }

        public static ScreenShakeInstance InfiniteInstance(ScreenShakeParams shakeParams, Transform source,
            AnimationCurve falloffCurve)
        {
            var instance = new ScreenShakeInstance(shakeParams, source, falloffCurve);
            // The infinite flag is set after construction, because the shared constructor always
            // starts out finite.
            instance.infinite = true;
            return instance;
        }
        
        public bool HasExpired => !infinite && Time.time > startTime + shakeParams.duration;

        public float TimeElapsed
        {
            get
            {
                if (!infinite)
                {
                    return Time.time - startTime;
                }

                // Example: with a duration of 2 and 5 s elapsed, this gives 1, so Progress is 0.5.
                return (Time.time - startTime) % shakeParams.duration;
            }
        }

        /// <summary>
        /// The clamp holds a finite shake's progress at 1 once its time has passed the duration.
        /// </summary>
        public float Progress => Mathf.Clamp01(TimeElapsed / shakeParams.duration);
        
        public float FalloffScalar
        {
            get
            {
                if (source == null)
                {
                    return 1.0f;
                }

                return falloffCurve.Evaluate(Vector3.Distance(player.position, source.position));
            }
        }
    }
}
