/*
 * Detects particle deaths by tagging each particle with an id in its Custom1 data and comparing
 * the ids present this frame with those from the last frame. For each id that vanished, it asks
 * the target emitter to play after soundDelay seconds, unless the emitter is already playing.
 * Nothing runs while the particle system is not playing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;

namespace ObraNex.ENA4.Audio
{
    
    /// <summary>
    /// Plays a sound when a Particle System particle dies.
    /// </summary>
    [AddComponentMenu("ENA/ Audio/Play Sound on Particle Death")]
    [RequireComponent(typeof(ParticleSystem))]
    public class PlaySoundOnParticleDeath : MonoBehaviour
    {

        [SerializeField, Tooltip("The sound to activate when a particle dies.")]
        private StudioEventEmitter targetSound;
        [SerializeField, Tooltip("Delay in seconds before playing the sound.")]
        private float soundDelay;

        private List<float> _currentParticlesIds = new();
        private ParticleSystem _particleSystem;
        private ParticleSystem.Particle[] _particles;
        private int _uniqueID;

        private void Start()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            _particles = new ParticleSystem.Particle[_particleSystem.main.maxParticles];
        }
        
        private void LateUpdate()
        {
            if (!_particleSystem.isPlaying)
            {
                return;
            }
            
            UpdateLifeEvents();
        }

        /// <summary>
        /// Updates the particles current lives and unique id to them.
        /// </summary>
        private void UpdateLifeEvents()
        {
            var vectorData = new List<Vector4>();
            
            // Particles whose Custom1 x is still 0 count as untagged, so assigned ids start at 1.
            _particleSystem.GetCustomParticleData(vectorData, ParticleSystemCustomData.Custom1);
            
            for (var i = 0; i < vectorData.Count; i++)
            {
                if (vectorData[i].x == 0) // if the vector doesn't have an unique id, assign one
                {
                    vectorData[i] = new Vector4(++_uniqueID, 0f, 0f, 0f);

                    _currentParticlesIds.Add(vectorData[i].x);

                    // The counter wraps once it passes maxParticles. With maxParticles = 3, ids
                    // run 1, 2, 3, 4 and then start again at 1.
                    if (_uniqueID > _particleSystem.main.maxParticles)
                    {
                        _uniqueID = 0;
                    }
                }
            }

            var newParticlesIds = vectorData.Select(d => d.x).ToList();

            // Except works on distinct values, so this counts last-frame ids missing now. For
            // example, last frame 1, 2, 3 and now 2, 3, 4 gives one death.
            var count = _currentParticlesIds.Except(newParticlesIds).Count();
            for (var i = 0; i < count; i++)
            {
                PlaySound();
            }

            _currentParticlesIds = newParticlesIds;

            // Writing the data back stores the new ids on the particles, so the next frame sees
            // them as tagged.
            _particleSystem.SetCustomParticleData(vectorData, ParticleSystemCustomData.Custom1);
        }

        private void PlaySound()
        {
            // The check runs before the delay, so deaths closer together than soundDelay each
            // queue their own Play call.
            if (!targetSound.IsPlaying())
            {
                StartCoroutine(TriggerSound());
            }
        }

        private IEnumerator TriggerSound()
        {
            // WaitForSeconds uses scaled time, so the delay stretches with Time.timeScale and does
            // not finish while the time scale is 0.
            yield return new WaitForSeconds(soundDelay);
            targetSound.Play();
        }
    }
}
