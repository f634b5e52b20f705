/*
 * Opens or closes a door by setting the animator's open bool and then firing the matching open or
 * close event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Locations
{
    public class PurgeEventDoor : MonoBehaviour
    {
        [SerializeField] private Animator doorAnimator;
        [SerializeField] private UnityEvent onOpen;
        [SerializeField] private UnityEvent onClose;
        private static readonly int Open = Animator.StringToHash("open");

        public void SetOpen(bool state)
        {
            doorAnimator.SetBool(Open, state);
    
            if(state) onOpen?.Invoke();
            else onClose?.Invoke();
        }
    }
}
