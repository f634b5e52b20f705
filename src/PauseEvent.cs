/*
 * Relays TimeManager's pause changes to inspector events, invoking OnPause when paused and
 * OnUnpause otherwise.
 */
using LMirman.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    public class PauseEvent : MonoBehaviour
    {
        [SerializeField] private UnityEvent OnPause;
        [SerializeField] private UnityEvent OnUnpause;

        private void OnPauseChanged(bool paused)
        {
            if (paused)
            {
                OnPause.Invoke();
            }
            else
            {
                OnUnpause.Invoke();
            }
        }

        private void OnEnable()
        {
            // Subscribing in OnEnable and unsubscribing in OnDisable means only enabled components
            // react, and destroyed ones leave no handler behind.
            TimeManager.OnPauseChanged += OnPauseChanged;
        }

        private void OnDisable()
        {
            TimeManager.OnPauseChanged -= OnPauseChanged;
        }
    }
}
