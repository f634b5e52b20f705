/*
 * Produces jittery screen shake from random offsets that are fixed for a given point in time. Time
 * since level load is split into steps of 1/updateFrequency seconds. Each step index seeds a new
 * generator, so every caller in the same frame gets the same vector. The vectors of the current
 * and next steps are blended by how far the time has moved into the current step. The result is
 * then scaled by the preference-aware curve magnitude at the given progress, separately for angle
 * and position.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    [System.Serializable]
    public class RandomizeScreenShake : ScreenShakeParams
    {
        [Tooltip("When true will smoothly move between updated screen shake positions")]
        [SerializeField]
        private bool smoothUpdates = true;

        [Range(1, 120)]
        [Tooltip("The number of time the screen shake will update per second")]
        [SerializeField]
        private float updateFrequency = 60.0f;

        [SerializeField]
        [Min(0)]
        [Tooltip("The maximum absolute value of the random range on the left-right axis")]
        private float horizontalMagnitude = 2.0f;

        [SerializeField]
        [Min(0)]
        [Tooltip("The maximum absolute value of the random range on the up-down axis")]
        private float verticalMagnitude = 1.0f;

        [Tooltip("When true the screen shake will modify the looking angle of the player")]
        [SerializeField]
        private bool useAngle = true;

        [Tooltip(
            "Animation curve for the screen shake. Please keep the start and end node at 0-1. Values outside this range will be ignored.")]
        [SerializeField]
        private AnimationCurve angleMultiplier = AnimationCurve.Constant(0.0f, 1.0f, 1.0f);

        [Tooltip("When true the screen shake will modify the looking position of the player")]
        [SerializeField]
        private bool usePosition = true;

        [Tooltip(
            "Animation curve for the screen shake. Please keep the start and end node at 0-1. Values outside this range will be ignored.")]
        [SerializeField]
        private AnimationCurve positionMultiplier = AnimationCurve.Constant(0.0f, 1.0f, 0.1f);

        public override ScreenShakeType Type => ScreenShakeType.Random;

        public override Vector2 EvaluateAngle(float progress)
        {
            if (!useAngle)
            {
                return Vector2.zero;
            }

            // Example at 60 Hz and 2.51 s: 2.51 × 60 = 150.6, so the current seed is 150 and the
            // next is 151. The blend is (2.51 mod 1/60) / (1/60) = 0.6.
            Vector2 current = GetRandomVector(GetCurrentSeed(updateFrequency));
            Vector2 next = GetRandomVector(GetNextSeed(updateFrequency));
            return Vector2.Lerp(current, next, GetLerpValue(updateFrequency, smoothUpdates)) *
                   GetMagnitude(angleMultiplier, progress);
        }

        public override Vector2 EvaluatePosition(float progress)
        {
            if (!usePosition)
            {
                return Vector2.zero;
            }

            // Position uses the same seeds as angle, so both follow the same random path and
            // differ only in their curve scaling.
            Vector2 current = GetRandomVector(GetCurrentSeed(updateFrequency));
            Vector2 next = GetRandomVector(GetNextSeed(updateFrequency));
            return Vector2.Lerp(current, next, GetLerpValue(updateFrequency, smoothUpdates)) *
                   GetMagnitude(positionMultiplier, progress);
        }

        private Vector2 GetRandomVector(int seed)
        {
            System.Random random = new System.Random(seed);
            // The horizontal value is drawn before the vertical one, so a given seed always yields
            // the same pair.
            float horizontal = random.NextRange(-horizontalMagnitude, horizontalMagnitude);
            float vertical = random.NextRange(-verticalMagnitude, verticalMagnitude);
            return new Vector2(horizontal, vertical);
        }

        public static float GetLerpValue(float updateFrequency, bool smoothLerp)
        {
            if (!smoothLerp)
            {
                // Without smoothing, the result is the next step's vector and stays fixed for the
                // whole step.
                return 1.0f;
            }

            float updatePeriod = 1.0f / updateFrequency;
            return (Time.timeSinceLevelLoad % updatePeriod) / updatePeriod;
        }

        public static int GetCurrentSeed(float updateFrequency)
        {
            // When time × frequency is a whole number, floor and ceiling are equal, so both seeds
            // are the same and the blend has no effect.
            return Mathf.FloorToInt(Time.timeSinceLevelLoad * updateFrequency);
        }

        public static int GetNextSeed(float updateFrequency)
        {
            return Mathf.CeilToInt(Time.timeSinceLevelLoad * updateFrequency);
        }
    }
}
