/*
 * Drops a platform through its animator when the player touches it, by solid collision or by
 * trigger, unless it is marked as the correct platform. It looks up an UnstablePlatformDirector
 * among its parents and tells it the path has started whenever it falls or shakes. The director's
 * active flag gates shaking, and ResetPlatform rearms the fall.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ObraNex.ENA4
{
    /// <summary>
    ///     This component controls logic for a platform that drops once connected to directly.
    /// </summary>
    [AddComponentMenu("ENA/ Platforming/Unstable Platform")]
    public class UnstablePlatform : MonoBehaviour
    {
        [SerializeField, Tooltip("When true prevents the platform from collapsing when the player enters this platform's collider.")]
        private bool correctPlatform;
        
        /// <summary>
        /// Keeps animator references saved under the older field name.
        /// </summary>
        [FormerlySerializedAs("_fallAnimator")]
        [SerializeField]
        private Animator fallAnimator;
        
        private static readonly int AnimFloatOffset = Animator.StringToHash("Offset");
        private static readonly int AnimFloatSpeed = Animator.StringToHash("Speed");
        private static readonly int AnimTriggerFall = Animator.StringToHash("Fall");
        private static readonly int AnimTriggerShake = Animator.StringToHash("Shake");
        private static readonly int AnimTriggerReset = Animator.StringToHash("Reset");

        private bool falling;
        private UnstablePlatformDirector director;

        private void Awake()
        {
            if (!fallAnimator)
            {
                // When none is assigned, the first Animator on this object or its children is
                // used.
                fallAnimator = GetComponentInChildren<Animator>();
            }

            director = GetComponentInParent<UnstablePlatformDirector>();

            // Each platform gets its own random Offset parameter from 0 to 10 and Speed parameter
            // from 0.5 to 1.1.
            fallAnimator.SetFloat(AnimFloatOffset, Random.Range(0f, 10f));
            fallAnimator.SetFloat(AnimFloatSpeed, Random.Range(.5f, 1.1f));
        }

        private void OnCollisionEnter(Collision other)
        {
            if (MathExtensions.TryGetPlayer(other, out _))
            {
                Fall();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (MathExtensions.TryGetPlayer(other, out _))
            {
                Fall();
            }
        }
        
        public void Fall()
        {
            // The falling flag makes repeated contacts do nothing until ResetPlatform clears it,
            // and a correct platform never falls, even when the director triggers all platforms.
            if (falling || correctPlatform) return;
            falling = true;
            
            fallAnimator.SetTrigger(AnimTriggerFall);
            // Marks the shared path active, which is what later lets Shake run on every platform
            // under this director.
            director.NotifyPathStarted();
        }

        public void Shake()
        {
            // Shaking is ignored until the director's path is active, which Fall sets.
            if (!director.IsPathActive) return;

            fallAnimator.SetTrigger(AnimTriggerShake);
            director.NotifyPathStarted();
        }

        public void ResetPlatform()
        {
            fallAnimator.SetTrigger(AnimTriggerReset);
            // Clearing the flag lets the next player contact trigger Fall again.
            falling = false;
        }
    }
}
