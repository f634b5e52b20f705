#nullable enable

using FMOD.Studio;
using FMODUnity;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4.Audio
{
    /// <summary>
    ///   Collection of utilities for working with AudioEvents and query the FMOD Runtime Library for runtime state
    ///   information.
    /// </summary>
    [PublicAPI]
    public static class AudioEvent
    {

        /// <summary>
        /// Whitespace-only or empty paths are skipped silently, so an unset inspector field plays
        /// nothing instead of raising an FMOD lookup error.
        /// </summary>
        public static void PlayOneShotIfDefined(string eventRef)
        {
            if (!string.IsNullOrWhiteSpace(eventRef))
            {
                RuntimeManager.PlayOneShot(eventRef);
            }
        }

        public static void PlayOneShotIfDefined(string eventRef, Vector3 position)
        {
            if (!string.IsNullOrWhiteSpace(eventRef))
            {
                RuntimeManager.PlayOneShot(eventRef, position);
            }
        }

        /// <summary>
        /// IsNull covers a reference whose GUID was never assigned, so unassigned serialized fields
        /// are skipped rather than played.
        /// </summary>
        public static void PlayOneShotIfDefined(EventReference eventRef)
        {
            if (!eventRef.IsNull)
            {
                RuntimeManager.PlayOneShot(eventRef);
            }
        }

        public static void PlayOneShotIfDefined(EventReference eventRef, Vector3 position)
        {
            if (!eventRef.IsNull)
            {
                RuntimeManager.PlayOneShot(eventRef, position);
            }
        }
        
        /// <param name="eventReference">An FMOD event reference.</param>
        /// <param name="eventInstance">
        ///   -A created event instance corresponding to the event reference parameter.<br/>
        ///   - <see cref="EventInstance.isValid"/> will be true.<br/>
        ///   - <see langword="default"/> when return value is false.<br/>
        /// </param>
        /// <param name="warnOnNotFound">When <c>true</c> log a warning when the event is not found.</param>
        /// <returns>-<c>true</c> when the event reference was found in the FMOD Bank.</returns>
        public static bool TryCreateInstanceIfDefined(EventReference eventReference, out EventInstance eventInstance, bool warnOnNotFound = true)
        {
            // RuntimeManager throws EventNotFoundException for unknown events; this turns that
            // into a false return with a default instance.
            try
            {
                eventInstance = RuntimeManager.CreateInstance(eventReference);
                return true;
            }
            catch (EventNotFoundException)
            {
                if (warnOnNotFound)
                {
                    Debug.LogWarning($"Tried to create FMOD event instance \"{eventReference}\" but no such event was found.");
                }
                // The out parameter must be assigned on every path, and default is an invalid
                // handle, so isValid on it is false.
                eventInstance = default;
                return false;
            }
        }
        
        /// <param name="eventPath">An FMOD event reference path.</param>
        /// <param name="eventInstance">
        ///   -A created event instance corresponding to the event reference parameter.<br/>
        ///   - <see cref="EventInstance.isValid"/> will be true.<br/>
        ///   - <see langword="default"/> when return value is false.<br/>
        /// </param>
        /// <param name="warnOnNotFound">When <c>true</c> log a warning when the event is not found.</param>
        /// <returns>-<c>true</c> when the event reference was found in the FMOD Bank.</returns>
        public static bool TryCreateInstanceIfDefined(string eventPath, out EventInstance eventInstance, bool warnOnNotFound = true)
        {
            try
            {
                eventInstance = RuntimeManager.CreateInstance(eventPath);
                return true;
            }
            catch (EventNotFoundException)
            {
                if (warnOnNotFound)
                {
                    Debug.LogWarning($"Tried to create FMOD event instance \"{eventPath}\" but no such event was found.");
                }
                eventInstance = default;
                return false;
            }
        }

        /// <summary>
        /// Sets every parameter of the event back to its authored default value. ignoreSeekSpeed
        /// true jumps straight to the value instead of gliding there at the parameter's seek speed.
        /// </summary>
        public static void ResetParametersToInitial(this EventInstance eventInstance, bool ignoreSeekSpeed = false)
        {
            var descResult = eventInstance.getDescription(out var description);
            var paramResult = description.getParameterDescriptionCount(out var count);

            // Both results are checked before the loop, so an invalid or released instance logs
            // once and leaves every parameter untouched.
            if (descResult != FMOD.RESULT.OK || paramResult != FMOD.RESULT.OK)
            {
                Debug.LogWarning($"Could not get event description: {descResult}, {paramResult}");
                return;
            }

            for (var i = 0; i < count; i++)
            {
                // The result of this call is not checked, so a failed lookup passes a default
                // description on to setParameterByID.
                description.getParameterDescriptionByIndex(i, out PARAMETER_DESCRIPTION parameterDescription);
                eventInstance.setParameterByID(parameterDescription.id, parameterDescription.defaultvalue, ignoreSeekSpeed);
            }
        }

    }
}
