/*
 * Counts Increment calls and fires onComplete once the count reaches loopsNeeded, while ResetLoops
 * starts the count over.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    public class HGHLoopController : MonoBehaviour
    {
        [SerializeField]
        private int loopsNeeded = 10;
        
        [SerializeField]
        private UnityEvent onComplete;
        
        [SerializeField]
        private GameObject target;
        
        private int loops;
        
        public void Increment()
        {
            // With loopsNeeded = 10, calls one to nine raise loops from 0 to 9 and the tenth fires
            // onComplete; loops then stays at 9, so every later call fires again until ResetLoops.
            if (loops >= loopsNeeded - 1)
            {
                this.onComplete.Invoke();
            }
            else
            {
                loops++;
            }
        }

        public void ResetLoops()
        {
            loops = 0;
        }
    }
}
