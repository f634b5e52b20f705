using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public abstract class OutworldLoopReactor : MonoBehaviour
    {
        /// <summary>
        /// Offset the reaction by this amount and prevent reactions until at least this number of loops have occurred.
        /// </summary>
        [SerializeField, Tooltip("Offset the reaction by this amount and prevent reactions until at least this number of loops have occurred."), Range(-16, 16), NaughtyAttributes.BoxGroup("React Mechanics")]
        private int reactOffset;
        
        /// <summary>
        /// React every X time the player loops.
        /// </summary>
        [SerializeField, Tooltip("React every X time the player loops."), Range(1, 16), NaughtyAttributes.BoxGroup("React Mechanics")]
        private int reactFrequency = 1;
        
        private int lastLoopCount;

        protected abstract void MajorLoopReaction();
        
        public void OnMajorLoop(int totalLoops)
        {
            // Repeated or lower loop totals are ignored, so each total triggers at most once.
            if (totalLoops <= lastLoopCount)
                return;

            lastLoopCount = totalLoops;
            
            if (ShouldTrigger(totalLoops))
            {
                MajorLoopReaction();
            }
        }

        private bool ShouldTrigger(int value)
        {
            // For example, with offset 2 and frequency 3, the reactor fires on loops 5, 8, and 11.
            // Loop 2 is excluded by the check below.
            int remainder = (value - reactOffset)  % reactFrequency;
            
            // A negative offset lets the reactor fire from loop 1, following the same modulo
            // pattern.
            return value > reactOffset && remainder == 0;
        }
    }
}
