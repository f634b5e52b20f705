/*
 * Mirrors the dialogue talk state into an Animator, writing only the talking parameters the
 * current controller defines. While animation is on it listens to HUDDialogue talk-state changes
 * and sets the IsTalking bool and the Talking float. Switching off unsubscribes and resets them to
 * false and 0. UpdateValidParameters has to run again whenever the controller changes.
 */
using ObraNex.ENA4.Rendering;
using ObraNex.ENA4.UI.HUD.Dialogue;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public class TalkingAnimator : MonoBehaviour
    {
        private Animator animator;
        
        private bool setBool;
        private bool setFloat;
        private bool setShouldTalk;
        
        /// <summary>
        /// Keeps subscribing and unsubscribing one-shot, so repeated calls neither add the handler
        /// twice nor remove one that was never added.
        /// </summary>
        private bool isSubscribed;

        private static readonly int IsTalkingAnimBool = Animator.StringToHash("IsTalking");
        private static readonly int IsTalkingAnimFloat = Animator.StringToHash("Talking");
        private static readonly int ShouldTalkAnimBool = Animator.StringToHash("IsTalkingSubject");

        public void SetShouldAnimate(bool value)
        {
            if (value)
                SubscribeListener();
            else
            {
                UnsubscribeListener();
                SetParameterValue(false);
            }

            // IsTalkingSubject tracks whether talking animation is switched on at all, apart from
            // the moment-to-moment talk state.
            if (setShouldTalk)
                animator.SetBool(ShouldTalkAnimBool, value);
        }

        private void SubscribeListener()
        {
            if (isSubscribed)
                return;
            HUDDialogue.DialogueAnimation.SetTalkState += HUDDialogueOnSetTalkState;
            isSubscribed = true;
        }

        private void UnsubscribeListener()
        {
            if (!isSubscribed)
                return;
            HUDDialogue.DialogueAnimation.SetTalkState -= HUDDialogueOnSetTalkState;
            isSubscribed = false;
        }

        private void HUDDialogueOnSetTalkState(bool value)
        {
            SetParameterValue(value);
        }

        private void SetParameterValue(bool value)
        {
            if (setBool)
                animator.SetBool(IsTalkingAnimBool, value);

            if (setFloat)
                animator.SetFloat(IsTalkingAnimFloat, value ? 1 : 0);
        }
        
        public void UpdateValidParameters()
        {
            setBool = animator.HasParameter(IsTalkingAnimBool, AnimatorControllerParameterType.Bool);
            setFloat = animator.HasParameter(IsTalkingAnimFloat, AnimatorControllerParameterType.Float);
            setShouldTalk = animator.HasParameter(ShouldTalkAnimBool, AnimatorControllerParameterType.Bool);
        }
        
        //MonoBehavior
        private void Awake()
        {
            animator = GetComponent<Animator>();
        }

        private void Start()
        {
            // Runs in Start, after Awake has fetched the Animator, so the controller present at
            // startup is checked.
            UpdateValidParameters();
        }

        private void OnDestroy()
        {
            // Removes the static event handler so the dialogue system keeps no reference to a
            // destroyed component.
            UnsubscribeListener();
        }
    }
}
