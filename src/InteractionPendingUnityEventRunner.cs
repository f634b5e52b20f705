/*
 * Turns evaluator state updates into UnityEvents assigned in the inspector. onStateUpdated
 * receives the bool first, then onPending or onNotPending fires.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    [AddComponentMenu("ENA/ Interaction Pending/Unity Event Representative")]
    public class InteractionPendingUnityEventRunner : InteractionPendingRepresentative
    {
        [SerializeField, Tooltip("Invoked with the current pending state of the representative")] 
        private UnityEvent<bool> onStateUpdated = null;
        
        [SerializeField, Tooltip("Invoked when entering the pending state.")] 
        private UnityEvent onPending = null;
        
        [SerializeField, Tooltip("Invoked on start and when entering the not pending state")]
        private UnityEvent onNotPending = null;
        
        [SerializeField, Tooltip("When true will only invoke unity events when the state has changed since last " +
                                 "checked. Recommended to keep true.")]
        private bool onlyInvokeOnChange = true;

        /// <summary>
        /// Default marks that no update has arrived yet.
        /// </summary>
        private State state = State.Default;
        
        private void Start()
        {
            // Invokes the not-pending events only while the state is still Default, so an update
            // already received in Awake is not followed by a contradicting call.
            if (state != State.Default) return;
            onStateUpdated.Invoke(false);
            onNotPending.Invoke();
            state = State.NotPending;
        }

        protected override void UpdateState(bool value)
        {
            State lastState = value ? State.Pending : State.NotPending;

            // With onlyInvokeOnChange set, repeating the current state is ignored; two true
            // updates in a row fire onPending once.
            if (lastState == state && onlyInvokeOnChange)
            {
                return;
            }
            
            state = lastState;
            onStateUpdated.Invoke(value);
            if (value)
            {
                onPending.Invoke();
            }
            else
            {
                onNotPending.Invoke();
            }
        }
        
        private enum State { Default = -1, NotPending = 0, Pending = 1 }
    }
}
