/*
 * Once given a tetrahedron, this anchor drags it toward its own position on every late update. The
 * starting point is ten times further out along its local offset. The followed point moves via
 * MathExtensions.ExponentialDecay at a per-target rate, and is pushed out so it stays at least
 * viewModelCameraRadius away from the view model camera.
 */
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
	public class ViewmodelTetrahedralTarget : MonoBehaviour
	{
		[SerializeField]
		private float viewModelCameraRadius = 0.5f;
		[SerializeField]
		private float decay = 10f;
		[SerializeField]
		private Vector2 minMaxHeight = new Vector2(-0.2f, 0.2f);
		[SerializeField]
		private Transform viewModelCamera;

		private Vector3 targetPosition = Vector3.zero;

		private float decayModifier;

        public Transform Tetrahedra { get; set; }

        private void Start()
		{
            // Offsets the decay rate by -5 to 0. With decay 10, targets follow at rates between 5
            // and 10, so they do not all move alike.
            decayModifier = Random.Range(-5f, 0f);
		}

		public void Activate(Transform tetra)
		{
			Tetrahedra = tetra;
			Tetrahedra.gameObject.SetActive(true);
			targetPosition = transform.parent.TransformPoint(transform.localPosition * 10);
		}

		private void LateUpdate()
		{
			if (Tetrahedra == null)
			{
				return;
			}

			targetPosition = MathExtensions.ExponentialDecay(targetPosition, transform.position, decay + decayModifier, Time.deltaTime);

			if (viewModelCamera != null && Vector3.Distance(targetPosition, viewModelCamera.position) < viewModelCameraRadius)
			{
				Vector3 cameraPosition = viewModelCamera.position;
				// The point is moved onto the sphere's surface along the same direction from the
				// camera.
				targetPosition = cameraPosition + (targetPosition - cameraPosition).normalized * viewModelCameraRadius;
			}

			Tetrahedra.position = targetPosition;
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, 0.25f);

			Gizmos.color = Color.green;
			Gizmos.DrawSphere(targetPosition, 0.05f);

			if (viewModelCamera != null)
			{
				Gizmos.color = Color.yellow;
				Gizmos.DrawWireSphere(viewModelCamera.position, viewModelCameraRadius);
			}

		}
	}
}
