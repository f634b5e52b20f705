/*
 * Fires the animator's Hit trigger on each quick-time input, and destroys its own game object when
 * the quick-time state changes while there is no player or the player is no longer in a quick-time
 * event.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    public class EnaHitScreenEffect : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;
        private static readonly int AnimHitID = Animator.StringToHash("Hit");

        private void ClearScreenEffect()
        {
            // Do not destroy any screen effect if we're still in a quicktime event!
            if (PlayerCore.Instance == null || !PlayerCore.Instance.Status.InQuickTimeEvent)
                Destroy(gameObject);
        }

        private void Smack()
        {
            animator.SetTrigger(AnimHitID);
        }

        private void OnEnable()
        {
            PlayerStatus.QuickTimeInput += Smack;
            PlayerStatus.QuickTimeStateChange += ClearScreenEffect;
        }

        /// <summary>
        /// Removes the same two handlers OnEnable added, so the static events keep no handler for a
        /// disabled or destroyed object.
        /// </summary>
        private void OnDisable()
        {
            PlayerStatus.QuickTimeInput -= Smack;
            PlayerStatus.QuickTimeStateChange -= ClearScreenEffect;
        }
    }
}
