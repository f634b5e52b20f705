/*
 * Fades a fog mesh according to where the viewer stands. Each frame the view point, taken from the
 * player or else the main camera, is turned into a strength through strengthCurve. That strength
 * becomes the alpha of the mesh colour, written through a MaterialPropertyBlock.
 */
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class PurgeEventFogController : MonoBehaviour
    {
        [SerializeField] private AnimationCurve strengthCurve = AnimationCurve.Linear(1.5f, 0f, 3.5f, 1f);
        [SerializeField][Tooltip("If the origin (the player) is in this direction: ignore the fog entirely. " +
                                 "The purpose of this is to prevent it from showing when the player passes the fog.")]
        private Vector3 entranceVector = Vector3.forward;
        
        private static readonly int ColorID = Shader.PropertyToID("_Color");
        
        private Vector3 EntranceVector => transform.rotation * entranceVector;
        
        private Color color;
        private MeshRenderer meshRenderer;
        private MaterialPropertyBlock materialPropertyBlock;
        private Material material;
        
        private const float SignificanceThreshold = 0.001953125f;

        private void Awake()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            material = meshRenderer.material;
            materialPropertyBlock = new MaterialPropertyBlock();
        }

        private void Start()
        {
            color = material.GetColor(ColorID);
            SetStrength(1f);
        }

        private void Update()
        {
            float desiredStrength = GetDesiredStrength();
            SetStrength(desiredStrength);
        }

        private float GetDesiredStrength()
        {
            Vector3 viewPoint = PlayerCore.Instance != null 
                ? PlayerCore.Instance.ViewPoint.position 
                : Rendering.CameraController.MainCamera.transform.position;
            
            Vector3 entranceDirection = MathExtensions.GetVectorDifference(transform.position, viewPoint);
            // When the viewer lies within 80 degrees of the rotated entranceVector, distance is
            // ignored and the curve is read at 0.
            if (Vector3.Angle(EntranceVector, entranceDirection) < 80f)
            {
                return strengthCurve.Evaluate(0f);
            }

            // Distance is measured to the nearest point on the renderer's bounds, so it is 0
            // inside them; with the default curve, 1.5 maps to 0, 3.5 maps to 1 and 2.5 maps to
            // 0.5.
            float distanceToFog = Vector3.Distance(viewPoint, meshRenderer.bounds.ClosestPoint(viewPoint));
            return strengthCurve.Evaluate(distanceToFog);
        }

        private void SetStrength(float value)
        {
            // Changes below the threshold are skipped, so the property block is resubmitted only
            // when alpha moves noticeably; only alpha is ever changed, so the RGB read from the
            // material in Start is kept.
            if (Mathf.Abs(value - color.a) < SignificanceThreshold) return;
            
            color.a = value;
            materialPropertyBlock.SetVector(ColorID, color);
            meshRenderer.SetPropertyBlock(materialPropertyBlock);
        }
    }
}
