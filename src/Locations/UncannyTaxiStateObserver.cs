/*
 * Reacts to the shared taxi driver flags. On enable it subscribes to StateChanged and evaluates
 * the saved value, and every change is evaluated again until it is disabled. An evaluation is
 * positive only when the state exactly equals one expected combination. It then fires a bool
 * event, its inverse, and then either the expected or the unexpected event. It also offers the
 * same flag setters as UncannyTaxiStateEmitter.
 */
using System.Linq;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Locations
{
    public class UncannyTaxiStateObserver : MonoBehaviour
    {
        [SerializeField, BoxGroup("Parameters"), Tooltip("All the states that are expected for this observer to have a positive reaction")] 
        private UncannyTaxiState.TaxiDriverFlags[] expectedStates = {UncannyTaxiState.TaxiDriverFlags.All};
        [SerializeField, BoxGroup("Parameters"), Tooltip("When true, skip evaluation if the value being evaluated is identical to the last evaluation")] 
        private bool ignoreIdenticalEvaluations = true;
        
        [SerializeField, BoxGroup("Events"), Tooltip("Invoked only when evaluated and the save state is any expected state.")]
        private UnityEvent expectedStateEvent;
        [SerializeField, BoxGroup("Events"), Tooltip("Invoked only when evaluated and the save state is not any of the expected states.")]
        private UnityEvent unexpectedStateEvent;

        [SerializeField, Tooltip("Invoked on evaluation with a value of true if the current state is *any* of the following flag combinations. False if none of the expected states are the current state."), Foldout("Dynamic Events")] 
        private UnityEvent<bool> evaluateEvent;
        [SerializeField, Tooltip("Invoked after \"evaluateEvent\" with the opposite value (false if expected found, true if no expected found)"), Foldout("Dynamic Events")]
        private UnityEvent<bool> evaluateEventInverse;

        /// <summary>
        /// Null until the first evaluation, so that first one always fires events. It is not reset
        /// on disable, so re-enabling with an unchanged result fires nothing while
        /// ignoreIdenticalEvaluations is on.
        /// </summary>
        private bool? lastValue;
        
        private void OnEnable()
        {
            UncannyTaxiState.StateChanged += UncannyTaxiStateOnStateChanged;
            Evaluate();
        }

        private void OnDisable()
        {
            UncannyTaxiState.StateChanged -= UncannyTaxiStateOnStateChanged;
        }

        private void OnValidate()
        {
            // Runs in the editor when serialized values change, and masks each expected state in
            // place through a ref to the array element.
            for (int i = 0; i < expectedStates.Length; i++)
            {
                ref UncannyTaxiState.TaxiDriverFlags flag = ref expectedStates[i];
                flag &= UncannyTaxiState.TaxiDriverFlags.All; // Filter out off invalid flags
            }
        }

        private void UncannyTaxiStateOnStateChanged(UncannyTaxiState.TaxiDriverFlags newValue)
        {
            EvaluateValue(newValue);
        }

        public void Evaluate()
        {
            EvaluateValue(UncannyTaxiState.GetStateFlags());
        }

        private void EvaluateValue(UncannyTaxiState.TaxiDriverFlags value)
        {
            value &= UncannyTaxiState.TaxiDriverFlags.All; // Filter out off invalid flags
            
            // Matching is by equality, not containment: expecting HasHead|BrightSide does not
            // match a state of BrightSide alone. An empty expectedStates array never matches.
            bool satisfiesState = expectedStates.Any(flags => (flags & UncannyTaxiState.TaxiDriverFlags.All) == value);

            if (ignoreIdenticalEvaluations && satisfiesState == lastValue) return;
            lastValue = satisfiesState;
            
            // Both bool events fire before the plain expected or unexpected event.
            evaluateEvent.Invoke(satisfiesState);
            evaluateEventInverse.Invoke(!satisfiesState);
            
            if (satisfiesState)
            {
                expectedStateEvent.Invoke();
            }
            else
            {
                unexpectedStateEvent.Invoke();
            }
        }

        [PublicAPI]
        public void SetStateHasHead(bool value)
        {
            UncannyTaxiState.SetFlagsValue(UncannyTaxiState.TaxiDriverFlags.HasHead, value);
        }
        
        [PublicAPI]
        public void SetStateBrightSide(bool value)
        {
            UncannyTaxiState.SetFlagsValue(UncannyTaxiState.TaxiDriverFlags.BrightSide, value);
        }

        [PublicAPI]
        public void SetStateIsCrushed(bool value)
        {
            UncannyTaxiState.SetFlagsValue(UncannyTaxiState.TaxiDriverFlags.Crushed, value);
        }
    }
}
