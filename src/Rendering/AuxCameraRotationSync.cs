using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
/// <summary>
/// Synchronizes the rotation of the parent camera with the rotation of the camera and includes
/// variables to attune the movement and offset.
/// </summary>
[ExecuteInEditMode]
public class AuxCameraRotationSync : MonoBehaviour
{
    public Vector3 positionOffset;
    public float movementScaling = 1.0f;
    /// <summary>
    /// Found from Camera.main in Start. Start throws if no camera is tagged MainCamera when it
    /// runs.
    /// </summary>
    private GameObject ParentCamera;

    void Start()
        {
            ParentCamera = Camera.main.gameObject;
        }

    void LateUpdate()
    {
        // Scaling applies to the world position before the offset. A scaling of 1 with a zero
        // offset mirrors the main camera exactly.
        transform.position = ParentCamera.transform.position * movementScaling + positionOffset;
        transform.rotation = ParentCamera.transform.rotation;
    }

    //Public functions to be called in other C# scripts
    public void setOffset(Vector3 offset)
    {
        positionOffset = offset;
    }

    public void setYOffset(float offset)
    {
        positionOffset.y = offset;
    }
}
}
