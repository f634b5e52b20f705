/*
 * Pauses, resumes and hard-stops game audio through four FMOD mixer buses (music, effects, voice
 * lines, ambience) plus a pause reverb bus. Each bus property looks its bus up by path on every
 * access instead of caching it. Pausing unmutes the reverb bus and raises the global
 * PauseReverbVolume parameter to 1 before it pauses the four content buses. Unpausing reverses
 * both steps.
 */
using FMOD.Studio;
using FMODUnity;

namespace ObraNex.ENA4.Audio
{

    /// <summary>
    ///   Collection of utilities for global control of the FMOD audio mixer.
    /// </summary>
    public static class AudioPlayback
    {

        private static Bus PauseReverbBus => RuntimeManager.GetBus("bus:/PauseReverb");
        private static Bus MusicBus => RuntimeManager.GetBus("bus:/Music");
        private static Bus EffectsBus => RuntimeManager.GetBus("bus:/SFX");
        private static Bus VoicelinesBus => RuntimeManager.GetBus("bus:/Voicelines");
        private static Bus AmbienceBus => RuntimeManager.GetBus("bus:/Ambience");

        public static void PauseAudio()
        {
            // The reverb bus is meant to be heard while the others are paused, so it is unmuted
            // here rather than paused.
            PauseReverbBus.setMute(false);
            RuntimeManager.StudioSystem.setParameterByName("PauseReverbVolume", 1);
            MusicBus.setPaused(true);
            EffectsBus.setPaused(true);
            VoicelinesBus.setPaused(true);
            AmbienceBus.setPaused(true);
        }

        public static void UnpauseAudio()
        {
            PauseReverbBus.setMute(true);
            RuntimeManager.StudioSystem.setParameterByName("PauseReverbVolume", 0);
            MusicBus.setPaused(false);
            EffectsBus.setPaused(false);
            VoicelinesBus.setPaused(false);
            AmbienceBus.setPaused(false);
        }

        /// <summary>
        ///   Clears all playing audio from event emitters and one shots.
        /// </summary>
        public static void StopAllAudio()
        {
            // Only the four content buses have their events stopped. The reverb bus is just muted,
            // and the global PauseReverbVolume parameter keeps its current value.
            PauseReverbBus.setMute(true);
            MusicBus.stopAllEvents(STOP_MODE.IMMEDIATE);
            EffectsBus.stopAllEvents(STOP_MODE.IMMEDIATE);
            VoicelinesBus.stopAllEvents(STOP_MODE.IMMEDIATE);
            AmbienceBus.stopAllEvents(STOP_MODE.IMMEDIATE);
        }

    }
}
