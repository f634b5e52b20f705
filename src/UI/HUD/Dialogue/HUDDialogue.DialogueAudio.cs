/*
 * Plays the dialogue's FMOD audio: per-letter chatter one-shots, voiceover event instances, and
 * the begin, new-line and end sounds. Voiceovers that aren't direct event paths use a
 * programmer-sound event; the key reaches the native callback as a pinned GCHandle stored in the
 * instance's user data. The callback builds the sound when FMOD asks for it and frees the handle
 * when the instance is destroyed. Each frame Update counts down the chatter gap, and HUDDialogue
 * calls SynchronizeAudioToVideo, which changes the speed of a video voiceover or seeks it to
 * follow the video clock. Other parts read playback state from here to drive thresholds and talk
 * animation.
 */
namespace ObraNex.ENA4.UI.HUD.Dialogue {
    using System;
    using System.Runtime.InteropServices;
    using AOT;
    using Audio;
    using FMOD;
    using FMOD.Studio;
    using FMODUnity;
    using UnityEngine;
    using UnityEngine.Video;
    using Debug = UnityEngine.Debug;
    using GUID = FMOD.GUID;

    public partial class HUDDialogue {
        private partial class DialogueAudio {
            private readonly HUDDialogue hudDialogue;
            /// <summary>
            /// Held in a field so the delegate handed to FMOD stays referenced for the life of this
            /// object.
            /// </summary>
            private readonly EVENT_CALLBACK dialogueEventCallback;
            public GUID chatterEventRef;
            public bool UseChatter { get; set; }
            private bool canPitchShift;
            private EventInstance voiceoverEventInstance;
            private bool hasVoiceoverDsp;
            private DSP voiceoverDsp;
            private EventInstance chatterEventInstance;
            public VoiceoverContext Context { get; private set; }
            private float chatterTimer;
            private float timeOutOfSync;
            /// <summary>
            /// A voiceover counts as talking only while its metered RMS level is above -27 dB, so
            /// quiet stretches inside a playing voiceover don't animate the character.
            /// </summary>
            private const float VoiceOverTalkingDecibelThreshold = -27f;
            /// <summary>
            /// Drift beyond 0.12 s makes SynchronizeAudioToVideo change the voiceover speed; drift
            /// beyond 1 s, or drift lasting over 1 s, makes it seek.
            /// </summary>
            private const float OutOfSyncDiscrepancy = 0.12f;
            private const float HardSyncAudioAfterSeconds = 1.0f;
            /// <summary>
            /// Minimum gap between chatter sounds; letters revealed faster than this play no extra
            /// sound.
            /// </summary>
            private const float MinimumChatterDelay = 0.05f;

            public DialogueAudio(HUDDialogue hudDialogue) {
                this.hudDialogue = hudDialogue;
                dialogueEventCallback = DialogueEventCallback;
                chatterEventRef = default;
                ResetChatterValues();
            }
            
            /// <summary>
            /// FMOD reports milliseconds. The output is written even when the call fails, so
            /// callers must check the result before using the value.
            /// </summary>
            public bool TryGetVoiceoverPosition(out float positionInSeconds) {
                RESULT result = voiceoverEventInstance.getTimelinePosition(out int position);
                positionInSeconds = position / 1000.0f;
                return result == RESULT.OK;
            }
            
            /// <summary>
            /// Chatter alone is enough; voiceover also needs a playing instance, a metering DSP and
            /// a level above the threshold.
            /// </summary>
            public bool IsCharacterTalking() {
                bool IsVoiceoverPlayingAndAudible() {
                    return IsEventPlaying(voiceoverEventInstance) 
                           && hasVoiceoverDsp
                           && MathExtensions.LinearToDecibel(GetDspLinearVolume(voiceoverDsp)) > VoiceOverTalkingDecibelThreshold;
                }
                
                return IsEventPlaying(chatterEventInstance) || IsVoiceoverPlayingAndAudible();
            }

            public bool IsAnyAudioPlaying() => IsEventPlaying(voiceoverEventInstance) || IsEventPlaying(chatterEventInstance);

            public bool IsVoiceOverAudioPlaying() => IsEventPlaying(voiceoverEventInstance);

            public bool IsChatterAudioPlaying() => IsEventPlaying(chatterEventInstance);

