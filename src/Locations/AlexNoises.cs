/*
 * Plays a fixed audio event as a one-shot sound at the position of alexTransform. There is one
 * public method for each sound: paper pick, paper put and footstep.
 */
using ObraNex.ENA4.Audio;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class AlexNoises : MonoBehaviour
    {
        [SerializeField, Required]
        private Transform alexTransform;

        /// <summary>
        /// These event paths are private and not serialized, so they are set here, not in the
        /// inspector.
        /// </summary>
        private string pickRef = "event:/SFX/USBright/Alex_PaperPick";
        private string putRef = "event:/SFX/USBright/Alex_PaperPut";
        private string footRef = "event:/SFX/USBright/FS_Alex";

        public void PaperPick()
        {
            AudioEvent.PlayOneShotIfDefined(pickRef, alexTransform.position);
        }
        public void PaperPut()
        {
            AudioEvent.PlayOneShotIfDefined(putRef, alexTransform.position);
        }
        public void Footstep()
        {
            AudioEvent.PlayOneShotIfDefined(footRef, alexTransform.position);
        }
    }
}
