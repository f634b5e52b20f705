/*
 * Sets a shader intensity on the mesh's second material from the distance to whatever stays in its
 * trigger. The intensity rises with distance but never drops below a set minimum.
 */
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	[RequireComponent(typeof(MeshRenderer), typeof(SphereCollider))]
	public class ReceptionistDeskBrightnessController : MonoBehaviour
	{
		private static readonly int IntensityID = Shader.PropertyToID("_Intensity");
		
		[SerializeField] private float minIntensity = 0.1f;

		private float maxDistance;
	
		private MeshRenderer meshRenderer;
		private MaterialPropertyBlock propertyBlock;
	
		private void Start()
		{
			meshRenderer = GetComponent<MeshRenderer>();
			maxDistance = GetComponent<SphereCollider>().radius * 100;
			propertyBlock = new MaterialPropertyBlock();
		}

		private void OnTriggerStay(Collider other)
		{
			float distance =  Vector3.Distance(other.transform.position, transform.position);

			// With a radius of 0.05, maxDistance is 5, so a distance of 2 gives 0.4; the value is
			// not capped at 1.
			propertyBlock.SetFloat(IntensityID, Mathf.Max(minIntensity, distance / maxDistance));
			meshRenderer.SetPropertyBlock(propertyBlock, 1);
		}
	}
}
