/*
 * Fires the animator's BEAT trigger on MusicController beats, subscribing only while enabled. The
 * counter is checked before it is incremented, so the first beat fires and then every nth beat
 * after it. For onBeatMultiple = 2 it fires on beats 1, 3, 5.
 */
using UnityEngine;

namespace ObraNex.ENA4.Audio.Components
{
    
    /// <summary>
    /// Triggers an animator when a music controller beat event is registered.
    /// </summary>
    [AddComponentMenu("ENA/ Audio/Beat Animator Trigger")]
    [RequireComponent(typeof(Animator))]
    public class AnimatorBeatTrigger : MonoBehaviour
    {
        private static readonly int AnimBeatTrigger = Animator.StringToHash("BEAT");
        private Animator anim;
        
        [SerializeField, Tooltip("Trigger on every nth beat instead of every beat.")]
        private int onBeatMultiple = 1;
        
        private int beatCount;

        private void OnEnable()
        {
            anim = GetComponent<Animator>();
            MusicController.BeatEvent += BeatTrigger;
        }

        private void OnDisable()
        {
            MusicController.BeatEvent -= BeatTrigger;
        }

        private void BeatTrigger()
        {
            if (beatCount % onBeatMultiple == 0)
            {
                anim.SetTrigger(AnimBeatTrigger);
                // Resetting to 0 just before the increment keeps the counter between 1 and n after
                // each beat.
                beatCount = 0;
            }
            
            beatCount++;
        }
    }
}
