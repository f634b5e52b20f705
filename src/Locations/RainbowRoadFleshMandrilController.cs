/*
 * Sets up one of three flesh mandril variants for a road encounter and plays it on two cue calls.
 * Start rolls the dive chance, destroys the objects of the unused variants and hides the one it
 * keeps. OnMandrilNear then either plays the diving timeline or brings in the dodging animator.
 * OnMandrilSeen either sends the dodging one out or shows and plays the passing timeline. A rolled
 * dive overrides the chosen mandrilType.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace ObraNex.ENA4.Locations
{
    public class RainbowRoadFleshMandrilController : MonoBehaviour
    {
        /// <summary>Location of a Flesh Mandril animator component; required for Dodging.</summary>
        [SerializeField, Tooltip("Location of a Flesh Mandril animator component; required for Dodging.")]
        private Animator dodgingMandril;
        
        /// <summary>Location of a Flesh Mandril timeline component; required for Passing.</summary>
        [SerializeField, Tooltip("Location of a Flesh Mandril timeline component; required for Passing.")]
        private PlayableDirector passingMandril;
        
        /// <summary>Location of a Flesh Mandril timeline component; required for Diving.</summary>
        [SerializeField, Tooltip("Location of a Flesh Mandril timeline component; required for Diving.")]
        private PlayableDirector divingMandril;

        private static readonly int DodgeIn = Animator.StringToHash("Dodge_In");
        private static readonly int DodgeOut = Animator.StringToHash("Dodge_Out");
        
        [SerializeField] private MandrilType mandrilType;
        [SerializeField, Tooltip("Include chance that a mandril will hurl itself through the window in front of the player.")] private bool diveChance = false;

        private enum MandrilType
        {
            Dodging,
            Passing
        }

        public void Start()
        {
            // The inspector flag is replaced by the roll result. From here on, diveChance means
            // the dive variant was picked, and the other methods branch on it.
            diveChance = TryDiveChance(diveChance);

            if (diveChance)
            {
                Destroy(dodgingMandril.transform.gameObject);
                Destroy(passingMandril.transform.gameObject);
                return;
            }
            
            if (mandrilType == MandrilType.Passing)
            {
                Destroy(dodgingMandril.transform.gameObject);
                Destroy(divingMandril.transform.gameObject);
                // The kept variant stays hidden until its cue: OnMandrilSeen shows Passing, and
                // OnMandrilNear shows Dodging.
                passingMandril.transform.gameObject.SetActive(false);
            }
            else
            {   
                dodgingMandril.transform.gameObject.SetActive(false);
                Destroy(passingMandril.transform.gameObject);
                Destroy(divingMandril.transform.gameObject);
            }
        }

        public void OnMandrilNear()
        {
            if (diveChance)
            {
                divingMandril.gameObject.SetActive(true);
                divingMandril.Play();
                return;
            }
            
            // A Passing mandril does nothing on this cue; it only appears when seen.
            if (mandrilType == MandrilType.Dodging)
            {
                dodgingMandril.transform.gameObject.SetActive(true);
                dodgingMandril.SetTrigger(DodgeIn);
            }
        }

        public void OnMandrilSeen()
        {
            if (diveChance)
                return;
            
            if (mandrilType == MandrilType.Dodging)
            {
                OnDodgeOut();
            }
            else
            {
                OnTraverse();
            }
        }

        private void OnDodgeOut()
        {
            dodgingMandril.SetTrigger(DodgeOut);
        }

        private void OnTraverse()
        {
            passingMandril.gameObject.SetActive(true);
            passingMandril.Play();
        }

        public bool TryDiveChance(bool isChance)
        {
            if (!isChance)
                return false;

            // Random.Range with ints excludes the upper bound, so it returns 0, 1 or 2. Only 2
            // passes, giving a one-in-three chance when isChance is true.
            if (Random.Range(0, 3) >= 2)
                return true;

            return false;
        }
    }
}
