/*
 * Lays alternating left and right footprint prefabs along a PathCreation path. Whenever the base
 * path tool reports a change, PathUpdated calls Generate, which clears earlier prints with
 * DestroyObjects, then steps along the path and raycasts down so each print sits on the ground,
 * facing along it. Prints are parented to this transform and tracked in objects.
 */
using System.Collections.Generic;
using PathCreation;
using PathCreation.Examples;
using UnityEngine;
using UnityEngine.Serialization;

namespace ObraNex.ENA4
{
    public class FootprintGenerator : PathSceneTool
    {
        [FormerlySerializedAs("prefab_L")]
        [SerializeField] private GameObject prefabLeft;
        [FormerlySerializedAs("prefab_R")]
        [SerializeField] private GameObject prefabRight;
        
        [Range(0.1f, 5f)]
        [SerializeField] private float spacing = 3;
        [SerializeField] private float scale = 1f;
        [SerializeField] private Vector3 posOffset = Vector3.zero;
        [SerializeField] private Vector3 randomRotation = Vector3.zero;
        [SerializeField] private float rayHeight = 5;

        [Range(0, 1)]
        public float tLimit = 1;
        
        private readonly List<GameObject> objects = new List<GameObject>();
        private Vector3 RandomRotation => new Vector3(Random.Range(-randomRotation.x, randomRotation.x), Random.Range(-randomRotation.y, randomRotation.y), Random.Range(-randomRotation.z, randomRotation.z));

        private void Generate()
        {
            if(prefabRight == null || prefabLeft == null)
            {
                return;
            }

            if (pathCreator != null)
            {
                DestroyObjects();

                VertexPath path = pathCreator.path;

                float dst = 0;
                int i = 0;

                // Walks by spacing until the path end or the tLimit fraction; with length 30,
                // spacing 3 and tLimit 0.5 it samples 0, 3, 6, 9 and 12, because 15/30 is not
                // below 0.5. Spacing must be positive for the loop to end.
                while(dst < path.length && dst / path.length < tLimit)
                {
                    Vector3 point = path.GetPointAtDistance(dst, EndOfPathInstruction.Loop);
                    // A second point 0.2 further on gives the walking direction; Loop wraps it to
                    // the start near the path end.
                    Vector3 nextPoint = path.GetPointAtDistance(dst + 0.2f, EndOfPathInstruction.Loop);

                    Ray ray = new Ray(point + Vector3.up * rayHeight, Vector3.down);
                    Ray nextRay = new Ray(nextPoint + Vector3.up * rayHeight, Vector3.down);

                    // Both downward rays must hit, or the sample is skipped and i does not
                    // advance, so left/right alternation carries across gaps.
                    if(Physics.Raycast(ray, out RaycastHit hitInfo) && Physics.Raycast(nextRay, out RaycastHit hitInfo2))
                    {
                        // The forward axis runs from the further hit back to the current one, with
                        // the ground normal as up.
                        Quaternion lookDir = Quaternion.LookRotation(hitInfo.point - hitInfo2.point, hitInfo.normal);

                        //alternate footprints
                        GameObject prefab = prefabLeft;
                        // Even counts, including the first print, use the right prefab.
                        if(i % 2 == 0)
                        {
                            prefab = prefabRight;
                        }

                        GameObject go = Instantiate(prefab, hitInfo.point + posOffset, Quaternion.Euler(RandomRotation) * lookDir, transform);
                        go.transform.localScale *= scale;
                        objects.Add(go);

                        i++;
                    }

                    dst += spacing;
                }
            }
        }

        private void DestroyObjects()
        {
            foreach(GameObject obj in objects)
            {
                DestroyImmediate(obj);
            }
            objects.Clear();

            // Also removes every remaining child, counting down because each DestroyImmediate
            // shortens the child list.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }
        }

        protected override void PathUpdated()
        {
            if(pathCreator != null)
            {
                Generate();
            }
        }
    }
}
