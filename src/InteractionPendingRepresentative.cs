/*
 * Base class that subscribes to an interaction-pending evaluator in Awake, pushes the evaluator's
 * current state to the subclass at once, and forwards each later StateChanged event to
 * UpdateState. Without an evaluator the component logs an error and removes itself; OnDestroy
 * unsubscribes.
 */
using NaughtyAttributes;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    [PublicAPI]
    public abstract class InteractionPendingRepresentative : MonoBehaviour
    {
        [SerializeField] [Required] private InteractionPendingEvaluator evaluator = null;
        
        /// <summary>
        /// Nothing in this base class writes it; subclasses may set it.
        /// </summary>
        public bool LastPendingState { get; protected set; }

        protected abstract void UpdateState(bool value);
        
        protected virtual void Awake()
        {
            if (evaluator == null)
            {
                Debug.LogError($"\"{gameObject.name}\"'s Pending Representative does not have a valid " +
                               $"\"evaluator\" set! Please set one in the inspector or remove the representative.");
                Destroy(this);
                return;
            }

            evaluator.StateChanged += EvaluatorOnStateChanged;
            
            UpdateState(evaluator.State);
        }

        protected virtual void OnDestroy()
        {
            if (evaluator != null)
            {
                evaluator.StateChanged -= EvaluatorOnStateChanged;
            }
        }

        private void EvaluatorOnStateChanged(bool value) => UpdateState(value);
    }
}
