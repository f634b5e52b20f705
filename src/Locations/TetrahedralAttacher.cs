/*
 * Pairs tetrahedron objects with target anchors; each activated tetrahedron is handed to a target,
 * which then carries it. ActivateSome draws random targets and random unused tetrahedra, removes
 * both from their pools, and tints the shared material from startColor toward endColor as targets
 * run out. ActivateAll uses the remaining targets and sets endColor directly. Both first invoke
 * onActivate.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class TetrahedralAttacher : MonoBehaviour
	{
        private static readonly int ColorShaderPropertyID = Shader.PropertyToID("_Color");

        [SerializeField] private UnityEvent onActivate;

        [SerializeField] private Material tetraMaterial;
        [SerializeField] private Color endColor;
        [SerializeField] private Color startColor;

		[SerializeField]
		private List<GameObject> tetrahedras = new List<GameObject>();
		[SerializeField]
		private List<ViewmodelTetrahedralTarget> targets = new List<ViewmodelTetrahedralTarget>();
		private List<GameObject> tetrahedrasToTake = new List<GameObject>();

		private int totalTargets;
		
		private void Start()
		{
			// Working on a copy means taking tetrahedra leaves the serialized list unchanged.
			tetrahedrasToTake = new List<GameObject>(tetrahedras);

			totalTargets = targets.Count;
		}

		public void ActivateSome(int numberToActivate)
		{
			numberToActivate = Mathf.Clamp(numberToActivate, 0, targets.Count);
			
			ActivateScreenShake();

			List<ViewmodelTetrahedralTarget> nTargets = new List<ViewmodelTetrahedralTarget>();
			
			// Chosen targets leave the targets list for good, even if no tetrahedron is left to
			// give them.
			for(;numberToActivate > 0; numberToActivate--)
			{
				ViewmodelTetrahedralTarget target = targets[Random.Range(0, targets.Count)];
				targets.Remove(target);
				nTargets.Add(target);
			}

			foreach(ViewmodelTetrahedralTarget target in nTargets)
			{
				if (tetrahedrasToTake.Count > 0)
				{
					GameObject obj = tetrahedrasToTake[Random.Range(0, tetrahedrasToTake.Count)];
					tetrahedrasToTake.Remove(obj);

					target.Activate(obj.transform);
				}
			}

			// With 8 targets at the start and 6 left, the colour sits 75% of the way from endColor
			// to startColor.
			tetraMaterial.SetColor(ColorShaderPropertyID, Color.Lerp(endColor, startColor, (float)targets.Count / totalTargets));
		}

		[ContextMenu("Attach All")]
		public void ActivateAll()
		{
			ActivateScreenShake();

			// Unlike ActivateSome, this loop does not remove targets from the list. It stops at
			// the first target that cannot get a tetrahedron.
			foreach (ViewmodelTetrahedralTarget target in targets)
			{
				if (tetrahedrasToTake.Count > 0)
				{
					GameObject obj = tetrahedrasToTake[Random.Range(0, tetrahedrasToTake.Count)];
					if (obj)
					{
						tetrahedrasToTake.Remove(obj);

						target.Activate(obj.transform);
					}
					else
					{
						Debug.LogWarning("Not enough Tetrahedras for Targets!");
						break;
					}
				}
				else
				{
					Debug.LogWarning("Not enough Tetrahedras for Targets!");
					break;
				}

			}

			tetraMaterial.SetColor(ColorShaderPropertyID, endColor);
		}

		private void ActivateScreenShake()
		{
			onActivate.Invoke();
		}
	}
}
