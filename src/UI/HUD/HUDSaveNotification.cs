/*
 * Plays a save animation after a save, once no cutscene or dialogue is running.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI.HUD {
    public class HUDSaveNotification : MonoBehaviour {
        [SerializeField, Required] private Animator animator;
        [SerializeField, AnimatorParam("animator")] private int saveWriteAnimTrigger;

        private float timer;

        private const float TimeUntilPlayAnimation = 0.05f;

        private void Update() {
            bool shouldPlay = !GameContext.InCutscene && !GameContext.InActiveDialogue &&
                              HUDSaveNotificationValue.ShouldShowSaveAnimation;

            // The save flag must stay set, outside cutscenes and dialogue, for 0.05 s before the
            // trigger fires. Any frame that fails the check resets the timer to 0.
            if (shouldPlay && timer >= TimeUntilPlayAnimation) {
                HUDSaveNotificationValue.ShouldShowSaveAnimation = false;
                animator.SetTrigger(saveWriteAnimTrigger);

                // Clearing the shared flag ends the wait. If the flag is set again by the next
                // frame, counting from -1 means about 1.05 s must pass before the next trigger.
                timer = -1f;
            }
            else {
                timer = shouldPlay ? (timer + Time.deltaTime) : 0f;
            }
        }
    }
}
