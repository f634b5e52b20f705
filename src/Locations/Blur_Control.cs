/*
 * Pushes a blur kernel size into a UI Image's material every frame, so changes to _blurKernel at
 * runtime show up immediately.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.Locations
{
	public class Blur_Control : MonoBehaviour
	{
		[SerializeField] private Image _blurImage;

		[SerializeField] private float _blurKernel = 8;


		private static readonly int KernelID = Shader.PropertyToID("_Kernel");
		private Material _blurMaterial;

		private void Start()
        {
            // The Image gets its own copy of the material, so the shared material asset and any
            // other images using it keep their kernel value.
            _blurMaterial = new Material(_blurImage.material);
			_blurImage.material = _blurMaterial;
        }

        private void Update()
        {
			_blurMaterial.SetFloat(KernelID, _blurKernel);
        }

    }
}
