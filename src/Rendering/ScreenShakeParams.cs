/*
 * The base shake configuration: a duration, a flag to bypass the player's preference, and abstract
 * evaluators that return position and angle for a progress from 0 to 1. Subclasses scale their
 * output through GetMagnitude, which multiplies the curve value by the player scalar.
 */
using System;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    [Serializable]
    public abstract class ScreenShakeParams
    {
        public float duration;

        [Tooltip(
            "When true will ignore the screen shake scalar in player preferences. In almost all cases this should be false unless you are doing screen shake that you really don't want to be ignored.")]
        public bool ignorePreferences;

        public abstract ScreenShakeType Type { get; }

        public abstract Vector2 EvaluatePosition(float progress);

        public abstract Vector2 EvaluateAngle(float progress);

        private static float GetPreference()
        {
            // Outside play mode the preferences are not read, and the scalar is 1.
            if (Application.isPlaying)
            {
                return (float)Preferences.Current.accessibility.screenShakeScalar;
            }

            return 1.0f;
        }

        private float GetPlayerScalar()
        {
            if (ignorePreferences)
            {
                return 1.0f;
            }

            return GetPreference();
        }

        protected float GetMagnitude(AnimationCurve animationCurve, float t)
        {
            // Example: a scalar of 0.5 and a curve value of 0.1 give a magnitude of 0.05.
            return GetPlayerScalar() * animationCurve.Evaluate(t);
        }
    }
}
