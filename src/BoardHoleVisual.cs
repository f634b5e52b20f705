/*
 * Shows the visuals of a board hole. On Start it enables one randomly chosen dirt renderer, or
 * none if dirt is off. It can also snap the visual object onto a surface found by a short downward
 * raycast. UpdateHole later swaps the empty and filled hole renderers.
 */
using System;
using PathCreation.Examples;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class BoardHoleVisual : MonoBehaviour
	{
		[SerializeField]
		private bool useDirt = true;

		[SerializeField]
		private bool renderHole = true;
		
		[SerializeField]
		private bool projectOntoSurface = true;

		[SerializeField]
		private GameObject visualObject;
		[SerializeField]
		private Renderer holeEmpty;
		[SerializeField]
		private Renderer holeFilled;
		[SerializeField]
		private Renderer[] dirt;

		private void Start()
		{
			// The integer Range excludes its maximum, so id is a valid index; with an empty array
			// the loop does nothing.
			int id = UnityEngine.Random.Range(0, dirt.Length);
			for (int i = 0; i < dirt.Length; i++)
			{
				dirt[i].enabled = useDirt && i == id;
			}

			if (projectOntoSurface && Physics.Raycast(visualObject.transform.position, -visualObject.transform.up, out RaycastHit hit, 1.5f))
			{
				// A 0.001 offset along the normal lifts the visual just off the surface. The
				// rotation keeps the component's forward projected onto the surface plane.
				Vector3 position = hit.point + 0.001f * hit.normal;
				Quaternion rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(transform.forward, hit.normal), hit.normal);
				visualObject.transform.SetPositionAndRotation(position, rotation);
			}
		}

		public void UpdateHole(bool placed)
		{
			// With renderHole off, both hole renderers keep whatever state they already had.
			if (!renderHole)
			{
				return;
			}
			
			holeEmpty.enabled = !placed;
			holeFilled.enabled = placed;
		}
		
	}
}
