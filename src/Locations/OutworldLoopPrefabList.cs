/*
 * Hides its targets on Awake. On each qualifying major loop it re-rolls every target
 * independently, so each is active with the set probability.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class OutworldLoopPrefabList : OutworldLoopReactor
    {
        [SerializeField, BoxGroup("List Mechanics"), Tooltip("Game objects to set inactive at the start of scene and then randomly set active/inactive every reaction.")]
        private GameObject[] targets;

        [SerializeField, BoxGroup("List Mechanics"), Tooltip("The probability to set a target as active instead of inactive."), Range(0, 1f)]
        private float enableProbability = .5f;

        private void Awake()
        {
            foreach (GameObject target in targets)
            {
                target.SetActive(false);
            }
        }

        
        protected override void MajorLoopReaction()
        {
            foreach (GameObject target in targets)
            {
                // With the default 0.5 each target is on about half the time; at 1 every roll
                // passes.
                target.SetActive(UnityEngine.Random.Range(0f, 1f) <= enableProbability);
            }
        }
    }
}
