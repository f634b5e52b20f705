/*
 * Feeds the player's progress along the river path into a music parameter every frame. This stops
 * when FadeReveal pins the value to 1 and switches on the Theodora entry parameter. OnTheoTalk
 * sets one more parameter on the same targeted emitter.
 */
using ObraNex.ENA4.Audio.Components;
using PathCreation;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class RainbowRoadTunnelMusicParameters : MonoBehaviour
    {
        [SerializeField] private PathCreator riverPath;
        [SerializeField] private MusicControllerTargeter musicControllerTargeter;
        
        private Vector3 PlayerPos => PlayerCore.Instance.transform.position;
        private const string CurveMusicParam = "Road Progress";
        private const string TheoEntry = "Theodora Entry";
        private const string TheoTalk = "TheoTalk";
        
        private bool completedPath = false;
        private float roadProgress;

        private void Update()
        {
            if (completedPath == false && riverPath != null)
            {
                // Progress is the closest distance along the path divided by the path's length.
                // For example, 50 of 200 units gives 0.25.
                roadProgress = riverPath.path.GetClosestDistanceAlongPath(PlayerPos) / riverPath.path.length;
                musicControllerTargeter.Target.EventEmitter.SetParameter(CurveMusicParam, roadProgress, false);
            }
        }

        public void FadeReveal()
        {
            musicControllerTargeter.Target.EventEmitter.SetParameter(CurveMusicParam, 1f, false);
            musicControllerTargeter.Target.EventEmitter.SetParameter(TheoEntry, 1f, false);
            completedPath = true;
        }

        public void OnTheoTalk()
        {
            musicControllerTargeter.Target.EventEmitter.SetParameter(TheoTalk, 1f, false);
        }
    }

}
