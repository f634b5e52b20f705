/*
 * Picks a path for a fish when it spawns. It turns to face the director's current room and uses
 * the turn path when its facing is more than 120 degrees from that room's forward, where the dot
 * product is below -0.5; otherwise it uses the straight path.
 */
using PathCreation;
using PathCreation.Examples;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class PurgeEventWanderingFish : MonoBehaviour
    {
        [SerializeField] private PathCreator straight;
        [SerializeField] private PathCreator turn;
        [SerializeField] private PathFollower follower;

        private PurgeEventDirector director;

        private void Start()
        {
            director = FindAnyObjectByType<PurgeEventDirector>();
            transform.LookAt(director.CurrentRoom.transform.position);

            float direction = Vector3.Dot(director.CurrentRoom.transform.forward, transform.forward);
            follower.pathCreator = direction < -0.5f ? turn : straight;
        }
    }
}
