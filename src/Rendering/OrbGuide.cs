/*
 * Moves an orb along a list of points, easing toward the current node; it advances only when the
 * player is in its trigger and the orb is within 0.5 units of that node.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    public class OrbGuide : MonoBehaviour
    {
        [System.Serializable]
        public class Node
        {
            public Vector3 position;
            [Range(0, 15), Tooltip("The time it takes for the orb to approach this point")] 
            public float entranceTime = 2f;
        }
        
        [SerializeField] private List<Node> nodes = new List<Node>();

        [SerializeField] private bool closedLoop;

        private int currentIndex;
        private Vector3 velocity;

        private Node CurrentNode => nodes[currentIndex];

        int NextNodeIndex => (currentIndex + 1) % nodes.Count;

        void Start()
        {
            transform.position = nodes[0].position;
        }

        void Update()
        {
            // entranceTime is the SmoothDamp smooth time, so larger values give a slower approach.
            transform.position = Vector3.SmoothDamp(transform.position, CurrentNode.position, ref velocity,
                CurrentNode.entranceTime);
        }

        private void OnTriggerStay(Collider other)
        {
            if (other.CompareTag("Player") 
                && Vector3.Distance(transform.position, CurrentNode.position) < 0.5f)
            {
                currentIndex = NextNodeIndex;

                // Wrapping to 0 means the last node was passed; with 3 nodes, index 2 goes to 0,
                // which destroys an open path instead of restarting it.
                if (currentIndex == 0 && !closedLoop)
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
