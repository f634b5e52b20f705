/*
 * Plays the Smack animator state on each quick-time input. When the quick-time state changes while
 * there is no player or the player is outside a quick-time event, it stops the sibling
 * ScreenSpaceEffect. Stopping keeps the object alive, so the manager can still return it for the
 * same template.
 */
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public class SmokeMachineSmackScreenEffect : MonoBehaviour
    {
        private Animator anim;

        private void ClearScreenEffect()
        {
            // Do not destroy any screen effect if we're still in a quicktime event!
            if (PlayerCore.Instance == null || !PlayerCore.Instance.Status.InQuickTimeEvent)
                gameObject.GetComponent<ScreenSpaceEffect>().Stop();
        }

        private void Smack()
        {
            anim.Play("Smack");
        }

        private void OnEnable()
        {
            anim = gameObject.GetComponent<Animator>();
            PlayerStatus.QuickTimeStateChange += ClearScreenEffect;
            PlayerStatus.QuickTimeInput += Smack;
        }

        private void OnDisable()
        {
            PlayerStatus.QuickTimeStateChange -= ClearScreenEffect;
            PlayerStatus.QuickTimeInput -= Smack;
        }
    }
}
