/*
 * Starts FMOD events by path on this object and keeps their handles so they can later be stopped
 * by path or all at once. Each instance is released right after it starts, so FMOD frees it once
 * it stops and its handle becomes invalid. Every public method first prunes those dead handles. An
 * unknown path logs an error against this game object instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace ObraNex.ENA4.Audio.Components
{
    public class AnimationAudioTrigger : MonoBehaviour
    {

        private readonly List<EventInstance> eventInstances = new();

        public void PlayAnimationAudio(string eventPath)
        {
            RemoveInvalidInstances();

            try
            {
                var eventInstance = RuntimeManager.CreateInstance(eventPath);
                eventInstance.start();
                // Releasing right after start lets FMOD free the instance when it finishes. The
                // handle stays in the list only until it goes invalid.
                eventInstance.release();
                eventInstances.Add(eventInstance);
            }
            catch (EventNotFoundException)
            {
                Debug.LogError($"Tried to play animation audio at event path \"{eventPath}\" but no event was found.", gameObject);
            }
        }

        public void StopAnimationAudio(string eventPath)
        {
            RemoveInvalidInstances();
            
            foreach (var eventInstance in eventInstances)
            {
                // Instances whose path cannot be read are skipped, not stopped.
                if (!eventInstance.isValid() || eventInstance.getDescription(out var desc) != RESULT.OK || desc.getPath(out var path) != RESULT.OK)
                {
                    continue;
                }

                // This is an exact, case-sensitive ordinal comparison with the full event path.
                if (path.Equals(eventPath))
                {
                    eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                }
            }
        }

        public void StopAllAnimationAudio(bool immediate = false)
        {
            RemoveInvalidInstances();

            foreach (var eventInstance in eventInstances.Where(eventInstance => eventInstance.isValid()))
            {
                eventInstance.stop(immediate ? STOP_MODE.IMMEDIATE : STOP_MODE.ALLOWFADEOUT);
            }
            
            // Clearing drops handles even for instances that are still fading out, so a later
            // StopAnimationAudio can no longer reach them.
            eventInstances.Clear();
        }

        private void RemoveInvalidInstances()
        {
            // Walking backwards keeps the remaining indices valid while items are removed.
            for (int i = eventInstances.Count - 1; i >= 0; i--)
            {
                if (!eventInstances[i].isValid())
                {
                    eventInstances.RemoveAt(i);
                }
            }
        }
    }
}
