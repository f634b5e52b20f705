/*
 * Tracks how long the current dialogue, node and line have run and decides each frame whether the
 * shown line should be finished: by the player's input, by a timed threshold, by an
 * immediate-advance request or by a cinematic skip. HUDDialogue calls Update and then
 * EvaluateAdvancement every frame while dialogue runs. It calls ResetValues and OnLineRan from
 * RunLine, and OnLineFinished from FinishLine; OnLineFinished clears both thresholds, so each line
 * must set its own. Two Threshold values are measured against the timers kept here:
 * advanceThreshold hides the box and finishes the line on its own, while inputThreshold only gates
 * when the player may skip. Skip-block timers are refilled at each new line from the player's skip
 * sensitivity preference, so a press that comes too soon after a line starts cannot skip it.
 */
namespace ObraNex.ENA4.UI.HUD.Dialogue {
    using System;
    using FMODUnity;
    using Rendering;
    using UnityEngine;
    using UnityEngine.Playables;
    using UnityEngine.Video;

    public partial class HUDDialogue {
        private class DialogueAdvancement {
            /// <summary>
            /// Broader targets contain the narrower ones, so NewNode also resets both line timers
            /// and NewDialogue resets all four. ResetValues tests NewDialogue by equality, so only
            /// that exact combination also restores AllowDialogueSkip.
            /// </summary>
            [Flags]
            public enum ResetTargets {
                DialogueTimer = 1,
                NodeTimer = 2,
                LineTimer = 4,
                LineEndTimer = 8,
                NewDialogue = DialogueTimer | NodeTimer | LineTimer | LineEndTimer,
                NewNode = NodeTimer | LineTimer | LineEndTimer,
                NewLine = LineTimer | LineEndTimer,
            }
            
            private readonly HUDDialogue hudDialogue;
            /// <summary>
            /// Seconds left before the player may cut the typewriter short; refilled by
            /// ResetSkipBlock and counted down in Update.
            /// </summary>
            private float skipTypewriterBlockTimer;
            /// <summary>
            /// Seconds left before the player may continue to the next line; Update only counts it
            /// down once the text has finished writing.
            /// </summary>
            private float skipLineBlockTimer;
            /// <summary>
            /// Scaled seconds since the matching ResetValues target; the InDialogue, InNode and
            /// InLine conditions compare their limits against these.
            /// </summary>
            private float timeInDialogue;
            private float timeInNode;
            private float timeInLine;
            /// <summary>
            /// Seconds since voiceover audio last played. Update holds it at 0 while voiceover
            /// plays, and ResetValues starts each line at -0.25, so a line with no voiceover
            /// reaches 0 only about a quarter second in.
            /// </summary>
            private float timeAfterVoiceLine;
            /// <summary>
            /// Grows only while no overlay is open, every letter is shown and no dialogue audio
            /// plays; when any of these stops being true it pauses rather than resetting.
            /// </summary>
            private float timeAtLineEnd;
            private bool isSkippingCinematic;
            /// <summary>
            /// Set by the dialogue_immediately_skip command and consumed by the next
            /// EvaluateAdvancement, even when no line is pending.
            /// </summary>
            private bool immediatelyAdvance;
            /// <summary>
            /// Set per line from the skip_typewriter tag in OnLineRan; cleared once
            /// EvaluateAdvancement has skipped a line that was still writing.
            /// </summary>
            private bool immediatelySkipTypewriter;
            private AdvanceMode advanceMode;
            /// <summary>
            /// Gates every kind of advancing. It is false while dialogue isn't running, while an
            /// overlay other than the dialogue skipper is open, or while options are shown.
            /// </summary>
            public bool CanAdvance => hudDialogue.IsDialogueRunning && !InBlockedOverlay && !hudDialogue.dialogueVisuals.OptionsVisible;
            private bool InBlockedOverlay => GameOverlays.OverlayActive && GameOverlays.Instance.ActiveInterface is not DialogueSkipperOverlay;
            /// <summary>
            /// Same test as ShowGrayDotsBeforeContinue plus the skip block, so the gray indicator
            /// can show while the block timer is still running and the real continue becomes
            /// possible once it reaches 0.
            /// </summary>
            public bool CanUserContinue => IsLineSkipAvailable && CanAdvance && HasNextLine && !IsWriting && !InExplicitMode && CanThresholdSkipLine;
            public bool ShowGrayDotsBeforeContinue => CanAdvance && HasNextLine && !IsWriting && !InExplicitMode && CanThresholdSkipLine;
            /// <summary>
            /// Only Skippable mode lets the player cut the typewriter short, and only while the
            /// text is still writing inside an active dialogue context.
            /// </summary>
            public bool CanUserSkipTypewriter => IsTypewriterSkipAvailable && CanAdvance && IsWriting && GameContext.InActiveDialogue && InSkippableMode && CanThresholdSkipTypewriter;
            /// <summary>
            /// Skipping is offered only for lines that end themselves (Explicit mode backed by a
            /// threshold or a director). It is never offered while a timeline cinematic plays, or
            /// after the script has turned it off with dialogue_set_can_skip.
            /// </summary>
            public bool CanSkipCinematic => CanAdvance && InExplicitMode && !TimelineCinematic.AnyCinematicActive &&
                                            AllowDialogueSkip;
            public AdvanceMode CurrentAdvanceMode => advanceMode;
            public bool IsSkippingCinematic => isSkippingCinematic;

