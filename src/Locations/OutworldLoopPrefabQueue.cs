/*
 * Hides its targets on Awake and reveals them a few at a time on qualifying major loops, in listed
 * order or in a shuffled order fixed by the save. Revealed objects stay active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class OutworldLoopPrefabQueue : OutworldLoopReactor
	{
		[SerializeField, BoxGroup("Queue Mechanics"), Tooltip("Game objects to set inactive at the start of scene and eventually set active as the player loops.")]
		private GameObject[] targets;
        
		[SerializeField, BoxGroup("Queue Mechanics"), Min(1), Tooltip("The number of objects to dequeue in a single reaction.")]
		private int dequeueCount = 1;
        
		[SerializeField, BoxGroup("Queue Mechanics"), Tooltip("When true operate on the targets in a random order. When false operate on them in a FIFO order.")]
		private bool shuffleQueue;

		private System.Random random;
		
		private readonly Queue<GameObject> queue = new Queue<GameObject>();

		private void Awake()
		{
			// Without a current save, the hardware hash seeds the shuffle instead.
			int randomSeed = SaveRandomizer.GetRandomSeed(SaveFile.CurrentSave?.SaveHash ?? SaveRandomizerHashes.HardwareHash, "outworld_loop");
			random = new System.Random(randomSeed);
			
			GenerateQueue();

			foreach (GameObject target in targets)
            {
                target.SetActive(false);
            }
		}

		private void GenerateQueue()
		{
			if (shuffleQueue)
			{
				var shuffled = targets.ToList();

				// Fisher–Yates shuffle: position i swaps with a random index from i to the end,
				// since Next excludes its upper bound.
				for (int i = 0; i < shuffled.Count; i++)
				{
					var randomIndex = random.Next(i, shuffled.Count); 
					(shuffled[i], shuffled[randomIndex]) = (shuffled[randomIndex], shuffled[i]);
				}
				
				foreach (var target in shuffled)
				{
					queue.Enqueue(target);
				}
			}
			else
			{
				foreach (var target in targets)
				{
					queue.Enqueue(target);
				}
			}
		}

		protected override void MajorLoopReaction()
		{
			// Stops early once the queue empties, so with five targets and a count of two the
			// reactions reveal 2, 2, 1 and then nothing.
			for (int i = 0; i < dequeueCount && queue.Count > 0; i++)
			{
				queue.Dequeue().SetActive(true);
			}
		}
	}
}
