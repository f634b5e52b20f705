/*
 * Plays a set FMOD event at the world origin (Vector3.zero), not at this object. A request is
 * ignored while the last started instance is still playing. The instance is released right after
 * start, so FMOD frees it once it stops, and the kept handle is only used to query playback state.
 */
using FMOD.Studio;
using FMODUnity;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4.Audio.Components
{
    [PublicAPI]
    [AddComponentMenu("ENA/ Audio/One Shot Emitter")]
    public class OneShotEmitter : MonoBehaviour
    {
        [SerializeField]
        private EventReference eventRef;

        private EventInstance instance;

        public void PlayEvent()
        {
            if (GetIsPlaying())
            {
                return;
            }

            instance = RuntimeManager.CreateInstance(eventRef);
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(Vector3.zero));
            instance.start();
            instance.release();
        }

        private bool GetIsPlaying()
        {
            // A default or already freed handle returns a non-OK result, which counts as not
            // playing.
            if (instance.getPlaybackState(out var state) != FMOD.RESULT.OK)
            {
                return false;
            }

            return state != PLAYBACK_STATE.STOPPED;
        }
    }
}
