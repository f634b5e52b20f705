/*
 * Shake settings whose angle and position offsets follow sine waves over the shake's progress,
 * with separate cycle counts for each axis and a magnitude curve for each of the two outputs.
 */
using System;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    /// <summary>
    /// A sinusoidal rotation and translation of the player's view.
    /// </summary>
    [Serializable]
    public class SinScreenShake : ScreenShakeParams
    {
        public override ScreenShakeType Type => ScreenShakeType.Sin;
        
        /// <summary>
        /// Cycle counts are whole numbers, so both axes are back at zero when progress reaches
        /// exactly 1.
        /// </summary>
        [Tooltip("The number of times to do a full sin oscillation on the left-right axis."), SerializeField, Min(0)]
        private int horizontalCycles = 2;
        [Tooltip("The number of times to do a full sin oscillation on the up-down axis."), SerializeField, Min(0)]
        private int verticalCycles = 1;

        [Tooltip("When true the screen shake will modify the looking angle of the player"), SerializeField]
        private bool useAngle = true;
        
        [Tooltip("Animation curve for the screen shake. Please keep the start and end node at 0-1. Values outside this range will be ignored."), SerializeField]
        private AnimationCurve angleMagnitude = AnimationCurve.Constant(0, 1, 1);
        
        [Tooltip("When true the screen shake will modify the looking position of the player"), SerializeField]
        private bool usePosition = true;
        
        [Tooltip("Animation curve for the screen shake. Please keep the start and end node at 0-1. Values outside this range will be ignored."), SerializeField]
        private AnimationCurve positionMagnitude = AnimationCurve.Constant(0, 1, 0.1f);

        public override Vector2 EvaluateAngle(float progress)
        {
            if (!useAngle) return Vector3.zero;
            
            // Both axes read the same progress; with 2 horizontal cycles, progress 0.125 gives
            // sin(π/2) = 1, the first peak, while 1 vertical cycle gives sin(π/4) ≈ 0.71.
            float x = Mathf.Sin(progress * horizontalCycles * Mathf.PI * 2);
            float y = Mathf.Sin(progress * verticalCycles * Mathf.PI * 2);
            
            // The magnitude curve scales the wave at the same progress; a cycle count of 0 keeps
            // that axis at zero.
            return new Vector2(x, y) * GetMagnitude(angleMagnitude, progress);
        }

        public override Vector2 EvaluatePosition(float progress)
        {
            if (!usePosition) return Vector3.zero;
            
            // Same wave as the angle; only the magnitude curve differs, and its default is 0.1
            // instead of 1.
            float x = Mathf.Sin(progress * horizontalCycles * Mathf.PI * 2);
            float y = Mathf.Sin(progress * verticalCycles * Mathf.PI * 2);
            
            return new Vector2(x, y) * GetMagnitude(positionMagnitude, progress);
        }
    }
}
