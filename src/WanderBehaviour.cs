/*
 * Moves an object in straight random walks on the XZ plane from a coroutine started in OnEnable.
 * Each round rerolls a direction until a raycast along it finds nothing within the walk distance,
 * waits a random pause, then moves for walkDuration seconds while optionally turning and setting
 * the Walking animator flag. StopAndFacePlayer stops that loop and turns toward the player
 * instead; the loop restarts only on the next OnEnable.
 */
using System.Collections;
using UnityEngine;

namespace ObraNex.ENA4
{
    public class WanderBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Vector2 walkFrequency;

        [SerializeField]
        private float walkSpeed;

        [SerializeField]
        private float walkDuration;

        [SerializeField]
        private bool doesRotate = true;

        [SerializeField]
        private bool isAnimated;

        private static readonly int Walking = Animator.StringToHash("Walking");

        private float turnSmoothVelocity;

        private Vector3 direction;

        private Animator animator;

        private void Awake()
        {
            if (isAnimated)
            {
                // animator is fetched only when isAnimated is set, and every animator call below
                // is guarded by the same flag.
                animator = GetComponent<Animator>();
            }
        }

        private void OnEnable()
        {
            StartCoroutine(Wander());
        }

        private bool GroundCheck()
        {
            if (isAnimated)
            {
                animator.SetBool(Walking, false);
            }

            // Picks a fresh direction on each call, so WaitWhile rerolls one per frame until this
            // returns false.
            direction = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized;
            float distance = walkSpeed * walkDuration;
            // Casts from 0.5 above the pivot over the full walk distance; for example, walkSpeed 2
            // and walkDuration 3 check 6 units, and any hit rejects the direction.
            return Physics.Raycast(transform.position + new Vector3(0, .5f, 0), direction, distance);
        }

        public void RotateTowards(Vector3 direction)
        {
            // Yaw is measured from +Z, so direction (1, 0, 0) gives 90 degrees.
            float newAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            // The smoothing time scales with walkSpeed, for example 0.4 for a walkSpeed of 2.
            float angle = MathExtensions.SmoothDampAngle(transform.eulerAngles.y,
                newAngle,
                ref turnSmoothVelocity,
                walkSpeed * 0.2f);

            transform.rotation = Quaternion.Euler(0, angle, 0);
        }

        public IEnumerator FacePlayer()
        {
            if (!doesRotate || PlayerCore.Instance == null)
            {
                yield break;
            }

            // The direction is taken once, so a player who moves afterwards is not followed.
            Vector3 rotateDirection = PlayerCore.Instance.transform.position - transform.position;
            float currTime = walkDuration;

            while (currTime > 0)
            {
                RotateTowards(rotateDirection);
                currTime -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }

        public IEnumerator Wander()
        {
            while (gameObject.activeInHierarchy)
            {
                yield return new WaitWhile(GroundCheck);
                yield return new WaitForSeconds(Random.Range(walkFrequency.x, walkFrequency.y));

                if (isAnimated)
                {
                    animator.SetBool(Walking, true);
                }

                float currTime = walkDuration;

                while (currTime > 0)
                {
                    transform.position += direction * walkSpeed * Time.deltaTime;

                    if (doesRotate)
                    {
                        RotateTowards(direction);
                    }

                    currTime -= Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }

                if (isAnimated)
                {
                    animator.SetBool(Walking, false);
                }
            }
        }

        public void StopAndFacePlayer()
        {
            if (isAnimated)
            {
                animator.SetBool(Walking, false);
            }

            StopAllCoroutines();
            StartCoroutine(FacePlayer());
        }
    }
}