            public bool AllowDialogueSkip { get; set; } = true;
        
            /// <summary>
            /// True while RunLine's completion callback is pending; FinishLine clears it before
            /// invoking it.
            /// </summary>
            private bool HasNextLine => hudDialogue.onDialogueLineFinished != null;
            private bool IsTypewriterSkipAvailable => skipTypewriterBlockTimer <= 0;
            private bool IsLineSkipAvailable => skipLineBlockTimer <= 0;
            public bool IsWriting => !hudDialogue.textAnimator.allLettersShown;
            private bool InSkippableMode => advanceMode == AdvanceMode.Skippable;
            /// <summary>
            /// Explicit mode only counts when something else can end the line: a valid auto-advance
            /// threshold or HasDirector. Without either, the player can still continue as in the
            /// other modes, and cinematic skipping is unavailable.
            /// </summary>
            private bool InExplicitMode => advanceMode == AdvanceMode.Explicit && (advanceThreshold.IsValid || hudDialogue.HasDirector);
            /// <summary>
            /// With no input threshold both checks pass. With one, typewriter skips wait for its
            /// expire value and line continues wait for its advance value.
            /// </summary>
            private bool CanThresholdSkipTypewriter => !inputThreshold.IsValid || inputThreshold.ShouldExpire(this);
            private bool CanThresholdSkipLine => !inputThreshold.IsValid || inputThreshold.ShouldAdvance(this);
            
            /// <summary>
            /// Threshold.None is never valid, so its checks always return false and it neither
            /// expires nor advances anything.
            /// </summary>
            private Threshold advanceThreshold = Threshold.None;
            private Threshold inputThreshold = Threshold.None;

            public DialogueAdvancement(HUDDialogue hudDialogue) {
                this.hudDialogue = hudDialogue;
            }

            /// <summary>
            /// Every timer uses scaled Time.deltaTime, so timers slow down or stop with the game's
            /// time scale.
            /// </summary>
            public void Update() {
                // Right after ResetValues timeInLine is 0, so the block timers stay full for the
                // line's first Update and only start counting down on the next one.
                if (timeInLine > 0.01f) {
                    skipTypewriterBlockTimer = Mathf.MoveTowards(skipTypewriterBlockTimer, 0, Time.deltaTime);
                    // The line-skip block is frozen while writing: with a 0.65 block, the player
                    // can continue at the earliest 0.65 seconds after the last letter appears.
                    skipLineBlockTimer = !IsWriting ? Mathf.MoveTowards(skipLineBlockTimer, 0, Time.deltaTime) : skipLineBlockTimer;
                }
                timeInDialogue += Time.deltaTime;
                timeInNode += Time.deltaTime;
                timeInLine += Time.deltaTime;
                timeAfterVoiceLine = hudDialogue.dialogueAudio.IsVoiceOverAudioPlaying() ? 0 : timeAfterVoiceLine + Time.deltaTime;
                timeAtLineEnd = !GameOverlays.OverlayActive && hudDialogue.textAnimator.allLettersShown && !hudDialogue.dialogueAudio.IsAnyAudioPlaying()
                    ? timeAtLineEnd + Time.deltaTime : timeAtLineEnd;

                // Ends a cinematic skip as soon as it is no longer allowed, for example after a
                // mode change or when a timeline cinematic starts, so the FMOD skip parameter is
                // lowered again.
                if (isSkippingCinematic && !CanSkipCinematic) StopSkipping();
            }

