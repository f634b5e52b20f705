/*
 * A Cinemachine extension that applies the global shake totals during the Noise stage. Angle x
 * adds to yaw and angle y adds to pitch in the orientation correction. Position x and y are added
 * to the position correction.
 */
using Cinemachine;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    [AddComponentMenu("ENA/ Screen Shake/Screen Shake Listener")]
    public class ScreenShakeListener : CinemachineExtension
    {
        protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage,
            ref CameraState state, float deltaTime)
        {
            if (stage == CinemachineCore.Stage.Noise)
            {
                Vector2 position = GlobalScreenShake.Position;
                Vector2 angle = GlobalScreenShake.Angle;

                Vector3 eulers = state.OrientationCorrection.eulerAngles;
                state.OrientationCorrection = Quaternion.Euler(eulers.x + angle.y, eulers.y + angle.x, eulers.z);
                state.PositionCorrection += new Vector3(position.x, position.y, 0.0f);
            }
        }
    }
}
