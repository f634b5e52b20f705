/*
 * Decides each frame whether the dialogue character should look like it is talking, and broadcasts
 * the answer through the static SetTalkState event, which fires on every Update even when the
 * value hasn't changed. The TalkAnimCondition flags choose the sources. With TextOrAudio, a
 * playing voiceover makes audio the source and text is ignored; otherwise text is the source. Text
 * counts while letters are still being revealed and the last shown character isn't a period.
 */
namespace ObraNex.ENA4.UI.HUD.Dialogue {
    using System;
    using UnityEngine;
    
    public partial class HUDDialogue {
        public class DialogueAnimation {
            public static event Action<bool> SetTalkState = delegate {};
            
            private readonly HUDDialogue hudDialogue;
            /// <summary>
            /// Audio keeps the talking state on for 0.1 s after chatter or audible voiceover stops,
            /// so short gaps between sounds don't flicker the animation.
            /// </summary>
            private const float AudioTalkingBuffer = 0.1f;
            
            private bool IsAudioTalking =>
                talkAnimCondition.HasFlag(HUDDialogue.TalkAnimCondition.Audio) && hudDialogue.dialogueAudio.IsCharacterTalking();
            
            // Fields
            private HUDDialogue.TalkAnimCondition talkAnimCondition;
            private float audioTalkingTimer;

            public DialogueAnimation(HUDDialogue hudDialogue) {
                this.hudDialogue = hudDialogue;
            }

            public void Update() {
                // Update audio talking timer given current conditions
                audioTalkingTimer = IsAudioTalking ? AudioTalkingBuffer : Mathf.MoveTowards(audioTalkingTimer, 0, Time.deltaTime);
                
                InvokeCurrentState();
            }

            public void SetTalkAnimMode(HUDDialogue.TalkAnimCondition animCondition) {
                talkAnimCondition = animCondition;
                // Drops any leftover buffer when audio no longer counts, so talking ends at once.
                if (!animCondition.HasFlag(HUDDialogue.TalkAnimCondition.Audio)) audioTalkingTimer = 0;
                InvokeCurrentState();
            }

            private void InvokeCurrentState() {
                var textAnimator = hudDialogue.textAnimator;
                char latestCharacter = textAnimator.latestCharacterShown.character;

                // Determine if audio is a valid condition to be talking
                bool IsTalkingFromAudio() => talkAnimCondition.HasFlag(HUDDialogue.TalkAnimCondition.TextOrAudio)
                    ? hudDialogue.dialogueAudio.IsVoiceOverAudioPlaying()
                    : talkAnimCondition.HasFlag(HUDDialogue.TalkAnimCondition.Audio);
                
                // Determine if text is still being written and is a valid condition to be talking
                bool IsTalkingFromText() => (talkAnimCondition.HasFlag(HUDDialogue.TalkAnimCondition.TextOrAudio)
                                         ? !hudDialogue.dialogueAudio.IsVoiceOverAudioPlaying()
                                         : talkAnimCondition.HasFlag(HUDDialogue.TalkAnimCondition.Text))
                                     && !textAnimator.allLettersShown && latestCharacter != '.';

                // Evaluate talking condition
                bool isTalking = IsTalkingFromAudio() && audioTalkingTimer > 0;
                bool isTextTalking = IsTalkingFromText();
                SetTalkState(isTalking || isTextTalking);
            }
        }
    }
}
