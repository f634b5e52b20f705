/*
 * Spawns angels that fly short paths near the player while spawning is switched on. Angels and
 * paths sit in two pools. Each time the spawn timer passes the interval, Update starts a
 * SwarmRunner coroutine. The runner takes one angel and one random free path, places the path in
 * front of and above the player, and moves the angel along it for the duration. It then returns
 * both to their pools. OnEnable stops any runners and rebuilds both pools from the serialized
 * arrays.
 */
using System.Collections;
using System.Collections.Generic;
using PathCreation;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class AscensionAngelSwarm:MonoBehaviour
    {
        [SerializeField]
        private Transform[] angels = new Transform[0];

        [SerializeField]
        private PathCreator[] paths = new PathCreator[0];

        [SerializeField]
        private float duration = 6f;

        [SerializeField]
        private float interval = 2.5f;

        private readonly Queue<Transform> readyAngels = new Queue<Transform>();
        private readonly List<PathCreator> readyPaths = new List<PathCreator>();

        private float spawnTimer;
        private bool isSpawning;

        private void OnEnable()
        {
            StopAllCoroutines();
            isSpawning = false;
            
            readyAngels.Clear();
            readyPaths.Clear();
            
            foreach (var angel in angels)
            {
                angel.gameObject.SetActive(false);
                readyAngels.Enqueue(angel);
            }

            foreach (var path in paths)
            {
                readyPaths.Add(path);
            }
        }

        private void Update()
        {
            if (!isSpawning)
                return;

            spawnTimer += Time.deltaTime;

            if (spawnTimer > interval)
            {
                // The modulo keeps the overshoot so spawn spacing does not drift with frame
                // length. For example, an interval of 2.5 and a timer of 2.52 leaves 0.02.
                spawnTimer %= interval;
                StartCoroutine(SwarmRunner());
            }
        }

        private IEnumerator SwarmRunner()
        {
            // With the defaults, runners last 6 s and start every 2.5 s, so up to three run at
            // once. If either pool is empty, the runner ends without spawning.
            if (readyAngels.Count > 0 && readyPaths.Count > 0)
            {
                if (PlayerCore.Instance == null)
                {
                    yield break;
                }
                
                var angel = readyAngels.Dequeue();
                
                var path = readyPaths[Random.Range(0, readyPaths.Count)];
                readyPaths.Remove(path);

                PlayerMover playerMover = PlayerCore.Instance.Mover;
                // The offset uses world forward, not the player's facing. The path lands 2–5 units
                // ahead on Z, up to 3 units further sideways and on Z, and 3–7 units up.
                path.transform.position = playerMover.Position + Vector3.forward * Random.Range(2f, 5f) +
                                          new Vector3(Random.Range(-3f, 3f), Random.Range(3f, 7f), Random.Range(-3f, 3f));
                path.transform.rotation = Quaternion.Euler(0f, Random.Range(-180f, 180f), 0f);
                
                try
                {
                    angel.gameObject.SetActive(true);
                    angel.position = path.path.GetPointAtTime(0f, EndOfPathInstruction.Loop);

                    for (var timer = 0f; timer < duration; timer += Time.deltaTime)
                    {
                        float flatTime = Mathf.Clamp01(timer / duration);

                        // flatTime runs from 0 to 1 over the duration and covers the path once.
                        // The angel is placed directly on the path each frame and faces along it.
                        Vector3 targetPosition = path.path.GetPointAtTime(flatTime, EndOfPathInstruction.Loop);
                        angel.position = targetPosition;
                        Vector3 dir = path.path.GetDirection(flatTime, EndOfPathInstruction.Loop);
                        angel.rotation = Quaternion.LookRotation(dir);

                        yield return null;
                    }
                }
                finally
                {
                    // When the loop ends, the angel and path go back to their pools so they can be
                    // picked again.
                    angel.gameObject.SetActive(false);
                    readyAngels.Enqueue(angel);
                    readyPaths.Add(path);
                }
            }
        }

        public void SetIsSpawning(bool value)
        {
            isSpawning = value;
            // Turning spawning off resets the timer, so the next spawn waits a full interval after
            // spawning is turned back on. Runners already started keep going.
            if (value == false)
            {
                spawnTimer = 0f;
            }
        }
    }
}
