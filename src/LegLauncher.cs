/*
 * Launcher that plays its effects together: it sets the Launch animator trigger, starts the
 * particle system and plays the FMOD event emitter.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public class LegLauncher : LaunchRelocatorLauncher
    {
        [SerializeField] private Animator animator;
        [SerializeField] private ParticleSystem particles;
        [SerializeField] private FMODUnity.StudioEventEmitter emitter;
        
        private static readonly int LaunchAnimID = Animator.StringToHash("Launch");
        public override void TriggerLaunch()
        {
            animator.SetTrigger(LaunchAnimID);
            particles.Play();
            emitter.Play();
        }
    }
}
