using UnityEngine;
using Cinemachine;

namespace ObraNex.ENA4.Rendering
{
/// <summary>
/// An extension for the cinemachine camera brain to allow tilting the camera's x and y orientation.
/// Source adapted from included Cinemachine helper extensions Aim and Push Extensions.
/// </summary>
public class CinemachineAimAdjustment : CinemachineExtension
{
    public Vector2 angle = Vector2.zero;

    protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage,
        ref CameraState state, float deltaTime)
    {
        //Change orientation of the camera after mouse-look input has been taken
        if (stage == CinemachineCore.Stage.Aim)
        {
            Quaternion q = state.CorrectedOrientation;
            var euler = q.eulerAngles;

            // Roll is dropped. The tilt is added in degrees to pitch (from angle.y) and yaw (from
            // angle.x) after the aim stage.
            q = Quaternion.Euler(euler.x + angle.y, euler.y + angle.x, 0f);

            state.RawOrientation = q;
            // The tilted result is written as raw orientation, with the correction reset, so later
            // stages do not apply the old correction again.
            state.OrientationCorrection = Quaternion.identity;
        }

    }
}
}