            private static bool IsEventPlaying(EventInstance eventInstance) =>
                eventInstance.getPlaybackState(out PLAYBACK_STATE playbackState) == RESULT.OK && playbackState == PLAYBACK_STATE.PLAYING;

            /// <summary>
            /// Reads the RMS of the first channel only, and returns 0 when metering can't be read.
            /// </summary>
            private static float GetDspLinearVolume(DSP dsp) {
                if (dsp.getMeteringInfo(IntPtr.Zero, out DSP_METERING_INFO meteringInfo) != RESULT.OK) return 0;
                return meteringInfo.rmslevel[0];
            }

            public void Update() {
                chatterTimer = Mathf.MoveTowards(chatterTimer, 0, Time.deltaTime);
            }

            /// <summary>
            /// Characters at or above '@' count, which covers both letter cases and everything
            /// above them, while spaces, digits and most punctuation stay silent.
            /// </summary>
            public void OnCharacterShown(char value) {
                bool isLetter = value >= '@';
                if(!UseChatter || !isLetter) return;

                TryPlayChatter(false);
            }

            /// <summary>
            /// Only an Inactive context is stopped here. A voiceover started by vo_play or vo_video
            /// keeps playing past its line until vo_stop, another voiceover, enabling chatter,
            /// StopVideo or the end of the dialogue stops it.
            /// </summary>
            public void OnLineFinished() {
                if (Context == VoiceoverContext.Inactive) StopCurrentVoiceover();
            }

            /// <summary>
            /// RunLine passes ignoreTimer so each line starts with a chatter sound; every play
            /// restarts the 0.05 s gap.
            /// </summary>
            public void TryPlayChatter(bool ignoreTimer) {
                if (!UseChatter) return;
                
                if (ignoreTimer || chatterTimer <= 0) {
                    chatterTimer = MinimumChatterDelay;
                    PlayChatter(chatterEventRef);
                }
            }

