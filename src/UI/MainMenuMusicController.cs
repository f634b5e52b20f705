/*
 * Sequences main menu audio with FMOD. It first creates the menu music instance and loads its
 * samples. If the intro panel is active, it also loads a logo bumper event and starts it once the
 * panel asks for it. After the intro panel deactivates, a finished intro lets the bumper play out
 * for up to ten seconds, while a skipped intro cuts the bumper and plays the skip sound; only then
 * does the menu music start. OnDestroy stops and releases whichever instances are still valid.
 */
using System.Collections;
using FMOD.Studio;
using FMODUnity;
using JetBrains.Annotations;
using ObraNex.ENA4.Audio;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public class MainMenuMusicController : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] [Required] private MainMenuIntroPanel introPanel;

        [Header("FMOD Event Refs")]
        [SerializeField] private EventReference logoBumperEventRef;
        [SerializeField] private EventReference menuMusicEventRef;
        [SerializeField] private EventReference skipLogoEventRef;

        private EventInstance bumperEventInstance;
        private EventInstance musicEventInstance;

        [PublicAPI] public bool IsBumperAudioReady { get; private set; }
        [PublicAPI] public bool IntroPanelWantsBumperAudio { get; set; }

        private IEnumerator Start()
        {
            musicEventInstance = RuntimeManager.CreateInstance(menuMusicEventRef);
            
            musicEventInstance.getDescription(out var musicDescription);
            musicDescription.loadSampleData();

            yield return null;

            if (introPanel.isActiveAndEnabled)
            {
                bumperEventInstance = RuntimeManager.CreateInstance(logoBumperEventRef);

                bumperEventInstance.getDescription(out var bumperDescription);
                bumperDescription.loadSampleData();

                // IsBumperAudioReady is refreshed every frame while waiting. The intro panel
                // starts its video only after seeing it true, then sets
                // IntroPanelWantsBumperAudio, which ends this loop. If the panel is disabled
                // first, the loop also ends, and the bumper is started anyway and then stopped in
                // the skip branch.
                while (introPanel.isActiveAndEnabled && !IntroPanelWantsBumperAudio)
                {
                    IsBumperAudioReady = bumperDescription.getSampleLoadingState(out var loadingState) == FMOD.RESULT.OK &&
                                         loadingState == LOADING_STATE.LOADED;
                    yield return null;
                }
                
                bumperEventInstance.start();

                yield return new WaitWhile(() => introPanel.isActiveAndEnabled);

                // The menu music waits for the bumper to stop playing, for at most ten seconds. An
                // FMOD error or an invalid instance also ends the wait early.
                if (introPanel.DidFinishIntro)
                {
                    float fallbackTimer = 10f;
                    while (fallbackTimer > 0 && bumperEventInstance.isValid() &&
                           bumperEventInstance.getPlaybackState(out var state) == FMOD.RESULT.OK && state == PLAYBACK_STATE.PLAYING)
                    {
                        fallbackTimer -= Time.deltaTime;
                        yield return null;
                    }
                }
                else
                {
                    // On a skipped intro the bumper is cut off immediately, and then the skip
                    // sound plays.
                    bumperEventInstance.stop(STOP_MODE.IMMEDIATE);
                    AudioEvent.PlayOneShotIfDefined(skipLogoEventRef);
                }
            }
            
            musicEventInstance.start();
        }

        private void OnDestroy()
        {
            if (bumperEventInstance.isValid())
            {
                bumperEventInstance.stop(STOP_MODE.IMMEDIATE);
                bumperEventInstance.release();
            }

            if (musicEventInstance.isValid())
            {
                // The music is allowed to fade out here, while the bumper above is cut
                // immediately.
                musicEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                musicEventInstance.release();
            }
        }
    }
}
