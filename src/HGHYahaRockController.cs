/*
 * Drives a physics rock that hops by itself and that the player can push toward a goal. Start
 * records the spawn point and starts an endless hop coroutine. Update finishes the puzzle when the
 * rock nears the goal and sends it back to spawn if it falls. Contact from a player who is not
 * above the rock kicks it away from them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
    public class HGHYahaRockController : MonoBehaviour
    {
        [SerializeField]
        private float kickForce = 10;
        
        [SerializeField]
        private Transform goal;

        [SerializeField]
        private UnityEvent onComplete;
        
        private Vector3 startingPosition;
        private Rigidbody rigidbodyComponent;
        
        private void Start()
        {
            startingPosition = transform.position;
            rigidbodyComponent = GetComponent<Rigidbody>();
            // The coroutine runs until the object is deactivated, which also stops it.
            StartCoroutine(Pop());
        }

        private void Update()
        {
            // A sleeping body is not moving, so neither the goal check nor the fall check can
            // change.
            if (rigidbodyComponent.IsSleeping())
            {
                return;
            }
            
            // The 0.75 threshold is wider than the 0.5 gizmo sphere drawn at the goal.
            if (Vector3.Distance(transform.position, goal.position) < 0.75f)
            {
                onComplete.Invoke();
                // Deactivating ends both Update and the hop coroutine, so onComplete fires only
                // once.
                gameObject.SetActive(false);
            }

            if (transform.position.y < -3)
            {
                // The velocity is cleared so the rock does not keep its falling speed after it is
                // moved back.
                rigidbodyComponent.velocity = Vector3.zero;
                transform.position = startingPosition;
            }
        }

        private IEnumerator Pop()
        {
            while (true)
            {
                // The blast point sits 0.1 below the rock and is shifted 0 to 0.3 on x and z, so
                // each hop goes up with a random sideways tilt.
                Vector3 originOffset = new Vector3(
                    Random.Range(0.0f, 0.3f),
                    0.1f,
                    Random.Range(0.0f, 0.3f)
                );

                var origin = rigidbodyComponent.gameObject.transform.position - originOffset;
                rigidbodyComponent.AddExplosionForce(Random.Range(200f, 400f), origin, 0.3f, 1);
                // Hops come every 5 to 10 seconds, with a new random force of 200 to 400 each
                // time.
                yield return new WaitForSeconds(Random.Range(5f, 10f));
            }
        }

        private void OnCollisionStay(Collision other)
        {
            if (!MathExtensions.TryGetPlayer(other, out var player))
            {
                return;
            }

            var playerPos = player.Mover.Position;

            // The kick applies only when the player is level with or below the rock's pivot.
            if (playerPos.y <= transform.position.y)
            {
                // With kickForce 10 and random rolls of 2.0 and 0.5, force = 10 * 0.3 * 2.0 * 0.5
                // = 3, so the impulse varies from 0 up to 7.5.
                var force = kickForce * 0.3f * Random.Range(0, 2.5f);
                force *= Random.Range(0, 1.0f);
                // The impulse goes at the rock's bounds point nearest the player, dropped by 0.05,
                // and points from there toward the rock's centre, away from the player.
                playerPos = rigidbodyComponent.ClosestPointOnBounds(playerPos) - new Vector3(0, 0.05f, 0);

                rigidbodyComponent.AddForceAtPosition(
                    (transform.position - playerPos).normalized * force,
                    playerPos,
                    ForceMode.Impulse
                );
            }
        }

        private void OnDrawGizmos()
        {
            if (goal == null)
            {
                return;
            }
            
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(goal.position, 0.5f);
        }
    }
}
