/*
 * Every time seconds from Start, rolls to launch one reused npc object from this transform's
 * position, reactivating it and giving it a randomly spread impulse.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public class FloatingBuildingNPCSpawner : MonoBehaviour
    {
        private Rigidbody rb;

        [SerializeField] private GameObject npc;

        [Space, SerializeField] private int chance;
        
        [SerializeField] private float time; // period of attempting to spawn

        [Space, SerializeField] private float velocity; // cannon

        [SerializeField] private float spread; // shotgun

        void Start()
        {
            rb = npc.GetComponent<Rigidbody>();
            InvokeRepeating(nameof(TryFireNPC), 0, time);
        }

        void TryFireNPC()
        {
            // Random.Range with int bounds excludes the maximum, so chance 4 picks from 0..3 and
            // fires on one roll in four.
            if(Random.Range(0, chance) == 0)
            {
                npc.SetActive(true);
                // Clearing velocity first stops the previous launch's motion from adding to the
                // new impulse.
                rb.velocity = Vector3.zero;
                Vector3 dir = new Vector3(Random.Range(-spread, spread), Random.Range(-spread, spread), 1 * velocity);

                npc.transform.position = transform.position;
                npc.transform.rotation = Quaternion.LookRotation(dir);

                Vector3 forward = transform.TransformVector(dir);

                rb.AddForce(forward, ForceMode.Impulse);
            }
        }
    }
}
