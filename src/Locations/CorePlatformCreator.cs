/*
 * Spawns platforms along the attached path at evenly spaced starting positions. Each platform gets
 * a small seeded jitter, the configured speed and a randomly picked mesh, so the layout repeats
 * for a given save and randomId.
 */
using PathCreation;
using UnityEngine;
using Random = System.Random;

namespace ObraNex.ENA4.Locations
{
	[RequireComponent(typeof(PathCreator))]
	public class CorePlatformCreator : MonoBehaviour
	{
		[SerializeField] private string randomId = "core_path";
		[Range(0, 1)]
		[Tooltip("Range in T-Value along Bezier Curve.")]
		[SerializeField] private float separationDistance = 0.1f;
		[SerializeField] private GameObject platformPrefab;
		[SerializeField] private Mesh[] platformMeshes;
		[SerializeField] private float platformSpeed = 3f;
		
		void Awake()
		{
			PathCreator pathCreator = GetComponent<PathCreator>();

			// The seed comes from the current save's hash plus randomId, so the jitter and mesh
			// choices are the same each time that save loads.
			var random = new Random(SaveRandomizer.GetRandomSeed(SaveFile.CurrentSave.SaveHash, randomId));

			float t = 0f;
			
			while (t < 1f)
			{
				GameObject platformSpawn = Instantiate(platformPrefab);

				PathCreation.Examples.PathFollower follower = platformSpawn.GetComponent<PathCreation.Examples.PathFollower>();
				MeshFilter filter = platformSpawn.GetComponent<MeshFilter>();
				
				follower.pathCreator = pathCreator;
				follower.rotationOffset = new Vector3(-90, 90, 0f);
				// The jitter is up to ±separationDistance/2.5. With the default 0.1, a platform at
				// t 0.3 starts somewhere between 0.26 and 0.34.
				follower.startingTValue = t + MathExtensions.NextRange(random, -separationDistance / 2.5f, separationDistance / 2.5f);
				follower.speed = platformSpeed;
				filter.mesh = platformMeshes[random.Next(0, platformMeshes.Length)];

				t += separationDistance;
			}
		}
	}
}
