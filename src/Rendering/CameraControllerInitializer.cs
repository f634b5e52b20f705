using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    /// <summary>
    /// Class for initializing before the camera controller starts. Used primarily for loading new scenes where persistent
    /// objects need to be initialized earlier
    /// </summary>
    [DefaultExecutionOrder(-500)]
    [RequireComponent(typeof(CameraController))]
    public class CameraControllerInitializer : MonoBehaviour
    {
        private void Awake()
        {
            // The default execution order of -500 makes this run before the controller's own
            // Awake. That way the singleton exists for scripts that run earlier in the same frame.
            if (TryGetComponent(out CameraController controller))
            {
                controller.Initialize();
            }
            
            // Only the initializer component is removed. The RequireComponent guarantees the
            // controller is present.
            Destroy(this);
        }
    }
}