            /// <summary>
            /// The null GUID left by ResetChatterValues plays nothing, and a failing one-shot is
            /// logged instead of being thrown into the typewriter callback.
            /// </summary>
            private void PlayChatter(GUID eventGuid) {
                if(eventGuid.IsNull) return;
                
                try {
                    RuntimeManager.PlayOneShot(eventGuid);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }

            public void ResetChatterValues() {
                UseChatter = false;
                chatterEventRef = default;
            }

            /// <summary>
            /// There are three paths. A key starting with "event:" is created as that FMOD event;
            /// any other key selects one of two programmer-sound events and travels to
            /// DialogueEventCallback as user data. Only the video path allows pitch shifting, so
            /// SynchronizeAudioToVideo changes speed only for video voiceovers. Context is set
            /// before the try, so it keeps the requested value even when creation throws and is
            /// logged.
            /// </summary>
            public void PlayVoiceover(string key, VoiceoverContext context) {
                canPitchShift = false;
                Context = context;
                
                try {
                    if (key.StartsWith("event:")) {
                        // If the key indicates it is an fmod event, run it directly
                        voiceoverEventInstance = RuntimeManager.CreateInstance(key);
                    } else if (context == VoiceoverContext.VoiceoverVideo) {
                        voiceoverEventInstance = RuntimeManager.CreateInstance("event:/NPCs/Voicelines/NPC_Video");
                        
                        // Pin the key and store the GCHandle to the event instance
                        GCHandle stringHandle = GCHandle.Alloc(key, GCHandleType.Pinned);
                        voiceoverEventInstance.setUserData(GCHandle.ToIntPtr(stringHandle));
                        voiceoverEventInstance.setCallback(dialogueEventCallback, EVENT_CALLBACK_TYPE.ALL);
                        canPitchShift = true;
                    } else {
                        voiceoverEventInstance = RuntimeManager.CreateInstance("event:/NPCs/Voicelines/NPC_Voiceline");

                        // Pin the key and store the GCHandle to the event instance
                        GCHandle stringHandle = GCHandle.Alloc(key, GCHandleType.Pinned);
                        voiceoverEventInstance.setUserData(GCHandle.ToIntPtr(stringHandle));
                        voiceoverEventInstance.setCallback(dialogueEventCallback, EVENT_CALLBACK_TYPE.ALL);
                    }
                    
                    voiceoverEventInstance.start();
                    voiceoverEventInstance.setPitch(1.0f);
                    // Releasing right after start lets FMOD destroy the instance once it stops,
                    // which fires DESTROYED and frees the pinned key.
                    voiceoverEventInstance.release();
                    hudDialogue.StartCoroutine(GetVoiceoverDspWhenReady(voiceoverEventInstance));
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }

            /// <summary>
            /// Stops immediately only while starting or playing; Context becomes Inactive in every
            /// case, and OnLineFinished and StopVideo check that value.
            /// </summary>
            public void StopCurrentVoiceover() {
                if(voiceoverEventInstance.getPlaybackState(out PLAYBACK_STATE state) == RESULT.OK && state is PLAYBACK_STATE.STARTING or PLAYBACK_STATE.PLAYING) {
                    voiceoverEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                }
                Context = VoiceoverContext.Inactive;
            }
            
            /// <summary>
            /// Static and marked as a MonoPInvokeCallback so native FMOD can call it in AOT builds;
            /// it recovers the key from the instance's user data for every callback type.
            /// </summary>
            [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
            private static RESULT DialogueEventCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr) {
                EventInstance instance = new EventInstance(instancePtr);
                instance.getUserData(out IntPtr stringPtr);
                GCHandle handle = GCHandle.FromIntPtr(stringPtr);
                string key = handle.Target as string;
                switch (type) {
                    // A key containing a dot is loaded as a file under Unity's streaming assets
                    // folder with subsound -1; any other key is looked up in FMOD's audio tables
                    // and uses the subsound index found there. The struct is written back only on
                    // success, so a missing sound leaves the programmer sound empty.
                    case EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND: {
                        const MODE loopingSoundMode = MODE.LOOP_NORMAL | MODE.CREATECOMPRESSEDSAMPLE | MODE.NONBLOCKING;
                        var programmerSoundProperties = (PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(PROGRAMMER_SOUND_PROPERTIES));
                        // Use specific filepath logic for files with known extensions
                        if (key != null && key.Contains(".")) {
                            if (RuntimeManager.CoreSystem.createSound(Application.streamingAssetsPath + "/" + key, loopingSoundMode, out var sound) == RESULT.OK) {
                                programmerSoundProperties.sound = sound.handle;
                                programmerSoundProperties.subsoundIndex = -1;
                                Marshal.StructureToPtr(programmerSoundProperties, parameterPtr, false);
                            }
                        } else {
                            if (RuntimeManager.StudioSystem.getSoundInfo(key, out SOUND_INFO soundInfo) == RESULT.OK) {
                                if (RuntimeManager.CoreSystem.createSound(soundInfo.name_or_data, loopingSoundMode | soundInfo.mode, ref soundInfo.exinfo,
                                        out Sound sound) == RESULT.OK) {
                                    programmerSoundProperties.sound = sound.handle;
                                    programmerSoundProperties.subsoundIndex = soundInfo.subsoundindex;
                                    Marshal.StructureToPtr(programmerSoundProperties, parameterPtr, false);
                                }
                            }
                        }

                        break;
                    }
                    // Releases the sound created in the branch above once FMOD is done with it.
                    case EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND: {
                        var programmerSoundProperties = (PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(PROGRAMMER_SOUND_PROPERTIES));
                        Sound sound = new Sound(programmerSoundProperties.sound);
                        sound.release();
                        break;
                    }
                    case EVENT_CALLBACK_TYPE.DESTROYED: {
                        // Free our pinned string
                        handle.Free();
                        break;
                    }
                }
                
                return RESULT.OK;
            }

            /// <summary>
            /// Works only for a VoiceoverVideo context with a playing voiceover; any other case
            /// resets the drift timer and returns.
            /// </summary>
            public void SynchronizeAudioToVideo() {
                void SetPlaybackSpeed(float speed) {
                    if (!canPitchShift) return;
                    // Speed is clamped to 0.5–2 and turned into semitones as 12·log2(speed), with
                    // the inverse sent as "Pitch Shift". For example, speed 1.2 gives about 3.16
                    // semitones and 0.833.
                    speed = Mathf.Clamp(speed, 0.5f, 2.0f);
                    float adjustedPitch = 12 * Mathf.Log(speed, 2);
                    voiceoverEventInstance.setParameterByName("Pitch", adjustedPitch);
                    voiceoverEventInstance.setParameterByName("Pitch Shift", 1 / speed);
                }
                
                if (Context != VoiceoverContext.VoiceoverVideo) {
                    timeOutOfSync = 0;
                    return;
                }
                
                // Bail if we aren't playing an event
                if (voiceoverEventInstance.getPlaybackState(out PLAYBACK_STATE state) != RESULT.OK || state != PLAYBACK_STATE.PLAYING) {
                    timeOutOfSync = 0;
                    return;
                }
                
                // Bail if we cannot read or are missing values
                if (voiceoverEventInstance.getTimelinePosition(out int eventMillis) != RESULT.OK || voiceoverEventInstance.getPaused(out bool isEventPaused) != RESULT.OK) return;
                
                // Get values
                VideoPlayer player = hudDialogue.dialogueVideo.CurrentPlayer;
                // Follows the player's clockTime; with no video player the target is 0.
                float playerTargetTime = player != null ? (float)player.clockTime : 0;
                // A paused video, or a time scale more than 0.01 away from 1, mutes and pauses the
                // voiceover once and parks it 0.02 s ahead of the video clock.
                if (player != null && player.isPaused || Mathf.Abs(Time.timeScale - 1) > .01f) {
                    // Bail if video player is paused
                    if (!isEventPaused) {
                        voiceoverEventInstance.setVolume(0);
                        voiceoverEventInstance.setPaused(true);
                        ImmediatelySetVoiceOverTiming(playerTargetTime + 0.02f);
                    }

                    return;
                }
                
                float voiceOverTime = eventMillis / 1000.0f;
                float desiredTimeDifference = playerTargetTime - voiceOverTime;
                // Drift time grows only while the gap exceeds 0.12 s and returns to 0 as soon as
                // the gap is back within it.
                timeOutOfSync = MathF.Abs(desiredTimeDifference) > OutOfSyncDiscrepancy ? timeOutOfSync + Mathf.Min(Time.deltaTime, Time.unscaledTime) : 0;
                // For example, video at 10.5 s and voiceover at 10.2 s gives 0.3, so speed becomes
                // timeScale + 0.6. Once the gap is 0.06 or less, speed returns to timeScale;
                // between 0.06 and 0.12 it is left as it was.
                if (MathF.Abs(desiredTimeDifference) > OutOfSyncDiscrepancy) SetPlaybackSpeed(Time.timeScale + desiredTimeDifference * 2f);
                else if(MathF.Abs(desiredTimeDifference) <= 0.06f) SetPlaybackSpeed(Time.timeScale);

                // Set voiceover to the closest frame to the video
                if(MathF.Abs(desiredTimeDifference) > HardSyncAudioAfterSeconds || timeOutOfSync > HardSyncAudioAfterSeconds)
                    ImmediatelySetVoiceOverTiming(playerTargetTime + 0.06f);
                
                // Undoes the mute and pause set by the paused-video branch above.
                if (isEventPaused) {
                    voiceoverEventInstance.setVolume(1);
                    voiceoverEventInstance.setPaused(false);
                }
            }

            /// <summary>
            /// Positions are whole milliseconds, so 1.2346 s becomes 1235; the drift timer restarts
            /// after every seek.
            /// </summary>
            public void ImmediatelySetVoiceOverTiming(float seconds) {
                voiceoverEventInstance.setTimelinePosition(Mathf.RoundToInt(seconds * 1000));
                timeOutOfSync = 0;
            }

            public void OnLineRan() => AudioEvent.PlayOneShotIfDefined(hudDialogue.dialogueNewLineAudioEventRef);

            /// <summary>
            /// The accessibility parameter stays at 1 for the whole dialogue when the reduce-volume
            /// preference is on; OnDialogueCompleted sets it back to 0.
            /// </summary>
            public void OnDialogueStarted() {
                AudioEvent.PlayOneShotIfDefined(hudDialogue.dialogueBeginAudioEventRef);
                var studio = RuntimeManager.StudioSystem;
                studio.setParameterByName("Accessibility_DialogueAdjust", Preferences.Current.accessibility.reduceVolumeInDialogue ? 1 : 0);
            }

            public void OnDialogueCompleted() {
                AudioEvent.PlayOneShotIfDefined(hudDialogue.dialogueEndAudioEventRef);
                var studio = RuntimeManager.StudioSystem;
                studio.setParameterByName("Accessibility_DialogueAdjust", 0);
            }
        }
    }
}
