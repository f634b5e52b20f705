/*
 * Invokes a UnityEvent on every Nth MusicController beat while enabled. The counter is incremented
 * before the check, so the first invocation comes on beat N, not beat 1. For N = 3 it fires on
 * beats 3, 6, 9, and the counter is reset to 0 each time.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Audio.Components
{
    /// <summary>
    /// Triggers a unity event on beat intervals.
    /// </summary>
    [AddComponentMenu("ENA/ Audio/Beat Unity Event Trigger")]
    public class GenericBeatTrigger : MonoBehaviour
    {
        private int currentBeat;

        [SerializeField, Tooltip("Triggers on every Nth beat from start. 1 for every beat.")]
        private int everyNthBeat = 1;
        
        [SerializeField]
        private UnityEvent onBeat;

        private void OnEnable()
        {
            MusicController.BeatEvent += BeatTrigger;
        }

        private void OnDisable()
        {
            MusicController.BeatEvent -= BeatTrigger;
        }

        private void BeatTrigger()
        {
            currentBeat++;
            
            if (currentBeat % everyNthBeat == 0)
            {
                onBeat.Invoke();
                currentBeat = 0;
            }
        }
    }
}
