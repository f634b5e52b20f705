/*
 * At Start, shows either the locked or the unlocked door set, chosen by a serialized door type.
 */
using System;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class ShojiControllerPurgeOFF : MonoBehaviour
    {
        [SerializeField]
        private DoorType doorType;

        [SerializeField]
        private GameObject doorBase;

        [SerializeField]
        private GameObject doors_Unlocked;

        [SerializeField]
        private GameObject doors_Locked;

        // Start is called before the first frame update
        void Start()
        {
            // Unlocked is 0 and Locked is 1, so the bool picks exactly one of the two objects to
            // be active.
            doors_Unlocked.SetActive(!Convert.ToBoolean((int)doorType));
            doors_Locked.SetActive(Convert.ToBoolean((int)doorType));
        }

        private enum DoorType
        {
            Unlocked,
            Locked
        }
    }
}
