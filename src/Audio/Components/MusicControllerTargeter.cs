/*
 * Points every StudioParameterTrigger on this object at the event emitter of a MusicController,
 * which it finds by key in the static MusicController.Lookup. When a controller is assigned, the
 * key is copied from it in both OnValidate and Awake. Otherwise the typed keyTarget is used. Awake
 * subscribes to MusicController.LookupUpdated and also searches once right away, so the search
 * repeats each time that event fires. OnDestroy removes the subscription.
 */
using System;
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace ObraNex.ENA4.Audio.Components
{
    [AddComponentMenu("ENA/ Audio/Music Controller Targeter")]
    public class MusicControllerTargeter : MonoBehaviour
    {
        [SerializeField]
        [FormerlySerializedAs("_musicController")]
        private MusicController musicController;

        [SerializeField]
        [DisableIf(nameof(HasTargetController))]
        private string keyTarget;

        private StudioParameterTrigger[] triggers = Array.Empty<StudioParameterTrigger>();
        public MusicController Target { get; private set; }

        private bool HasTargetController => musicController != null;

        private void Awake()
        {
            if (HasTargetController)
            {
                keyTarget = musicController.Key;
            }

            // Triggers are gathered before the first FindTarget because SetEmitterRef walks this
            // array; a trigger added after Awake is not included.
            triggers = GetComponents<StudioParameterTrigger>();

            MusicController.LookupUpdated += FindTarget;
            FindTarget();
        }

        private void OnDestroy()
        {
            MusicController.LookupUpdated -= FindTarget;
        }

        private void OnValidate()
        {
            if (HasTargetController)
            {
                keyTarget = musicController.Key;
            }
        }

        private void FindTarget()
        {
            // When the key is missing, Target and the emitters keep whatever they held before.
            if (MusicController.Lookup.TryGetValue(keyTarget, out var controller))
            {
                SetEmitterRef(controller);
            }
        }

        private void SetEmitterRef(MusicController target)
        {
            Target = target;
            foreach (var trigger in triggers)
            {
                foreach (var emitter in trigger.Emitters)
                {
                    emitter.Target = target.EventEmitter;
                }
            }
        }
    }
}
