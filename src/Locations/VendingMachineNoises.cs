/*
 * Plays one of five fixed FMOD voice events at the vending machine's position. There is one public
 * method per mood, so each can be wired to scene events.
 */
using ObraNex.ENA4.Audio;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class VendingMachineNoises : MonoBehaviour
    {
        [SerializeField, Required] private Transform vendingMachineTransform;

        /// <summary>
        /// These paths are private and not serialized, so they can be changed only in code, not in
        /// the Inspector.
        /// </summary>
        private string idleRef = "event:/NPCs/Voicelines/VL_VendingMachine_SFX_00_Idle";
        private string panicRef = "event:/NPCs/Voicelines/VL_VendingMachine_SFX_01_Panic";
        private string thoughtfulRef = "event:/NPCs/Voicelines/VL_VendingMachine_SFX_02_Thoughtful";
        private string retortRef = "event:/NPCs/Voicelines/VL_VendingMachine_SFX_03_Retort";
        private string cheeryRef = "event:/NPCs/Voicelines/VL_VendingMachine_SFX_04_Cheery";

        public void Idle()
        {
            // The position is read at call time, so the sound plays wherever the machine is now.
            AudioEvent.PlayOneShotIfDefined(idleRef, vendingMachineTransform.position);
        }
        
        public void Panic()
        {
            AudioEvent.PlayOneShotIfDefined(panicRef, vendingMachineTransform.position);
        }

        public void Thoughtful()
        {
            AudioEvent.PlayOneShotIfDefined(thoughtfulRef, vendingMachineTransform.position);
        }
        
        public void Retort()
        {
            AudioEvent.PlayOneShotIfDefined(retortRef, vendingMachineTransform.position);
        }
        
        public void Cheery()
        {
            AudioEvent.PlayOneShotIfDefined(cheeryRef, vendingMachineTransform.position);
        }
    }
}
