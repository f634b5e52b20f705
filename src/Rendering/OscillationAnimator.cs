/*
 * Oscillates local position, rotation and scale around their start values with a sine wave for
 * each enabled flag. Each of the three channels has its own amplitude, frequency and phase. Update
 * only runs while the object is visible, because the visibility callbacks toggle enabled.
 */
using System;
using System.Runtime.CompilerServices;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    /// <summary>
    /// Applies dynamic change to the object's position, rotation, and/or scale.
    /// Use only on visible objects.
    /// </summary>
    [Obsolete("This component was created before we had DOTween package. You may want to consider using DOTweenAnimation component instead.")]
    public class OscillationAnimator : MonoBehaviour
    {
        /// <summary>
        /// Settings for one channel; the phase offset is a fraction of a cycle, so ±1 shifts the
        /// wave by a whole period.
        /// </summary>
        [Serializable]
        public class Properties
        {
            /// <summary>
            /// The strength of the oscillation
            /// </summary>
            public Vector3 Amplitude => amplitude;
            [SerializeField, Tooltip("The strength of the oscillation")]
            private Vector3 amplitude = Vector3.one;
            /// <summary>
            /// How often the oscillation will occur
            /// </summary>
            public float Frequency => frequency;
            [Range(0.0f, 60.0f), SerializeField, Tooltip("How often the oscillation will occur")]
            private float frequency = 1.0f; // in Hz
            /// <summary>
            /// Offset the start of the oscillation (Randomly done when using the random toggle)
            /// </summary>
            public float PhaseOffset => phaseOffset;
            [SerializeField] private bool randomPhaseOffset;
            [Range(-1.0f, 1.0f), AllowNesting, SerializeField, HideIf("randomPhaseOffset")]
            private float phaseOffset = 0.0f; // Ratio of 1

            /// <summary>
            /// Randomize the phase offset
            /// </summary>
            public void GeneratePhaseOffset()
            {
                // Without the toggle, the inspector value is kept.
                if (randomPhaseOffset) phaseOffset = UnityEngine.Random.Range(-1.0f, 1.0f);
            }
        }

        [Flags]
        private enum TransformationType
        {
            None = 0,
            Position = 1,
            Rotation = 2,
            Scale = 4,
        }

        /// <summary>
        /// Flags combine; Position | Scale is 5 and animates both.
        /// </summary>
        [SerializeField] private TransformationType type;
        [SerializeField, ShowIf("UsePosition")] private Properties positionProperties;
        [SerializeField, ShowIf("UseRotation")] private Properties rotationProperties;
        [SerializeField, ShowIf("UseScale")] private Properties scaleProperties;

        private bool UsePosition => type.HasFlag(TransformationType.Position);
        private bool UseRotation => type.HasFlag(TransformationType.Rotation);
        private bool UseScale => type.HasFlag(TransformationType.Scale);

        private Vector3 basePosition;
        private Vector3 baseRotation;
        private Vector3 baseScale;

        private void Start()
        {
            //Store original transformation
            basePosition = transform.localPosition;
            // Rotation is kept as Euler angles so the oscillation can be added per axis in
            // degrees.
            baseRotation = transform.localRotation.eulerAngles;
            baseScale = transform.localScale;

            //Offset the phases
            positionProperties.GeneratePhaseOffset();
            // Phases are drawn for all three channels whether or not their flags are set.
            rotationProperties.GeneratePhaseOffset();
            scaleProperties.GeneratePhaseOffset();
        }

        /// <summary>
        /// Pauses Update while off screen; enabled returns when a renderer on this object becomes
        /// visible again.
        /// </summary>
        private void OnBecameVisible() => enabled = true;
        private void OnBecameInvisible() => enabled = false;

        // Update is called once per frame
        private void Update()
        {
            // Position and rotation swing both ways: amplitude (0, 1, 0) at 1 Hz moves up to one
            // unit up and down each second, and rotation amplitudes are in degrees.
            if (UsePosition) transform.localPosition = basePosition + GetCurrent(positionProperties);
            if (UseRotation) transform.localRotation = Quaternion.Euler(baseRotation + GetCurrent(rotationProperties));
            if (UseScale)
            {
                // Scale uses the absolute sine, so it pulses between the base scale and base times
                // amplitude twice per cycle; amplitude 2 at sine 0.5 gives 1.5 times the base.
                Vector3 scale = Vector3.Lerp(Vector3.one, scaleProperties.Amplitude, Mathf.Abs(GetTime(scaleProperties)));
                transform.localScale = Vector3.Scale(baseScale, scale);
            }
        }

        /// <summary>
        /// Returns sin(2π(t·f + phase)) in the range -1 to 1, using time since the level loaded.
        /// </summary>
        private static float GetTime(Properties properties) => Mathf.Sin((Time.timeSinceLevelLoad * properties.Frequency + properties.PhaseOffset) * Mathf.PI * 2f);

        private static Vector3 GetCurrent(Properties properties) => properties.Amplitude * GetTime(properties);
    }
}
