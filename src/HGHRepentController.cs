/*
 * Times how long the player stays inside this trigger and fires onTimeComplete once the total
 * reaches timeToWait. Leaving the trigger clears the timer, so only one unbroken stay counts.
 * After the player has repented, leaving fires onExitRepented and switches the zone off.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    public class HGHRepentController : MonoBehaviour
    {
        [SerializeField]
        private float timeToWait = 123;
        
        [SerializeField]
        private UnityEvent onTimeComplete;

        [SerializeField]
        private UnityEvent onExitRepented;

        bool repented;
        float timeWaited;

        private void OnRepent()
        {
            this.onTimeComplete.Invoke();
        }

        private void OnTriggerStay(Collider other)
        {
            // Once repented, time stops adding up, so onTimeComplete cannot fire twice.
            if (repented)
                return;

            if (!other.CompareTag("Player"))
                return;

            // This runs on the physics step, where Time.deltaTime gives the fixed step length, so
            // the total is in seconds.
            timeWaited += Time.deltaTime;

            repented = timeWaited >= timeToWait;
            if (repented)
            {
                OnRepent();
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player"))
                return;

            // The player leaving resets the wait. After repenting, an exit fires onExitRepented
            // and deactivates this zone.
            timeWaited = 0;
            if (repented)
            {
                onExitRepented.Invoke();
                gameObject.SetActive(false);
            }
        }
    }
}
