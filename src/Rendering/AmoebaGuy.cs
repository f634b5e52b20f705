/*
 * Each frame, this passes the pose of eleven assigned body transforms to the shader on this
 * object's renderer. For each transform it packs the local position and X scale into a Vector4
 * property, set through a MaterialPropertyBlock so the shared material is left unchanged. Start
 * caches the renderer and allocates the block. Update, and the inspector button, then call
 * SetProperties, which reads the renderer's current block, overwrites the eleven vectors and
 * writes the block back. SetProperties needs Start to have run first, which is why the button
 * calls Start before it.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    public class AmoebaGuy : MonoBehaviour
    {
        /// <summary>
        /// Every one of these must be assigned, because SetProperties reads each of them through
        /// PosScale.
        /// </summary>
        [SerializeField] private Transform head, chest, waist, shoudlerL, shoulderR, elbowL, elbowR, handL, handR, footL, footR;
        private new Renderer renderer;
        private MaterialPropertyBlock propertyBlock;

        //Shader property IDs
        private static readonly int PosHeadID = Shader.PropertyToID("_posHead");
        private static readonly int PosChestID = Shader.PropertyToID("_posChest");
        private static readonly int PosWaistID = Shader.PropertyToID("_posWaist");
        private static readonly int PosShoulderLeftID = Shader.PropertyToID("_posShoulderL");
        private static readonly int PosShoulderRightID = Shader.PropertyToID("_posShoulderR");
        private static readonly int PosElbowLeftID = Shader.PropertyToID("_posElbowL");
        private static readonly int PosElbowRightID = Shader.PropertyToID("_posElbowR");
        private static readonly int PosHandLeftID = Shader.PropertyToID("_posHandL");
        private static readonly int PosHandRightID = Shader.PropertyToID("_posHandR");
        private static readonly int PosFootLeftID = Shader.PropertyToID("_posFootL");
        private static readonly int PosFootRightID = Shader.PropertyToID("_posFootR");

        private void Start()
        {
            renderer = GetComponent<Renderer>();
            propertyBlock = new MaterialPropertyBlock();
        }

        private void Update()
        {
            SetProperties();
        }

        [PublicAPI, Button]
        private void SetPropertiesEditor()
        {
            // Start is called here so the renderer and block exist when the button is used outside
            // play mode, where Start has not run.
            Start();
            SetProperties();
        }

        private void SetProperties()
        {
            // The current block is read first so that any other per-renderer values already on it
            // are kept, because SetPropertyBlock replaces the whole block.
            renderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetVector(PosHeadID, PosScale(head));
            propertyBlock.SetVector(PosChestID, PosScale(chest));
            propertyBlock.SetVector(PosWaistID, PosScale(waist));
            propertyBlock.SetVector(PosShoulderLeftID, PosScale(shoudlerL));
            propertyBlock.SetVector(PosShoulderRightID, PosScale(shoulderR));
            propertyBlock.SetVector(PosElbowLeftID, PosScale(elbowL));
            propertyBlock.SetVector(PosElbowRightID, PosScale(elbowR));
            propertyBlock.SetVector(PosHandLeftID, PosScale(handL));
            propertyBlock.SetVector(PosHandRightID, PosScale(handR));
            propertyBlock.SetVector(PosFootLeftID, PosScale(footL));
            propertyBlock.SetVector(PosFootRightID, PosScale(footR));
            renderer.SetPropertyBlock(propertyBlock);
        }

        private static Vector4 PosScale(Transform transform)
        {
            // Only X scale goes into W, so Y and Z scale never reach the shader. For example,
            // localPosition (0, 1.5, 0) with localScale (0.3, 0.3, 0.3) gives (0, 1.5, 0, 0.3),
            // relative to the transform's parent.
            return new Vector4(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z, transform.localScale.x);
        }
    }
}