            /// <summary>
            /// The checks run in priority order and most of them return, so one call finishes at
            /// most one line except while skipping a cinematic.
            /// </summary>
            public void EvaluateAdvancement(bool userRequestContinue) {
                if (!CanAdvance) return;

                bool isWriting = IsWriting;
                bool hasNextLine = HasNextLine;
                
                // If the user has tried to advance writing, that moves to end of line, that is not enough to reach the next line
                if (userRequestContinue && CanUserSkipTypewriter) {
                    hudDialogue.textAnimatorPlayer.SkipTypewriter();
                    return;
                }
                
                // Line tags can change typewriter skipping
                if(isWriting && immediatelySkipTypewriter) {
                    // The tag-driven skip acts once per line. If the line already finished
                    // writing, the flag simply stays set until OnLineRan overwrites it for the
                    // next line.
                    hudDialogue.textAnimatorPlayer.SkipTypewriter();
                    immediatelySkipTypewriter = false;
                }
                
                // Expire dialogue box if threshold is passed
                if (advanceThreshold.ShouldExpire(this) && hudDialogue.dialogueVisuals.GetVisibleCondition(DialogueVisuals.VisibleCondition.Unexpired)) {
                    hudDialogue.dialogueVisuals.SetVisibleCondition(DialogueVisuals.VisibleCondition.Unexpired, false);
                }
                
                // If we have the immediately advance flag, try to advance without waiting
                if (immediatelyAdvance) {
                    // The typewriter is skipped first so the text is complete before Yarn moves
                    // on; FinishLine does nothing when no line is pending, but the flag is still
                    // cleared.
                    hudDialogue.textAnimatorPlayer.SkipTypewriter();
                    hudDialogue.FinishLine();
                    immediatelyAdvance = false;
                    return;
                }
                
                // Each FinishLine lets Yarn move on, and the loop re-checks the skip state every
                // time. It stops at the first line that is no longer skippable, or after 32 calls
                // in one frame, leaving the rest for later frames.
                if (isSkippingCinematic && CanSkipCinematic) {
                    // If we are skipping a cinematic, we should not have to rate limit the advancement
                    for (int i = 0; isSkippingCinematic && CanSkipCinematic; i++) {
                        if (i >= 32) return; // Stop advancing after an arbitrary number of lines per frame
                        hudDialogue.FinishLine();
                    }
                } else {
                    
                    // If the user is able to and automatic advance conditions are true, advance anyway
                    if (hasNextLine && advanceThreshold.ShouldAdvance(this)) {
                        // Automatic advance wins over a press in the same frame and ends the
                        // evaluation.
                        hudDialogue.FinishLine();
                        return;
                    }
                    // If the text is done fading, and advance is requested, go to the next line.
                    if (userRequestContinue && CanUserContinue) {
                        hudDialogue.FinishLine();
                    }
                }
            }

            /// <summary>
            /// Called from RunLine before the new completion callback is stored.
            /// immediatelySkipTypewriter is overwritten here for every line, so the true set by a
            /// new-dialogue reset lasts only until the first line.
            /// </summary>
            public void OnLineRan(Yarn.Unity.LocalizedLine line, string nodeName) {
                // Process tags - yarn commands are handled preemptively and as soon as possible by the dialogue runner
                immediatelySkipTypewriter = hudDialogue.GetLineOrNodeHasTag(HUDDialogue.TagAdvancerSkipTypewriter, line, nodeName);
                
                // Reveal the dialogue box
                hudDialogue.dialogueVisuals.SetVisibleCondition(DialogueVisuals.VisibleCondition.Technical, true);
                // Thresholds were cleared by the previous OnLineFinished, so the box is shown
                // unless a threshold set since then (by a command or by RunLine's automatic mode)
                // has already passed its expire value.
                hudDialogue.dialogueVisuals.SetVisibleCondition(DialogueVisuals.VisibleCondition.Unexpired, !advanceThreshold.ShouldExpire(this));
            }

            public void OnLineFinished() {
                VideoPlayer player = hudDialogue.dialogueVideo.CurrentPlayer;

                // The director was set exactly as a timer, thus we should sync the player and voiceover to it directly.
                bool isTiming = advanceThreshold.thresholdCondition == ThresholdCondition.DirectorTime;
                // With a director-time threshold and a playing video more than 0.5 seconds behind
                // it, both the video and the voiceover jump to the threshold. A threshold of 12
                // with the video at 10.3 gives 1.7, so both seek to 12; at 11.8 the 0.2 gap is
                // left alone, and a video ahead of the threshold is never moved back.
                if(player != null && player.isPlaying && isTiming && advanceThreshold.advanceThreshold - (float)player.time > 0.5f) {
                    player.time = advanceThreshold.advanceThreshold;
                    hudDialogue.dialogueAudio.ImmediatelySetVoiceOverTiming(advanceThreshold.advanceThreshold);
                }
                
                // Both thresholds belong to one line; commands must set them again for the next.
                RemoveAutoAdvanceThreshold();
                RemoveInputThreshold();
            }

