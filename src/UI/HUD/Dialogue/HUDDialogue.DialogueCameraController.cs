/*
 * Lets dialogue bring one Cinemachine virtual camera to the front by raising its priority to 4096,
 * and later restores the priority it had before. Only one camera is held at a time: focusing
 * another first restores the current one, ReleaseCamera ignores any camera that isn't held, and
 * DialogueComplete calls ReleaseCurrent.
 */
namespace ObraNex.ENA4.UI.HUD.Dialogue {
    using Cinemachine;
    using UnityEngine;

    public partial class HUDDialogue {
        private class DialogueCameraController {
            private FocusedVirtualCameraInstance current;
            private class FocusedVirtualCameraInstance {
                public readonly int previousPriority;
                public readonly CinemachineVirtualCamera virtualCamera;

                public FocusedVirtualCameraInstance(CinemachineVirtualCamera virtualCamera) {
                    this.virtualCamera = virtualCamera;
                    previousPriority = virtualCamera.Priority;
                }
            }

            public void SetPriorityCamera(CinemachineVirtualCamera virtualCamera) {
                ReleaseCurrent();
                current = new FocusedVirtualCameraInstance(virtualCamera);
                virtualCamera.Priority = 4096;
            }

            public void ReleaseCurrent() {
                if (current == null) return;
                // Puts back the priority captured when the camera was focused.
                current.virtualCamera.Priority = current.previousPriority;
                current = null;
            }

            public void ReleaseCamera(CinemachineVirtualCamera virtualCamera) {
                if (current != null && current.virtualCamera == virtualCamera) ReleaseCurrent();
            }
        }
    }
}
