/*
 * While the player is inside this trigger, tracks how far along the northside path they are and
 * uses it to drive the dustbowl fog target and the music's Ticking Clock parameter. Entering and
 * leaving the trigger activate and deactivate the dustbowl; separate hooks set the Crane Game
 * parameter.
 */
using FMODUnity;
using ObraNex.ENA4.Audio.Components;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class NorthsideController_USBright : MonoBehaviour
    {
        [SerializeField]
        private MusicControllerTargeter musicControllerTargeter;
        
        [SerializeField]
        private PathCreation.PathCreator northsidePath;

        [SerializeField]
        private DustbowlController dustbowl;
        
        [SerializeField]
        private float triggerTimeOnPath = 0.15f; //The point at which the Dustbowl Fog effect starts affecting the screen

        private float lastPathProgress;
        private bool inRange;
        
        private StudioEventEmitter MusicEvent => musicControllerTargeter.Target.EventEmitter;
        
        private Vector3 PlayerPosition => PlayerCore.Instance.transform.position;

        private float PathProgress => northsidePath.path.GetClosestTimeOnPath(PlayerPosition);

        private float PathDistance => Vector3.Distance(PlayerPosition, northsidePath.path.GetPointAtTime(PathProgress));

        private void Update()
        {
            if (!inRange)
            {
                return;
            }

            // Progress only updates when the player is within 3 units of the nearest path point,
            // so straying off the path keeps the last on-path value.
            if(PathDistance < 3f)
            {
                lastPathProgress = PathProgress;
            }

            // This overwrites targetAlpha every frame while the player is in range, so a value set
            // through EnableDustbowl lasts only until the next Update here.
            dustbowl.targetAlpha = lastPathProgress > triggerTimeOnPath ? 1f : 0f;
            
            if (MusicEvent.IsPlaying())
            {
                MusicEvent.SetParameter("Ticking Clock", lastPathProgress);
            }
        }

        public void OnCraneGameOpen()
        {
            MusicEvent.SetParameter("Crane Game", 1);
        }

        public void OnCraneGameClose()
        {
            MusicEvent.SetParameter("Crane Game", 0);
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if(!other.CompareTag("Player"))
            {
                return;
            }

            inRange = true;
            dustbowl.Activate();
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            inRange = false;
            // lastPathProgress is not cleared here, so re-entering resumes from the previous value
            // until the player is back near the path.
            dustbowl.Deactivate();

            if(MusicEvent.IsPlaying())
            {
                MusicEvent.SetParameter("Ticking Clock", 0);
            }
        }

        public void EnableDustbowl(bool state)
        {
            dustbowl.targetAlpha = state ? 1f : 0f;
        }
    }
}
