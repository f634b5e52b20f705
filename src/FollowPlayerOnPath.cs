/*
 * Each frame, moves this object to the path point nearest the player, but only while InRange
 * holds; Start first puts it at the path's start (time 0).
 */
using PathCreation;
using UnityEngine;

namespace ObraNex.ENA4
{
    public class FollowPlayerOnPath : MonoBehaviour
    {
        [SerializeField] private PathCreator pathCreator;
        [Tooltip("Position will only update if Player is within this range. 0 for infinity.")]
        [SerializeField] private float updateRange;
        
        private Vector3 PlayerPosition => PlayerCore.Instance.transform.position;
        private float PathProgress => pathCreator.path.GetClosestTimeOnPath(PlayerPosition);
        private Vector3 ClosestPointOnPath => pathCreator.path.GetPointAtTime(PathProgress);

        /// <summary>
        /// With updateRange 5, a player 6 units from the nearest path point leaves the object where
        /// it last was.
        /// </summary>
        private bool InRange => Vector3.Distance(ClosestPointOnPath, PlayerPosition) < updateRange || updateRange == 0;

        private void Start()
        {
            transform.position = pathCreator.path.GetPointAtTime(0);
        }
        
        private void Update()
        {
            if (InRange)
            {
                transform.position = ClosestPointOnPath;
            }
        }
    }
}
