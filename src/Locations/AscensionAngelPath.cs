/*
 * Flies a set of angels once, each along its own Bezier path, and records in the save file that
 * the flight has been seen. On later loads Awake disables the whole object. Travel is the entry
 * point: it checks and sets the save flag, then runs a coroutine. The coroutine shows the angels,
 * pulls each one toward a curve-driven point on its path every frame, and hides them when the
 * travel time ends. Each angel eases toward its target by exponential decay instead of snapping,
 * so it trails behind the path point.
 */
using System.Collections;
using NaughtyAttributes;
using PathCreation;
using UnityEngine;

namespace ObraNex.ENA4.Locations
{
    public class AscensionAngelPath : MonoBehaviour
    {
        [BoxGroup("References")]
        [SerializeField]
        private Angel[] angels = new Angel[0];

        [BoxGroup("Save File")]
        [SerializeField]
        private string saveKey;

        [BoxGroup("Travel")]
        [SerializeField]
        private bool controlRotation;
        [BoxGroup("Travel")]
        [SerializeField]
        private float decayFactor = 2f;
        [BoxGroup("Travel")]
        [SerializeField]
        private float travelTime = 10f;
        [BoxGroup("Travel")]
        [SerializeField]
        private AnimationCurve travelCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        
        /// <summary>
        /// Reads the flag stored under saveKey and defaults to false when nothing has been stored.
        /// </summary>
        private bool HasSeen => SaveFile.CurrentSave.GetValue<bool>(DataType.Generic, saveKey, false);

        private void Awake()
        {
            if (HasSeen)
            {
                gameObject.SetActive(false);
            }
        }

        public void Travel()
        {
            // A repeated call after the flag is set deactivates this object, even one made while
            // the flight runs, and that also stops its coroutines.
            if (HasSeen)
            {
                gameObject.SetActive(false);
                return;
            }

            // The flag is set before the coroutine starts, so it holds even if the flight is cut
            // short.
            MarkAsSeen();

            StartCoroutine(TravelPath());
        }

        public void MarkAsSeen()
        {
            SaveFile.CurrentSave.SetStruct(DataType.Generic, saveKey, true, true);
        }

        private IEnumerator TravelPath()
        {
            SetAllActive(true);

            foreach (var angel in angels)
            {
                // Starting each angel at path time zero stops the first decay step from pulling it
                // in from wherever it was placed.
                angel.Transform.position = angel.Path.GetPointAtTime(0f, EndOfPathInstruction.Loop);
            }                
            
            float duration = MathExtensions.CalculateCurveDuration(travelCurve);

            for (float timer = 0f; timer < travelTime; timer += Time.deltaTime)
            {
                float flatTime = Mathf.Clamp01(timer / travelTime);
                // The flat 0–1 fraction is scaled by the curve's duration so the whole curve is
                // sampled, and the curve's output becomes the path time. With Loop, values past
                // the end wrap back to the start.
                float timeOnPath = travelCurve.Evaluate(flatTime * duration);

                foreach (var angel in angels)
                {
                    Vector3 targetPosition = angel.Path.GetPointAtTime(timeOnPath, EndOfPathInstruction.Loop);
                    angel.Transform.position = MathExtensions.ExponentialDecay(angel.Transform.position, targetPosition, decayFactor, Time.deltaTime);
                    if (controlRotation)
                    {
                        var dir = angel.Path.GetDirection(timeOnPath, EndOfPathInstruction.Loop);
                        angel.Transform.rotation = Quaternion.LookRotation(dir);
                    }
                }

                yield return null;
            }
            
            SetAllActive(false);
        }

        private void SetAllActive(bool value)
        {
            foreach (var angel in angels)
            {
                angel.Transform.gameObject.SetActive(value);
            }
        }

        [System.Serializable]
        private class Angel
        {
            [BoxGroup("References")]
            [SerializeField, Required]
            private Transform transform;
            [BoxGroup("References")]
            [SerializeField, Required]
            private PathCreator pathCreator;

            public Transform Transform => transform;
            public VertexPath Path => pathCreator.path;
        }
    }
}
