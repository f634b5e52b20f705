/*
 * Sums the position and angle offsets of every registered shake source into two global totals,
 * which the camera extension reads. Sources are held by reference, so a caller changes its Values
 * and then calls Recalculate to refresh the totals. Adding or removing a source recalculates at
 * once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    public static class GlobalScreenShake
    {
        public static Vector2 Position { get; private set; }
        public static Vector2 Angle { get; private set; }

        private static readonly List<Values> AllValues = new List<Values>();

        public static void AddSource(Values values)
        {
            // The Contains check keeps one source from being counted twice.
            if (!AllValues.Contains(values))
            {
                AllValues.Add(values);
            }

            Recalculate();
        }

        public static void RemoveSource(Values values)
        {
            if (AllValues.Contains(values))
            {
                AllValues.Remove(values);
            }

            Recalculate();
        }

        public static void Recalculate()
        {
            // The totals are rebuilt from zero each time, so with no sources both stay at zero.
            Position = Vector2.zero;
            Angle = Vector2.zero;

            foreach (Values value in AllValues)
            {
                Position += value.position;
                Angle += value.angle;
            }
        }

        public class Values
        {
            public Vector2 position;
            public Vector2 angle;

            public void Reset()
            {
                position = Vector2.zero;
                angle = Vector2.zero;
            }
        }
    }
}
