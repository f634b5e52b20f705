/*
 * Component that plays one of its configured letterbox requests for a set duration. It uses itself
 * as the request key, so clearing removes only its own requests. Starting a new fit first clears
 * the current one, the countdown in Update clears it when time runs out, and destruction also
 * clears it.
 */
using System;
using JetBrains.Annotations;
using LMirman.VespaIO;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [AddComponentMenu("ENA/ Emitters/Letterbox Emitter")]
    [PublicAPI]
    public class LetterboxFilterEmitter : MonoBehaviour
    {
        /// <summary>
        /// One configured fit and how many seconds it stays before being cleared.
        /// </summary>
        [Serializable]
        private class LetterboxInstance
        {
            public LetterboxFilter.SerializedFitParameters FitParameters => fitParameters;
            public float Duration => duration;
            
            [SerializeField]
            private LetterboxFilter.SerializedFitParameters fitParameters = new LetterboxFilter.SerializedFitParameters();

            [SerializeField, Min(0)] private float duration = 5f;
        }
        
        [SerializeField]
        private LetterboxInstance[] letterboxInstances;

        private bool isActive;
        private float timer;

        private void Update()
        {
            if (isActive == false)
                return;

            // The countdown uses scaled time, so it pauses while timeScale is 0. A duration of 0
            // clears the fit on the next Update.
            timer -= Time.deltaTime;

            if (timer <= 0f)
            {
                ClearFit();
            }
        }

        private void OnDestroy()
        {
            ClearFit();
        }

        public void SetFit(int index)
        {
            if (index < 0 || index >= letterboxInstances.Length)
            {
                Debug.LogError("Index out of range for Letterbox Filter emitter.", this);
                return;
            }

            PlayFit(letterboxInstances[index]);
        }

        private void PlayFit(LetterboxInstance instance)
        {
            if (instance == null) return;
            // Clearing first keeps at most one request from this emitter in the filter's list.
            ClearFit();
            
            LetterboxFilter.SetFit(instance.FitParameters.CreateParameters(this));

            isActive = true;
            timer = instance.Duration;
        }
        
        public void ClearFit()
        {
            LetterboxFilter.ClearFit(this);
            isActive = false;
            // MaxValue keeps the timer from expiring again until PlayFit sets a duration.
            timer = float.MaxValue;
        }
    }
}