            /// <summary>
            /// Called with NewDialogue by DialogueStarted and DialogueComplete, and with NewNode or
            /// NewLine by RunLine.
            /// </summary>
            public void ResetValues(ResetTargets resetTargets) {
                if (resetTargets == ResetTargets.NewDialogue) {
                    AllowDialogueSkip = true;
                }

                if (resetTargets.HasFlag(ResetTargets.DialogueTimer)) {
                    // A new dialogue starts with the tag-driven typewriter skip armed, and with no
                    // pending immediate advance, cinematic skip or thresholds.
                    immediatelySkipTypewriter = true;
                    immediatelyAdvance = false;
                    StopSkipping();
                    timeInDialogue = 0;
                    RemoveAutoAdvanceThreshold();
                    RemoveInputThreshold();
                }

                if (resetTargets.HasFlag(ResetTargets.NodeTimer)) {
                    timeInNode = 0;
                }
                if (resetTargets.HasFlag(ResetTargets.LineTimer)) {
                    timeInLine = 0;
                    timeAfterVoiceLine = -0.25f;
                    // ResetSkipBlock reads the current advanceMode. A mode set after this call, as
                    // RunLine does in automatic mode, only affects the next line's block.
                    ResetSkipBlock();
                }

                if (resetTargets.HasFlag(ResetTargets.LineEndTimer)) {
                    timeAtLineEnd = 0;
                }
            }

            /// <summary>
            /// The two-value overload uses one number for both expiring and advancing; the
            /// three-value overload can hide the box earlier than it finishes the line.
            /// </summary>
            public void SetAutoAdvanceThreshold(ThresholdCondition thresholdCondition, float expireThreshold) => advanceThreshold = new Threshold(thresholdCondition, expireThreshold);
            public void SetAutoAdvanceThreshold(ThresholdCondition thresholdCondition, float expireThreshold, float advanceThreshold) => this.advanceThreshold = new Threshold(thresholdCondition, expireThreshold, advanceThreshold);
            public void RemoveAutoAdvanceThreshold() => advanceThreshold = Threshold.None;
            public void SetInputThreshold(ThresholdCondition thresholdCondition, float expireThreshold) => inputThreshold = new Threshold(thresholdCondition, expireThreshold);
            public void SetInputThreshold(ThresholdCondition thresholdCondition, float expireThreshold, float advanceThreshold) => inputThreshold = new Threshold(thresholdCondition, expireThreshold, advanceThreshold);
            public void RemoveInputThreshold() => inputThreshold = Threshold.None;

            public void SetAdvanceMode(AdvanceMode newAdvanceMode) => advanceMode = newAdvanceMode;

            /// <summary>
            /// Raises DialogueSkipBegin and sets the FMOD global parameter to 1 at once, ignoring
            /// its seek speed; StopSkipping sets it back to 0 with the seek speed applied.
            /// </summary>
            public void SkipCinematic() {
                var studio = RuntimeManager.StudioSystem;
                
                DialogueSkipBegin();
                isSkippingCinematic = true;
                studio.setParameterByName("Dialogue_SkipWeight", 1f, true);
            }

            public void StopSkipping() {
                var studio = RuntimeManager.StudioSystem;
                
                isSkippingCinematic = false;
                studio.setParameterByName("Dialogue_SkipWeight", 0, false);
            }

            public void ImmediatelyAdvance() => immediatelyAdvance = true;

            /// <summary>
            /// The first two sensitivity cases use a longer line block only in Continue mode; the
            /// default case uses 1.0 and 0.65 in every mode. For example, the Быстро case in
            /// Continue mode blocks typewriter skips for 0.25 s and line skips for 0.5 s.
            /// </summary>
            private void ResetSkipBlock() {
                DialogueSkipperOverlay.SkipSensitivity skipSensitivity = Preferences.Current.player.skipSensitivity;
                bool blockForLong = advanceMode == AdvanceMode.Continue;
                switch (skipSensitivity) {
                    case DialogueSkipperOverlay.SkipSensitivity.Немедленно:
                        skipTypewriterBlockTimer = 0.02f;
                        skipLineBlockTimer = blockForLong ? 0.25f : 0.02f;
                        break;
                    case DialogueSkipperOverlay.SkipSensitivity.Быстро:
                        skipTypewriterBlockTimer = 0.25f;
                        skipLineBlockTimer = blockForLong ? 0.5f : 0.25f;
                        break;
                    case DialogueSkipperOverlay.SkipSensitivity.Стандарт:
                    default:
                        skipTypewriterBlockTimer = 1.0f;
                        skipLineBlockTimer = 0.65f;
                        break;
                }
            }

