/*
 * Spawns a prefab a set number of times, each at a uniformly random point inside a randomly chosen
 * box collider. Spawning can run on Awake, and each copy can get a random yaw.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ObraNex.ENA4
{
    public class SpawnInRandomBounds : MonoBehaviour
    {
        [FormerlySerializedAs("SpawnOnAwake")] [SerializeField] private bool spawnOnAwake;
        [FormerlySerializedAs("PrefabToSpawn")] [SerializeField] private GameObject prefabToSpawn;
        [FormerlySerializedAs("TotalSpawns")] [SerializeField] private int totalSpawns = 1;
        [Space, SerializeField] private BoxCollider[] bounds;
        [FormerlySerializedAs("IgnoreY")] [SerializeField] private bool ignoreY;
        [FormerlySerializedAs("RandomRotation")] [SerializeField] private bool randomRotation;

        private bool isWanderingNPC;

        void Awake()
        {
            if (spawnOnAwake) Spawn();
        }

        public void Spawn()
        {
            for (var i = 0; i < totalSpawns; i++)
            {
                // The int Random.Range excludes its maximum, so every index is valid; an empty
                // bounds array still makes bounds[0] throw.
                var boundIndex = Random.Range(0, bounds.Length);
                var go = Instantiate(prefabToSpawn, RandomPosition(bounds[boundIndex]), Quaternion.identity);
                if (randomRotation)
                {
                    // The int overload gives whole degrees from 0 to 359 around the Y axis.
                    var rotationEuler = new Vector3(0, Random.Range(0, 360), 0);
                    go.transform.Rotate(rotationEuler);
                }
            }
        }

        private Vector3 RandomPosition(BoxCollider b)
        {
            // The collider's center isn't used, so the point is taken around its transform origin.
            // TransformPoint then applies that transform's rotation and scale, and ignoreY keeps
            // the origin's local height.
            var halfSize = b.size * 0.5f;
            var offset = new Vector3(Random.Range(-halfSize.x, halfSize.x),
                ignoreY ? 0f : Random.Range(-halfSize.y, halfSize.y),
                Random.Range(-halfSize.z, halfSize.z));
            return b.transform.TransformPoint(offset);
        }
    }
}
