/*
 * Activates the door once ReadyToShowDoor has been called and SetBeingLookedAt last reported
 * false, so the door appears only while unobserved; nothing here hides it again.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public class SmokeMachineDoor : MonoBehaviour
    {
        [SerializeField]
        private GameObject door;

        private bool beingLookedAt;

        private bool ready;

        public void SetBeingLookedAt(bool lookedAt)
        {
            beingLookedAt = lookedAt;
        }

        public void ReadyToShowDoor()
        {
            ready = true;
        }

        private void Update()
        {
            if (ready && !beingLookedAt)
            {
                if (!door.activeSelf)
                {
                    door.SetActive(true);
                }
            }
        }
    }
}
