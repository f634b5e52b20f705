/*
 * Switches music parameters and a set of objects as the player moves between the ship, the gift
 * shop and outside. Entering the ship sets Inside Ship to 1; entering the gift shop leaves all
 * three parameters at 0; leaving turns Wilderness and Roundabout back to 1. Both entries hide the
 * objects in toBeDisabled and leaving shows them again.
 */
using System.Collections.Generic;
using ObraNex.ENA4.Audio.Components;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class SouthsideController_USBright : MonoBehaviour
    {
        [SerializeField]
        private MusicControllerTargeter musicController;

        [SerializeField]
        private List<GameObject> toBeDisabled;
        
        public void EnteringShip()
        {
            ToggleObjects(false);
            musicController.Target.EventEmitter.SetParameter("Inside Ship", 1);
            
            musicController.Target.EventEmitter.SetParameter("Wilderness", 0);
            musicController.Target.EventEmitter.SetParameter("Roundabout", 0);
        }

        public void EnteringGiftShop()
        {
            ToggleObjects(false);
            musicController.Target.EventEmitter.SetParameter("Inside Ship", 0);
            
            musicController.Target.EventEmitter.SetParameter("Wilderness", 0);
            musicController.Target.EventEmitter.SetParameter("Roundabout", 0);
        }

        public void LeavingShip()
        {
            ToggleObjects(true);
            musicController.Target.EventEmitter.SetParameter("Inside Ship", 0);
            
            musicController.Target.EventEmitter.SetParameter("Wilderness", 1);
            musicController.Target.EventEmitter.SetParameter("Roundabout", 1);
        }

        /// <summary>
        /// Public so the object list can also be toggled without changing any music parameter.
        /// </summary>
        public void ToggleObjects(bool state)
        {
            foreach(var obj in toBeDisabled)
            {
                obj.SetActive(state);
            }
        }
    }
}