            /// <summary>
            /// Pairs a condition with two limits: expireThreshold hides the box and
            /// advanceThreshold finishes the line. IsValid needs a real condition and an advance
            /// value below 86400, so the float.MaxValue limits of None make it invalid.
            /// </summary>
            private readonly struct Threshold {
                public static readonly Threshold None = new Threshold(ThresholdCondition.None, float.MaxValue, float.MaxValue);
                public readonly ThresholdCondition thresholdCondition;
                private readonly float expireThreshold;
                public readonly float advanceThreshold;
                public bool IsValid => thresholdCondition != ThresholdCondition.None && advanceThreshold < 86400f;
                public Threshold(ThresholdCondition thresholdCondition, float expireThreshold) {
                    this.thresholdCondition = thresholdCondition;
                    this.expireThreshold = expireThreshold;
                    advanceThreshold = expireThreshold;
                }

                public Threshold(ThresholdCondition thresholdCondition, float expireThreshold, float advanceThreshold) {
                    this.thresholdCondition = thresholdCondition;
                    this.expireThreshold = expireThreshold;
                    this.advanceThreshold = advanceThreshold;
                }

                public bool ShouldExpire(DialogueAdvancement advancement) => IsPastThreshold(advancement, expireThreshold);

                public bool ShouldAdvance(DialogueAdvancement advancement) => IsPastThreshold(advancement, advanceThreshold);

                /// <summary>
                /// Invalid thresholds never pass, which is why ShouldExpire and ShouldAdvance on
                /// None return false.
                /// </summary>
                private bool IsPastThreshold(DialogueAdvancement advancement, float threshold) {
                    if (!IsValid) return false;

                    VideoPlayer player;
                    PlayableDirector director;
                    switch (thresholdCondition) {
                        case ThresholdCondition.None: return false;
                        case ThresholdCondition.AtLineEnd:
                            return advancement.timeAtLineEnd >= threshold;
                        case ThresholdCondition.InLine:
                            return advancement.timeInLine >= threshold;
                        case ThresholdCondition.InNode:
                            return advancement.timeInNode >= threshold;
                        case ThresholdCondition.InDialogue:
                            return advancement.timeInDialogue >= threshold;
                        case ThresholdCondition.DirectorTime:
                            player = advancement.hudDialogue.dialogueVideo.CurrentPlayer;
                            director = TimelineCinematic.CurrentDirector;
                            // The time source is chosen in order: a timeline director, else the
                            // dialogue video player, else 0.
                            double playerTime = director != null ? director.time : player != null ? player.time : 0;
                            bool isPlaying = player != null && player.isPlaying;
                            
                            // Allow the node we are on to be the soft skip if we are practically at the line end threshold
                            // And if we don't have any screen director that might already have been handling that propagation
                            if (director == null && !isPlaying && advancement.timeInLine > 0.5f) playerTime = Math.Max(playerTime, advancement.timeInNode);
                            
                            // If the video is done, force the threshold since it may not reach the requested time
                            return playerTime >= threshold
                                   || (player != null && !player.isPlaying && player.time >= Math.Max(player.length - 0.5, 0));
                        // The timer must be strictly past the limit plus 0.001. With a limit of 0
                        // and the line-start value of -0.25, a line without voiceover passes just
                        // over 0.25 s in.
                        case ThresholdCondition.AtVoiceLineEnd:
                            return advancement.timeAfterVoiceLine > threshold + 0.001f;
                        // Uses the voiceover's FMOD timeline position while it plays and can be
                        // read, and otherwise falls back to the line timer; the per-node case
                        // below falls back to the node timer instead.
                        case ThresholdCondition.VoiceLineTimingPerLine:
                            DialogueAudio audioController = advancement.hudDialogue.dialogueAudio;
                            if (audioController.IsVoiceOverAudioPlaying() && audioController.TryGetVoiceoverPosition(out float lockedVoiceTime)) {
                                return lockedVoiceTime >= threshold;
                            }
                            return advancement.timeInLine >= threshold;
                        case ThresholdCondition.VoiceLineTimingPerNode:
                            DialogueAudio audioController2 = advancement.hudDialogue.dialogueAudio;
                            if (audioController2.IsVoiceOverAudioPlaying() && audioController2.TryGetVoiceoverPosition(out float lockedVoiceTime2)) {
                                return lockedVoiceTime2 >= threshold;
                            }
                            return advancement.timeInNode >= threshold;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
    }
}
