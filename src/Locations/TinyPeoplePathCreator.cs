/*
 * At Awake, spawns copies of the prefab as path followers spread along this object's path. One is
 * placed every separationDistance in path time, from 0 up to 1, each with a small random offset
 * and the shared speed and rotation offset. OnDisable parks and hides them.
 */
using System.Collections.Generic;
using System.Linq;
using PathCreation;
using PathCreation.Examples;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    [RequireComponent(typeof(PathCreator))]
    public class TinyPeoplePathCreator:MonoBehaviour
    {
        [SerializeField] private GameObject tinyPeoplePrefab;
        [SerializeField, Tooltip("Range in T-Value along Bezier Curve."), Range(0f, 1f)] private float separationDistance = 0.1f;
        [SerializeField] private Vector3 rotationOffset;
        [SerializeField] private float pathSpeed = 3f;
        
        private readonly List<GameObject> tinyPeople = new List<GameObject>();

        private void Awake()
        {
            var pointOnPath = 0f;
            while (pointOnPath < 1)
            {
                var tinyHuman = Instantiate(tinyPeoplePrefab);
                var component = tinyHuman.GetComponent<PathFollower>();
                component.pathCreator = GetComponent<PathCreator>();
                
                // The jitter is up to separationDistance/2.5 either way, for example ±0.04 for
                // 0.1. Neighbours therefore stay apart, and the first one can start slightly below
                // 0.
                component.startingTValue = pointOnPath + Random.Range(-separationDistance/2.5f, separationDistance/2.5f);
                component.rotationOffset = rotationOffset;
                component.speed = pathSpeed;
                
                tinyPeople.Add(tinyHuman);

                pointOnPath += separationDistance;
            }
        }

        private void OnDisable()
        {
            // The null filter skips instances that have already been destroyed; the rest are moved
            // to y −300 and deactivated.
            var validTinyPeople = tinyPeople.Where(person => person != null);
            foreach (var tinyHuman in validTinyPeople)
            {
                tinyHuman.transform.position = new Vector3(0, -300f,0);
                tinyHuman.SetActive(false);
            }
        }
    }
}
